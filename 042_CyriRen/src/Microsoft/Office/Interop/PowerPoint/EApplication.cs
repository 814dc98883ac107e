/*
 * Declares delegate types for PowerPoint application events, each tagged for type equivalence
 * using the same type-library GUID and its full type name. Four receive the Presentation involved,
 * and the window activation handler also gets the DocumentWindow. The selection change handler
 * receives only the Selection.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// MarshalAs Interface passes each parameter as a COM interface pointer wrapped for managed
    /// code, and In marks it as input only.
    /// </summary>
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_AfterPresentationOpenEventHandler")]
    public delegate void EApplication_AfterPresentationOpenEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres);
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_NewPresentationEventHandler")]
    public delegate void EApplication_NewPresentationEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres);
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_PresentationOpenEventHandler")]
    public delegate void EApplication_PresentationOpenEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres);
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_WindowActivateEventHandler")]
    public delegate void EApplication_WindowActivateEventHandler([In][MarshalAs(UnmanagedType.Interface)] Presentation Pres, [In][MarshalAs(UnmanagedType.Interface)] DocumentWindow Wn);
    [TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_WindowSelectionChangeEventHandler")]
    public delegate void EApplication_WindowSelectionChangeEventHandler([In][MarshalAs(UnmanagedType.Interface)] Selection Sel);
}
