/*
 * Declares the COM collection of table columns with a Count and an indexer returning a Column.
 * TableFormat passes 1-based positions to the indexer and compares Count with its recorded
 * columns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    [Guid("914934C4-5A91-11CF-8700-00AA0060263B")]
    public interface Columns : Collection
    {
        [DispId(11)]
        int Count { [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(0)]
        Column this[[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

}
