/*
 * Declares the handler for PowerPoint's presentation-open event, which passes in the opened
 * presentation as a COM interface.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_PresentationOpenEventHandler")]
    public delegate void EApplication_PresentationOpenEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres);
}
