/*
 * Drops a WPF popup's window out of the topmost band each time the popup opens, so other windows
 * can cover it.
 */
namespace Fenvirex.Office.Outlook2013.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;

    /// <summary>
    /// A popup that stays with Outlook's window instead of floating above every other window.
    /// </summary>
    public class NonTopmostPopup : Popup
    {
        private static readonly IntPtr HwndNoTopmost = new IntPtr(-2);

        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // The popup's own window is found through its child's presentation source; with no
            // child or no window handle, nothing changes.
            var source = Child == null ? null : PresentationSource.FromVisual(Child) as HwndSource;
            if (source != null)
            {
                // The flags keep position, size and focus as they are, so only the window's
                // z-order changes.
                SetWindowPos(source.Handle, HwndNoTopmost, 0, 0, 0, 0, SwpNoMove | SwpNoSize | SwpNoActivate);
            }
        }
    }
}
