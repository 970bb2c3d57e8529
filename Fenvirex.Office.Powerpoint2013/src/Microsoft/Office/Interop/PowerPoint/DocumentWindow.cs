/*
 * Declares a minimal COM interface for a PowerPoint document window that exposes only its caption,
 * which is also the default member at dispatch id 0.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    [DefaultMember("Caption")]
    [TypeIdentifier]
    public interface DocumentWindow
    {
        [DispId(0)]
        string Caption { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
