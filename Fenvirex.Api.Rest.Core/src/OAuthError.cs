namespace Fenvirex.Api.Rest.Core
{
    /// <summary>
    ///     Http Error from API calls using OAuth
    /// </summary>
    public class OAuthError
    {
        /// <summary>
        ///     A single ASCII [USASCII] error code
        /// </summary>
        public string error { get; set; }

        /// <summary>
        ///     A HUMAN-readable ASCII [USASCII] text providing
        /// </summary>
        public string error_description { get; set; }

        /// <summary>
        ///     A URI identifying a human-readable web page with information about the error
        /// </summary>
        public string error_uri { get; set; }

        public override string ToString()
        {
            // Null fields appear as empty text in the interpolated string.
            return $"OauthError {error}, Description:{error_description}, Uri:{error_uri}";
        }

        /// <summary>
        /// True only when all three fields are null or empty; the parser uses this to drop an
        /// object that matched no OAuth field.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(error) && string.IsNullOrEmpty(error_description) && string.IsNullOrEmpty(error_uri);
        }
    }
}
