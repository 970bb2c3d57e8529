/*
 * COM recipient collection that can be enumerated, counted and indexed through its default member.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("0006303B-0000-0000-C000-000000000046"), ComImport]
    public interface Recipients : IEnumerable
    {
        [DispId(0x50)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x50)] get; }

        /// <summary>
        /// The index travels as a VARIANT, so any value the COM side accepts can be passed.
        /// </summary>
        [DispId(0)]
        Recipient this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
