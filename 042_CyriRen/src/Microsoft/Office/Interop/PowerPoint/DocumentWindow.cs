/*
 * Declares the COM interface for a presentation window, exposing its current Selection, its View
 * and a read-only Caption. Caption is also the default member through dispatch ID 0.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    [CompilerGenerated]
    [TypeIdentifier]
    [DefaultMember("Caption")]
    public interface DocumentWindow
    {
        [DispId(2003)]
        Selection Selection { [DispId(2003), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(2004)]
        View View { [DispId(2004), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0)]
        string Caption { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
