/*
 * Holds the user agent the Excel add-in logs at startup and hands to its ribbon view model.
 */
namespace Fenvirex.Office.Excel2013
{
    internal static class Constants
    {
        public const string UserAgent = "Fenvirex.Office.Excel2013/2.0.9.7";
    }
}
