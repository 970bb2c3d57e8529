/*
 * COM interface for one mail recipient, giving its address, name, entry ID, type and underlying
 * address entry. Calls go through the COM wrapper, with strings marshalled as BSTR.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("00063045-0000-0000-C000-000000000046"), ComImport]
    public interface Recipient
    {
        /// <summary>
        /// Read-only here, unlike the address entry's own Address.
        /// </summary>
        [DispId(12291)]
        string Address { [MethodImpl(MethodImplOptions.InternalCall), DispId(12291)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x79)]
        AddressEntry AddressEntry { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x79)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x79)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0xf01e)]
        string EntryID { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf01e)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x3001)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3001)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// Exposed as a plain int, so enum codes must be cast before they can be assigned to it.
        /// </summary>
        [DispId(0xc15)]
        int Type { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc15)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xc15)] [param: In] set; }
    }
}
