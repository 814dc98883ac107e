/*
 * Declares local copies of Office COM ribbon and custom XML part interfaces and a docking
 * enumeration. Each is tied by its GUID or TypeIdentifier to the Office type with the same
 * identity, so the runtime treats them as equivalent. Member order, DispIds and marshaling
 * attributes must match the COM definitions, because calls go by vtable slot or dispatch ID.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("000C0395-0000-0000-C000-000000000046"), ComImport, TypeIdentifier]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// Fills the vtable slot between Id and Tag so that Tag lands on its real slot; removing it
        /// would shift Tag onto the wrong COM method.
        /// </summary>
        void _VtblGap1_1();
        [DispId(3)]
        string Tag
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    [Guid("000C0396-0000-0000-C000-000000000046"), TypeIdentifier, ComImport]
    public interface IRibbonExtensibility
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        string GetCustomUI([MarshalAs(UnmanagedType.BStr)][In] string RibbonID);
    }

    [Guid("000C03A7-0000-0000-C000-000000000046"), ComImport, TypeIdentifier]
    public interface IRibbonUI
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void Invalidate();
    }

    [Guid("000CDB09-0000-0000-C000-000000000046"), ComImport, DefaultMember("Item"), TypeIdentifier]
    public interface _CustomXMLParts : _IMsoDispObj, IEnumerable
    {
        /// <summary>
        /// Both arguments are optional, and the schema collection is passed as a VARIANT.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(0x60030003), MethodImpl(MethodImplOptions.InternalCall)]
        CustomXMLPart Add([Optional, MarshalAs(UnmanagedType.BStr), In, DefaultParameterValue("")] string XML, [Optional, MarshalAs(UnmanagedType.Struct), In] object SchemaCollection);
        /// <summary>
        /// DispId -4 is the standard COM new-enum ID, and the custom marshaler turns the returned
        /// IEnumVARIANT into a .NET IEnumerator, so the collection works with foreach.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        IEnumerator GetEnumerator();
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPosition")]
    public enum MsoCTPDockPosition
    {
        /// <summary>
        /// Declaration order gives the values 0 through 4, which must match the Office enumeration,
        /// so reordering would change the dock position sent.
        /// </summary>
        msoCTPDockPositionLeft,
        msoCTPDockPositionTop,
        msoCTPDockPositionRight,
        msoCTPDockPositionBottom,
        msoCTPDockPositionFloating
    }
}
