/*
 * Holds an issued access token with its metadata, and treats the token as expired 15 minutes
 * before its stated lifetime ends.
 */
using System;

namespace Fenvirex.Api.Rest.Core
{
    public class ApiToken
    {
        #region Constructor

        public ApiToken()
        {
        }

        #endregion

        #region Public Vars

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int Expiry { get; set; }
        public string Endpoint { get; set; }
        public string Type { get; set; }
        public DateTime Issued { get; set; }
        public bool Valid { get; set; }
        public string CurrentUserId { get; set; }

        #endregion

        #region Private Vars

        private const int ExpiryBufferSeconds = 900; //15mins

        #endregion // Private Vars

        #region Public Functions

        public bool Expired()
        {
            // Example: with Expiry 3600 and Issued at 10:00, the cutoff is 10:45, so Expired
            // returns true from 10:45 local time on; an Expiry of 900 or less is expired as soon
            // as it is issued.
            return DateTime.Compare(Issued.AddSeconds(Expiry - ExpiryBufferSeconds), DateTime.Now) <= 0;
        }

        #endregion
    }
}
