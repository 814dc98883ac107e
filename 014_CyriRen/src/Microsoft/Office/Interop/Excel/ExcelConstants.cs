/*
 * Declares local COM interop types for Excel: five application event delegates and IDispatch-based
 * interfaces for AutoFilter, Font and HPageBreaks. The Guid and TypeIdentifier attributes let the
 * runtime treat these as the same types Excel's type library defines, so objects Excel hands back
 * can be cast to them. Because the interfaces are IDispatch-based, each call is routed by its
 * DispId rather than by position. Members may therefore appear in any order, and only the ones the
 * program needs are declared. The event delegates receive sheets as plain IDispatch objects, so
 * handlers must cast them to a worksheet type. Every Font property except ThemeFont exchanges its
 * value as a VARIANT boxed in object.
 */
namespace Microsoft.Office.Interop.Excel {
    using System;
    
    
    /// <summary>
    /// The Application Class.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_" +
        "SheetCalculateEventHandler")]
    public delegate void AppEvents_SheetCalculateEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh);
    
    /// <summary>
    /// The Application Class.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_" +
        "SheetSelectionChangeEventHandler")]
    public delegate void AppEvents_SheetSelectionChangeEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Sh, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Range Target);
    
    /// <summary>
    /// The Application Class.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_" +
        "WindowActivateEventHandler")]
    public delegate void AppEvents_WindowActivateEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Workbook Wb, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Window Wn);
    
    /// <summary>
    /// The Application Class.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_" +
        "WorkbookActivateEventHandler")]
    public delegate void AppEvents_WorkbookActivateEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Workbook Wb);
    
    /// <summary>
    /// The Application Class.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.AppEvents_" +
        "WorkbookOpenEventHandler")]
    public delegate void AppEvents_WorkbookOpenEventHandler([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)] Workbook Wb);
    
    /// <summary>
    /// The AutoFilter Class.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("00024432-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface AutoFilter {

        /// <summary>
        /// ShowAllData method wrapper for native COM method Excel.AutoFilter.ShowAllData.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(794)]
        void ShowAllData();
    }
    
    /// <summary>
    /// The Font Class.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("0002084D-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font {
        
        /// <summary>
        /// Bold property accessor.
        /// Return type was originally Excel.XlThreeState.
        /// </summary>
        object Bold { 
            // The VARIANT comes back boxed, so its runtime type has to be checked before casting;
            // assuming bool would throw on any other boxed type.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(96)]
            get;
            // The setter shares DispId 96 with the getter. IDispatch tells a read from a write by
            // the invoke kind, not by a separate id, so both ids must change together.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(96)]
            set;
        }

        /// <summary>
        /// Color property accessor.
        /// </summary>
        object Color { 
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(99)]
            get;
            // In() marks the value as input only, so nothing is copied back into the caller's
            // variable after Excel returns.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(99)]
            set;
        }
        
        /// <summary>
        /// FontStyle property accessor.
        /// </summary>
        object FontStyle { 
            // Only DispId 177 selects the Excel member. Reordering or renaming this property in
            // the interface changes nothing at run time, but changing the id reads a different
            // member.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(177)]
            get;
            // Whatever object is passed becomes a VARIANT of matching type: a string gives a
            // string VARIANT and a boxed int an integer one.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(177)]
            set;
        }
        
        /// <summary>
        /// Italic property accessor.
        /// </summary>
        object Italic { 
            // Read through DispId 101; the getter and the setter below must keep this same id.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(101)]
            get;
            // A null value is sent as VT_EMPTY, while DBNull.Value is sent as VT_NULL, so the two
            // are not interchangeable when writing.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(101)]
            set;
        }
        
        /// <summary>
        /// Name property accessor.
        /// </summary>
        object Name { 
            // Declared as object, not string, so the font name arrives boxed and needs a cast or
            // ToString before string use.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(110)]
            get;
            // Passing a string here is marshaled as a string VARIANT, with no conversion on the
            // .NET side.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(110)]
            set;
        }
        
        /// <summary>
        /// OutlineFont property accessor.
        /// </summary>
        object OutlineFont { 
            // Returned as a boxed VARIANT through DispId 221; inspect its type as with the other
            // object-typed Font properties.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(221)]
            get;
            // Writes through the same DispId 221 as the getter, using a put invoke.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(221)]
            set;
        }
        
        /// <summary>
        /// Shadow property accessor.
        /// </summary>
        object Shadow { 
            // DispId 103 must stay identical on this getter and the setter that follows.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(103)]
            get;
            // The boxed value passed in is converted to a VARIANT on each call; no reference to
            // the caller's object is kept.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(103)]
            set;
        }
        
        /// <summary>
        /// Size property accessor.
        /// </summary>
        object Size { 
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(104)]
            get;
            // Boxing an int or a double both work here; the VARIANT type follows the boxed type.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(104)]
            set;
        }
        
        /// <summary>
        /// Strikethrough property accessor.
        /// </summary>
        object Strikethrough { 
            // Read through DispId 105, shared with the setter below.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(105)]
            get;
            // Written through DispId 105 with the put invoke kind.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(105)]
            set;
        }

        /// <summary>
        /// Subscript property accessor.
        /// </summary>
        object Subscript { 
            // Subscript uses DispId 179 and Superscript 178. The two are adjacent, and swapping
            // them would silently exchange the properties.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(179)]
            get;
            // Input only; the setter keeps DispId 179, matching its getter.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(179)]
            set;
        }
        
        /// <summary>
        /// Superscript property accessor.
        /// </summary>
        object Superscript { 
            // DispId 178 must match on both accessors.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(178)]
            get;
            // Writes through DispId 178 with the put invoke kind.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(178)]
            set;
        }
        
        /// <summary>
        /// Underline property accessor.
        /// Return type was originally Excel.XlUnderlineStyle.
        /// </summary>
        object Underline { 
            // The enum value arrives as a boxed VARIANT rather than as a typed enum. Convert it to
            // an integer before comparing it with enum members.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(106)]
            get;
            // Passing a boxed enum or integer sends its numeric value in the VARIANT.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(106)]
            set;
        }
        
        /// <summary>
        /// TintAndShade property accessor.
        /// </summary>
        object TintAndShade { 
            // Read through DispId 2366 as a boxed VARIANT, like the other object-typed properties.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(2366)]
            get;
            // Writes through DispId 2366; the boxed number's type decides the VARIANT type sent.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispIdAttribute(2366)]
            set;
        }
        
        /// <summary>
        /// ThemeFont property accessor.
        /// </summary>
        XlThemeFont ThemeFont { 
            // This is the only Font member typed as an enum rather than object, and it has no
            // MarshalAs. The value travels as its underlying integer, and the getter returns a
            // typed XlThemeFont with no cast.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [global::System.Runtime.InteropServices.DispIdAttribute(2367)]
            get;
            // The CLR does not check that the value is a declared member of XlThemeFont before
            // sending it, so any integer cast to the enum is passed on.
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
            [param: global::System.Runtime.InteropServices.In()]
            [global::System.Runtime.InteropServices.DispIdAttribute(2367)]
            set;
        }
    }
    
    /// <summary>
    /// The HPageBreaks Class.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("00024404-0000-0000-C000-000000000046")]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [global::System.Reflection.DefaultMemberAttribute("_Default")]
    public interface HPageBreaks : System.Collections.IEnumerable {
    
        /// <summary>
        /// Add method wrapper for native COM method 
        /// Excel.HPageBreaks.Add.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [global::System.Runtime.InteropServices.DispIdAttribute(181)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        HPageBreak Add([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Before);
    }
}
