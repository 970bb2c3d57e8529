/*
 * COM interface for an Outlook address entry: managed code reads its kind and address, reaches its
 * property accessor and can resolve it to an Exchange user or distribution list. Each member is an
 * InternalCall routed through the runtime's COM wrapper, so the Guid and DispId values must match
 * the COM type for calls to bind.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("0006304B-0000-0000-C000-000000000046"), ComImport]
    public interface AddressEntry
    {
        /// <summary>
        /// The result is marshalled as a COM interface pointer and wrapped for managed use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfaf1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeUser GetExchangeUser();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfaef)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeDistributionList GetExchangeDistributionList();

        [DispId(0xfaf2)]
        OlAddressEntryUserType AddressEntryUserType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfaf2)] get; }

        [DispId(0xfafd)]
        PropertyAccessor PropertyAccessor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Address and Type are read-write, with strings marshalled as BSTR in both directions.
        /// </summary>
        [DispId(0x3003)]
        string Address { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3003)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(0x3900)]
        OlDisplayType DisplayType { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3900)] get; }

        [DispId(0x3002)]
        string Type { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3002)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3002)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
    }
}
