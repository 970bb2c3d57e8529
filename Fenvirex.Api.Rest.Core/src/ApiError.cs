namespace Fenvirex.Api.Rest.Core
{
    /// <summary>
    ///     Error object returned by the API when errors occur
    /// </summary>
    public class ApiError
    {
        /// <summary>
        ///     Unique identifier for a particular error occurrence
        /// </summary>
        public string id { get; set; }

        /// <summary>
        ///     Link to resource containing further information about the problem
        /// </summary>
        public string href { get; set; }

        /// <summary>
        ///     HTTP status code applicable to this problem
        /// </summary>
        public string status { get; set; }

        /// <summary>
        ///     An application-specific error code
        /// </summary>
        public string code { get; set; }

        /// <summary>
        ///     A short text summary of the error
        /// </summary>
        public string title { get; set; }

        /// <summary>
        ///     A human-readable explanation of the specific error occurrence
        /// </summary>
        public string detail { get; set; }

        /// <summary>
        ///     Link containing further information about the error
        /// </summary>
        public string links { get; set; }

        /// <summary>
        ///     The relative JSON pointer to the error, if there is one.
        /// </summary>
        public string path { get; set; }

        /// <summary>
        /// Lists every field even when null, so the output shape stays the same for logging.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {id}, Href:{href}, Status:{status}, Code:{code}, Title:{title}, Detail:{detail}, Links:{links}, Path:{path}";
        }

        public bool IsEmpty()
        {
            // True only when every field is null or empty, so a JSON body that shares no field
            // names with this type is not reported as an error.
            return string.IsNullOrEmpty(id) && string.IsNullOrEmpty(href) && string.IsNullOrEmpty(status) && string.IsNullOrEmpty(code) && string.IsNullOrEmpty(title) && string.IsNullOrEmpty(detail) && string.IsNullOrEmpty(links) && string.IsNullOrEmpty(path);
        }
    }    
}
