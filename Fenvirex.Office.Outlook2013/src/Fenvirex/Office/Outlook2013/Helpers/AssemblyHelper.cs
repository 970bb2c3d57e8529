namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The add-in's version, as the user agent names it.
        /// </summary>
        public static string GetVersion()
        {
            return typeof(AssemblyHelper).Assembly.GetName().Version.ToString();
        }
    }
}
