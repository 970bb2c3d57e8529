/*
 * Sensitivity codes; zero, the default value, is normal.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlSensitivity
    {
        olConfidential = 3,
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2
    }
}
