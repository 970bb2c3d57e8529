/*
 * Gives the two ribbon control sizes as an enum treated as equivalent to Office's own type.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.RibbonControlSize")]

    public enum RibbonControlSize
    {
        RibbonControlSizeRegular,
        RibbonControlSizeLarge,
    }
}
