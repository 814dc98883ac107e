/*
 * Declares Office core enums and two COM interfaces marked with TypeIdentifier, so the runtime
 * treats each as equivalent to the type with the same GUID and name in the Office type library.
 * Each interface exposes only the members listed here, each bound to its dispatch ID. TableFormat
 * stores and reapplies the MsoTriState font values as read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoParagraphAlignment")]
    public enum MsoParagraphAlignment
    {
        msoAlignMixed = -2,
        msoAlignLeft = 1,
        msoAlignCenter = 2,
        msoAlignRight = 3,
        msoAlignJustify = 4,
        msoAlignDistribute = 5,
        msoAlignThaiDistribute = 6,
        msoAlignJustifyLow = 7
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTextOrientation")]
    public enum MsoTextOrientation
    {
        msoTextOrientationMixed = -2,
        msoTextOrientationHorizontal = 1,
        msoTextOrientationUpward = 2,
        msoTextOrientationDownward = 3,
        msoTextOrientationVerticalFarEast = 4,
        msoTextOrientationVertical = 5,
        msoTextOrientationHorizontalRotatedFarEast = 6
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// msoTrue is -1 while msoCTrue is 1, so a test for msoTrue does not match msoCTrue.
        /// </summary>
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        /// <summary>
        /// Mixed values, like msoAlignMixed and msoTextOrientationMixed, are reported when the
        /// covered text does not share one setting.
        /// </summary>
        msoTriStateMixed = -2
    }

    [ComImport]
    [Guid("000C0399-0000-0000-C000-000000000046")]
    [CompilerGenerated]
    [TypeIdentifier]
    public interface ParagraphFormat2 : _IMsoDispObj
    {
        [DispId(2)]
        MsoParagraphAlignment Alignment { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
    }

    /// <summary>
    /// DefaultMember Text, at dispatch ID 0, makes Text the value used when the object is read
    /// without naming a member.
    /// </summary>
    [ComImport]
    [Guid("000C0397-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [CompilerGenerated]
    [DefaultMember("Text")]
    public interface TextRange2 : _IMsoDispObj, IEnumerable
    {
        [DispId(0)]
        string Text { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(10)]
        ParagraphFormat2 ParagraphFormat { [DispId(10), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

}
