/*
 * Declares the COM color interface with one read-write member, RGB, an int that is also its
 * default member through dispatch ID 0.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    
    [ComImport]
    [Guid("91493452-5A91-11CF-8700-00AA0060263B")]
    [CompilerGenerated]
    [TypeIdentifier]
    [DefaultMember("RGB")]
    public interface ColorFormat
    {
        [DispId(0)]
        int RGB { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
    }

}
