using System;

namespace Fenvirex.Api.Rest.Core
{
    /// <summary>
    /// Exceptions thrown by API calling
    /// </summary>
    public class ApiException : Exception
    {        
        /// <summary>
        /// Carries only a message; no inner exception or error list is attached.
        /// </summary>
        public ApiException(string message) : base(message)
        {
        }
    }
}
