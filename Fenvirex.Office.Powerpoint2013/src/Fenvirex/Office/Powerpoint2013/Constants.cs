/*
 * Holds the assembly's user agent text and a client fragment as compile-time constants.
 */
namespace Fenvirex.Office.Powerpoint2013
{
    internal static class Constants
    {
        public const string UserAgent = "Fenvirex.Office.PowerPoint2013/2.0.9.7";

        private const string UserAgentClient = ".PowerPoint2013/";
    }
}
