/*
 * Handler type for Word's application NewDocument event in its later event interface, receiving
 * the new Document; TypeIdentifier matches it to Word's interop type.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_NewDocumentEventHandler")]
    [ComVisible(false)]
    public delegate void ApplicationEvents4_NewDocumentEventHandler([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.Document Doc);
}
