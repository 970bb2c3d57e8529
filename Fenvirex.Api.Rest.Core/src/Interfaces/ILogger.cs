/*
 * Receives the client's log messages and caught exceptions.
 */
using System;

namespace Fenvirex.Api.Rest.Core.Interfaces
{
    public interface ILogger
    {
        void LogMessage(string message);
        void LogException(string message, Exception ex);
    }
}
