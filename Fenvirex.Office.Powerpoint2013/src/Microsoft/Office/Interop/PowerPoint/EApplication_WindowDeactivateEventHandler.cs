/*
 * Declares the handler for PowerPoint's window deactivation event, which passes in both the
 * presentation and the deactivated document window as COM interfaces.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_WindowDeactivateEventHandler")]
    public delegate void EApplication_WindowDeactivateEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres, [In][MarshalAs(UnmanagedType.Interface)] DocumentWindow Wn);
}
