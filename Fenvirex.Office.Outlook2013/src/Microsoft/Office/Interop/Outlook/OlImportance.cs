/*
 * Importance codes; zero is low, so a default value means low.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlImportance
    {
        olImportanceHigh = 2,
        olImportanceLow = 0,
        olImportanceNormal = 1
    }
}
