/*
 * COM attachment collection that can be enumerated, counted, indexed and added to.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("0006303C-0000-0000-C000-000000000046"), ComImport]
    public interface Attachments : IEnumerable
    {
        /// <summary>
        /// Source, Type, Position and DisplayName all travel as VARIANTs; the last three are
        /// Optional, so C# callers may leave them out.
        /// </summary>
        [DispId(0x65), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([MarshalAs(UnmanagedType.Struct), In] object Source, [MarshalAs(UnmanagedType.Struct), In, Optional] object Type, [In, MarshalAs(UnmanagedType.Struct), Optional] object Position, [MarshalAs(UnmanagedType.Struct), In, Optional] object DisplayName);
        /// <summary>
        /// DispId 0 makes this the default member, and the index is passed as a VARIANT.
        /// </summary>
        [DispId(0)]
        Attachment this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(80)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] get; }
    }
}
