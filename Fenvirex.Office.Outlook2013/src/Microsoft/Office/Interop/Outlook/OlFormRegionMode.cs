/*
 * Embedded form region mode enum, matched by type identifier; read is zero, so it is the default
 * value.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlFormRegionMode")]
    public enum OlFormRegionMode
    {
        olFormRegionCompose = 1,
        olFormRegionPreview = 2,
        olFormRegionRead = 0
    }
}
