/*
 * COM interface for one Outlook attachment: it saves the attachment to a file path and exposes its
 * names, index, kind and property accessor. Calls are InternalCall through the COM wrapper, with
 * strings crossing as BSTR.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("00063007-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Attachment
    {
        /// <summary>
        /// The path goes in as a BSTR and nothing is returned, so a failure reaches managed code as
        /// an exception.
        /// </summary>
        [DispId(0x68), MethodImpl(MethodImplOptions.InternalCall)]
        void SaveAsFile([In, MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(0xfafd)]
        PropertyAccessor PropertyAccessor { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3001)]
        string DisplayName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// FileName is read-only, unlike DisplayName.
        /// </summary>
        [DispId(0x3704)]
        string FileName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3704)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x5b)]
        int Index { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5b)] get; }

        [DispId(0x3705)]
        OlAttachmentType Type { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3705)] get; }
    }
}
