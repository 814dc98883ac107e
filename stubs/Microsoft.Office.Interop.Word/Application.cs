// Stand-in for the Word primary interop assembly: the application with its open documents, the
// selection, the options and the active window (the in-memory host draws nothing and lays out no
// pages). It starts as Word does when a user opens it, with one blank document.
// The interfaces marked ComImport (so callers may leave out "ref" or create the application with "new")
// carry GUIDs made from the type's name (UUID v5); nothing reads them, as no COM is involved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("FBB74CFC-4CB2-5DD6-A631-1E1B21ADD489"), CoClass(typeof(ApplicationClass))]
    public interface Application : ApplicationEvents4_Event
    {
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Selection Selection { get; }
        Window ActiveWindow { get; }
        Options Options { get; }
        bool ScreenUpdating { get; set; }
        bool DisplayScrollBars { get; set; }
        bool ShowWindowsInTaskbar { get; set; }
        bool Visible { get; set; }
        string Version { get; }
    }

    [ComImport, Guid("34C4E977-C8A4-563A-97CA-97C7EBD6F9DF")]
    public interface Documents : IEnumerable
    {
        int Count { get; }
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
    }

    public interface Window
    {
        View View { get; }
        int Hwnd { get; }
    }

    public interface View
    {
        WdViewType Type { get; set; }
    }

    public interface Options
    {
        bool CheckGrammarAsYouType { get; set; }
        bool CheckSpellingAsYouType { get; set; }
        bool Pagination { get; set; }
    }

    public partial class ApplicationClass : Application
    {
        private readonly DocumentsClass _documents;

        public ApplicationClass()
        {
            _documents = new DocumentsClass(this);
            object missing = Type.Missing;
            _documents.Add(ref missing, ref missing, ref missing, ref missing);
        }

        public Documents Documents { get { return _documents; } }
        public Document ActiveDocument { get { return _documents.Active; } }
        public Selection Selection { get { return _documents.Active == null ? null : _documents.Active.SelectionOf; } }
        public Window ActiveWindow { get; } = new WindowClass();
        public Options Options { get; } = new OptionsClass();
        public bool ScreenUpdating { get; set; } = true;
        public bool DisplayScrollBars { get; set; } = true;
        public bool ShowWindowsInTaskbar { get; set; } = true;

        /// <summary>Whether the user can see the application; the in-memory host only keeps the setting.</summary>
        public bool Visible { get; set; }
        public string Version { get { return "16.0"; } }
    }

    public class DocumentsClass : Documents
    {
        private readonly ApplicationClass _application;
        private readonly List<DocumentClass> _documents = new List<DocumentClass>();

        internal DocumentsClass(ApplicationClass application)
        {
            _application = application;
        }

        internal DocumentClass Active { get; private set; }

        public int Count { get { return _documents.Count; } }

        /// <summary>A new blank document ("DocumentN"), which becomes the active one.</summary>
        public Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible)
        {
            var document = new DocumentClass(_application, "Document" + (_documents.Count + 1));
            _documents.Add(document);
            Active = document;
            _application.OnNewDocument(document);
            return document;
        }

        public IEnumerator GetEnumerator()
        {
            return _documents.GetEnumerator();
        }
    }

    public class WindowClass : Window
    {
        public View View { get; } = new ViewClass();

        /// <summary>The in-memory host has no window: its handle is 0.</summary>
        public int Hwnd { get { return 0; } }
    }

    public class ViewClass : View
    {
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
    }

    public class OptionsClass : Options
    {
        public bool CheckGrammarAsYouType { get; set; } = true;
        public bool CheckSpellingAsYouType { get; set; } = true;
        public bool Pagination { get; set; } = true;
    }
}
