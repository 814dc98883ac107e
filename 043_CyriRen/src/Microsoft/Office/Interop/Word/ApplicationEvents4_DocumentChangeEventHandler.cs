/*
 * Handler type for Word's application DocumentChange event, which takes no arguments;
 * TypeIdentifier matches it to Word's interop type.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentChangeEventHandler")]
    [ComVisible(false)]
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
}
