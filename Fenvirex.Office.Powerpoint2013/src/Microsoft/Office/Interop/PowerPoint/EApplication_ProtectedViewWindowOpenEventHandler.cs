/*
 * Declares the handler for PowerPoint's protected view window open event, which passes in the
 * newly opened protected view window as a COM interface.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_ProtectedViewWindowOpenEventHandler")]
    public delegate void EApplication_ProtectedViewWindowOpenEventHandler([In][MarshalAs(UnmanagedType.Interface)] ProtectedViewWindow ProtViewWindow);
}
