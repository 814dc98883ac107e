/*
 * Declares local COM interfaces for Office document properties. DocumentProperties is a collection
 * whose GetEnumerator wraps the COM IEnumVARIANT through EnumeratorToEnumVariantMarshaler, so
 * foreach can walk it. DocumentProperty exposes one entry's Name and Value, and Value is its
 * default member for late-bound access. Warning 1591 is disabled for the rest of the file, so
 * these public members raise no missing-XML-comment warnings.
 */
#pragma warning disable 1591

namespace Microsoft.Office.Core {
    using System;
    
    
    /// <summary>
    /// The DocumentProperties Class.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("2DF8D04D-5BFA-101B-BDE5-00AA0044DE52")]
    [global::System.Reflection.DefaultMemberAttribute("Item")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface DocumentProperties : System.Collections.IEnumerable {
        
        /// <summary>
        /// GetEnumerator method wrapper for native COM method 
        /// IEnumVARIANT._NewEnum returning IEnumerator.
        /// </summary>
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(global::System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
        new System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// The Guid and TypeIdentifier attributes let the runtime treat this interface as the same type
    /// as Office's own, so property objects returned from COM can be cast to it.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52")]
    [global::System.Reflection.DefaultMemberAttribute("Value")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface DocumentProperty {
        
        /// <summary>
        /// Name property getter.
        /// </summary>
        System.String Name { 
            // LCIDConversion(0) makes the runtime insert the current locale ID as the first
            // unmanaged argument, ahead of any declared ones.
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The name is sent as a BSTR and is input only; nothing is copied back to the caller.
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            set;
        }
        
        /// <summary>
        /// Value property getter.
        /// </summary>
        object Value { 
            // Value travels as a VARIANT, so the boxed object's runtime type depends on what the
            // property holds; check it before casting.
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // A null object is sent as VT_EMPTY, while DBNull.Value becomes VT_NULL.
            [param: global::System.Runtime.InteropServices.In()]
            [param: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.LCIDConversionAttribute(0)]
            set;
        }
    }
}
