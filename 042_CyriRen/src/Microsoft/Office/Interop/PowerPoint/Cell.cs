/*
 * Declares the COM interface for a table cell with two read-only members: the Shape that
 * TableFormat reads text formatting from, and whether the cell is selected.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [Guid("914934C9-5A91-11CF-8700-00AA0060263B")]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface Cell
    {
        [DispId(2003)]
        Shape Shape { [DispId(2003), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(2008)]
        bool Selected { [DispId(2008), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

}
