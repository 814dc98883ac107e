// Stand-in for the Outlook primary interop assembly: the application and its item windows
// (inspectors); an inspector edits its item's body in a Word document (WordEditor), as Outlook's
// mail editor does, here the in-memory Word. Outlook starts with no item window open; opening one
// raises NewInspector.
// The interfaces marked ComImport (so callers may leave out "ref" or create the application with "new")
// carry GUIDs made from the type's name (UUID v5); nothing reads them, as no COM is involved.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("5D177F71-8008-5C26-954D-52CA34DCDC25"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        Inspectors Inspectors { get; }
        string Version { get; }
        Inspector ActiveInspector();
    }

    /// <summary>Raised when an item window opens.</summary>
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface Inspectors : IEnumerable
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
        int Count { get; }
        Inspector Add(object Item);
    }

    public interface Inspector
    {
        object CurrentItem { get; }
        dynamic WordEditor { get; }
    }

    public class ApplicationClass : Application
    {
        private readonly InspectorsClass _inspectors = new InspectorsClass();

        public Inspectors Inspectors { get { return _inspectors; } }

        public string Version { get { return "16.0"; } }

        /// <summary>The item window opened last, or null when none is open.</summary>
        public Inspector ActiveInspector()
        {
            return _inspectors.Cast<Inspector>().LastOrDefault();
        }
    }

    public class InspectorsClass : Inspectors
    {
        private readonly List<Inspector> _inspectors = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count { get { return _inspectors.Count; } }

        /// <summary>Opens a window for the item, with an empty body to edit.</summary>
        public Inspector Add(object Item)
        {
            var inspector = new InspectorClass(Item);
            _inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }

        public IEnumerator GetEnumerator()
        {
            return _inspectors.GetEnumerator();
        }
    }

    public class InspectorClass : Inspector
    {
        internal InspectorClass(object item)
        {
            CurrentItem = item;
            WordEditor = new Microsoft.Office.Interop.Word.ApplicationClass().ActiveDocument;
        }

        public object CurrentItem { get; }
        public dynamic WordEditor { get; }
    }
}
