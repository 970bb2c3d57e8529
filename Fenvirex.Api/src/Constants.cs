/*
 * Holds the add-in's fixed settings as compile-time string constants: OAuth URLs, consumer
 * credentials, the API base address and relative endpoint paths, filter field names, version and
 * update URLs, and where a token file is kept. Because they are const, their values are copied
 * into each referencing assembly at build time, so a change needs those assemblies rebuilt.
 */
namespace Fenvirex.Api
{
    /// <summary>
    /// Constant Values
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The three OAuth URLs follow the three-legged order: request token, user authorization,
        /// then access token.
        /// </summary>
        public const string RequestUrl = "https://api.practice-service.example/frontend/api/oauth/requesttoken";
        public const string AuthorizeUrl = "https://api.practice-service.example/frontend/api/oauth/authorize";
        public const string AccessUrl = "https://api.practice-service.example/frontend/api/oauth/accesstoken";
        public const string ConsumerKey = "YOUR_CONSUMER_KEY";
        public const string ConsumerSecret = "YOUR_CONSUMER_SECRET";
        public const string CertificatePath = "Fenvirex.Api.ProductionCert.pfx";
        public const string BaseUrl = "https://api.practice-service.example/frontend/api/";
        public const string DefaultActionAlias = "Action";
        public const string AcceptHeaderType = "text/json";
        public const string RootFolderName = "Root";

        #region Endpoint Paths
        /// <summary>
        /// Paths are relative with no leading slash, so appending one to BaseUrl, which ends in a
        /// slash, gives a full address, e.g. ".../frontend/api/action".
        /// </summary>
        public const string ActionEndPoint = "action";
        public const string RelatedActionsEndpoint = "outlook-plugin-lookup-action-by-email";
        public const string KeywordActionsEndpoint = "outlook-plugin-lookup-action-by-keyword";
        public const string ActionFolderEndpoint = "outlook-plugin-action-folder";
        public const string EmailEndPoint = "email";
        public const string EmailAttachmentEndPoint = "email-attachment";
        public const string OrganistationAliases = "organization-aliases";
        public const string CopyAttachmentToFolderEndpoint = "outlook-plugin-copy-email-attachment-to-action-folder";
        public const string TaskEndpoint = "task";
        public const string RateSheetEndpoint = "rate-sheet";
        #endregion

        /// <summary>
        /// Also relative to BaseUrl, giving ".../frontend/api/oauth/revoke-token" beside the other
        /// OAuth URLs.
        /// </summary>
        public const string RevokeEndpoint = "oauth/revoke-token";
        public const string DocumentEndpoint = "document-log";
        public const string DocumentUrlEndpoint = "document-log-sharepoint";
        public const string CurrentUserEndpoint = "current-user";
        public const string ActionDocumentFolders = "action-documents-and-folders";
        public const string ActionIdEquals = "action_id_eq";
        public const string FolderIdEquals = "folder_id_eq";
        public const string DocumentNameEquals = "document_name_ilike";
        public const string UserAgentBase = "Fenvirex.Office";
        /// <summary>
        /// VersionText repeats this number, so the two must be changed together.
        /// </summary>
        public const string Version = "1.2.0.0";
        public const string VersionText = "Fenvirex 1.2.0.0";
        public const string UpdateDownloadUrl = "https://go.practice-service.example/frontend/support/outlook/download";
        public const string VersionUrl = "http://resources.practice-service.example/addin/outlook/2013/versionInfo.json";
        /// <summary>
        /// Leading and trailing backslashes let base + KeyPath + KeyFileName form
        /// "...\Fenvirex\Office\token.json" without extra separators.
        /// </summary>
        public const string KeyPath = @"\Fenvirex\Office\";
        public const string KeyFileName = "token.json";
    }
}
