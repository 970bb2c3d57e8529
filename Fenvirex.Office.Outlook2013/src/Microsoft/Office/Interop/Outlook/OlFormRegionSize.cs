/*
 * Embedded form region size enum; zero, the default value, is the separate type.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlFormRegionSize")]
    public enum OlFormRegionSize
    {
        olFormRegionTypeAdjoining = 1,
        olFormRegionTypeSeparate = 0
    }
}
