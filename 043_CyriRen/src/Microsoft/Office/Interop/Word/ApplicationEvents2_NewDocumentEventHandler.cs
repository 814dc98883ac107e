/*
 * Handler type for Word's application NewDocument event, receiving the new Document;
 * TypeIdentifier lets the runtime match it by identifier to Word's interop type.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents2_NewDocumentEventHandler")]
    [ComVisible(false)]
    public delegate void ApplicationEvents2_NewDocumentEventHandler([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.Document Doc);
}
