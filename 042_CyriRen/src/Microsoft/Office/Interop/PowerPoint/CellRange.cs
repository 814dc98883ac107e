/*
 * Declares the COM interface for a range of table cells, such as a row's Cells, with a count, an
 * indexer that TableFormat calls with 1-based positions, and an enumerator.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    [Guid("914934C8-5A91-11CF-8700-00AA0060263B")]
    public interface CellRange : Collection
    {
        /// <summary>
        /// Dispatch ID -4 is the standard new-enum member. The custom marshaler turns the returned
        /// COM enumerator into a .NET IEnumerator, which foreach over the range uses; new hides the
        /// inherited GetEnumerator.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        [DispId(11)]
        int Count { [DispId(11), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(0)]
        Cell this[[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

}
