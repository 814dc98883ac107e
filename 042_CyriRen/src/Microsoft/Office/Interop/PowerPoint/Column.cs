/*
 * Declares the COM interface for a table column with one member, Width, a float that TableFormat
 * reads and writes to copy column widths.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    [Guid("914934C5-5A91-11CF-8700-00AA0060263B")]
    public interface Column
    {
        [DispId(2006)]
        float Width { [DispId(2006), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2006), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
    }

}
