/*
 * Declares the handler for PowerPoint's presentation-save event, which receives the presentation
 * being saved as a COM interface.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_PresentationSaveEventHandler")]
    public delegate void EApplication_PresentationSaveEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres);
}
