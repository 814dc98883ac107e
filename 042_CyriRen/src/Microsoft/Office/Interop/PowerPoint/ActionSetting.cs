/*
 * Declares PowerPoint's ActionSetting and ActionSettings COM interfaces for type equivalence. They
 * expose only an action type, its hyperlink, and a collection indexer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [CompilerGenerated]
    [TypeIdentifier]
    [Guid("9149348D-5A91-11CF-8700-00AA0060263B")]
    public interface ActionSetting
    {
        [DispId(2003)]
        PpActionType Action { [DispId(2003), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(2003), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

        [DispId(2008)]
        Hyperlink Hyperlink { [DispId(2008), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("9149348C-5A91-11CF-8700-00AA0060263B")]
    [TypeIdentifier]
    [CompilerGenerated]
    public interface ActionSettings : Collection
    {
        /// <summary>
        /// The indexer is the collection's default member at dispatch ID 0, and it takes a
        /// PpMouseActivation value rather than a position.
        /// </summary>
        [DispId(0)]
        ActionSetting this[[In] PpMouseActivation Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

}
