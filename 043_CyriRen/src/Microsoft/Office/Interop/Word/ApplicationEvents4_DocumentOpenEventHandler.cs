/*
 * Handler type for Word's application DocumentOpen event, receiving the opened Document;
 * TypeIdentifier lets the runtime match it to Word's interop type.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;

    [ComVisible(false), TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentOpenEventHandler")]
    public delegate void ApplicationEvents4_DocumentOpenEventHandler([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.Document Doc);
}
