/*
 * Send-event handler type; Cancel is passed by reference, so handlers can write it back.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public delegate void ApplicationEvents_11_ItemSendEventHandler([MarshalAs(UnmanagedType.IDispatch), In] object Item, [In, Out] ref bool Cancel);
}
