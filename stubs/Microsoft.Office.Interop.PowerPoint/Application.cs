// Stand-in for the PowerPoint primary interop assembly: the application with its open
// presentations and the active window's selection (the in-memory host draws nothing). It starts as
// PowerPoint does when a user opens it, with one presentation of one blank slide.
// The interfaces marked ComImport (so callers may leave out "ref" or create the application with "new")
// carry GUIDs made from the type's name (UUID v5); nothing reads them, as no COM is involved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport, Guid("5D36B9E7-341D-5D21-8E72-989E0AD8DA7E"), CoClass(typeof(ApplicationClass))]
    public interface Application : EApplication_Event
    {
        Presentations Presentations { get; }
        Presentation ActivePresentation { get; }
        DocumentWindow ActiveWindow { get; }
        MsoTriState ShowWindowsInTaskbar { get; set; }
        string Version { get; }
    }

    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    public interface Presentation
    {
        string Name { get; }
        Application Application { get; }
        Slides Slides { get; }
        CustomXMLParts CustomXMLParts { get; }
    }

    public interface DocumentWindow
    {
        Selection Selection { get; }
        View View { get; }
        string Caption { get; }
    }

    /// <summary>A slide show's window; the in-memory host runs no slide shows.</summary>
    public interface SlideShowWindow
    {
    }

    public interface View
    {
        dynamic Slide { get; }
    }

    public interface Selection
    {
        PpSelectionType Type { get; }
        ShapeRange ShapeRange { get; }
        SlideRange SlideRange { get; }
    }

    public partial class ApplicationClass : Application
    {
        private readonly PresentationsClass _presentations;

        public ApplicationClass()
        {
            _presentations = new PresentationsClass(this);
            // The stub opens one presentation with one slide when it is created; PowerPoint
            // started through COM has no presentation open.
            _presentations.Add().Slides.Add(1, 12);
        }

        public Presentations Presentations { get { return _presentations; } }
        /// <summary>
        /// With no presentation open this gives null in the stub, unlike PowerPoint, which throws a
        /// COMException.
        /// </summary>
        public Presentation ActivePresentation { get { return _presentations.Active; } }
        /// <summary>
        /// With no presentation open this gives null in the stub, unlike PowerPoint, which throws a
        /// COMException.
        /// </summary>
        public DocumentWindow ActiveWindow { get { return _presentations.Active == null ? null : _presentations.Active.Window; } }
        public MsoTriState ShowWindowsInTaskbar { get; set; } = MsoTriState.msoTrue;
        /// <summary>
        /// A fixed version string, whereas PowerPoint reports the version that is installed.
        /// </summary>
        public string Version { get { return "16.0"; } }
    }

    public class PresentationsClass : Presentations
    {
        private readonly ApplicationClass _application;
        private readonly List<PresentationClass> _presentations = new List<PresentationClass>();

        internal PresentationsClass(ApplicationClass application)
        {
            _application = application;
        }

        internal PresentationClass Active { get; private set; }

        public int Count { get { return _presentations.Count; } }

        /// <summary>A new presentation without slides ("PresentationN"), which becomes the active one.</summary>
        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            // WithWindow is ignored: every new presentation gets a window and becomes active,
            // whereas PowerPoint opens none for msoFalse.
            var presentation = new PresentationClass(_application, "Presentation" + (_presentations.Count + 1));
            _presentations.Add(presentation);
            Active = presentation;
            _application.OnNewPresentation(presentation);
            return presentation;
        }

        public IEnumerator GetEnumerator()
        {
            return _presentations.GetEnumerator();
        }
    }

    public class PresentationClass : Presentation
    {
        internal PresentationClass(ApplicationClass application, string name)
        {
            Application = application;
            Name = name;
            Slides = new SlidesClass(this);
            Window = new DocumentWindowClass(this);
        }

        public string Name { get; }
        public Application Application { get; }
        public Slides Slides { get; }
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLPartsClass();
        internal DocumentWindowClass Window { get; }
    }

    public class DocumentWindowClass : DocumentWindow, View, Selection
    {
        private readonly PresentationClass _presentation;

        internal DocumentWindowClass(PresentationClass presentation)
        {
            _presentation = presentation;
        }

        /// <summary>The slide shown, and the shapes or text selected on it.</summary>
        internal SlideClass CurrentSlide { get; set; }
        internal List<Shape> SelectedShapes { get; set; } = new List<Shape>();
        internal bool TextSelected { get; set; }

        public Selection Selection { get { return this; } }
        public View View { get { return this; } }
        public string Caption { get { return _presentation.Name; } }
        public dynamic Slide { get { return CurrentSlide ?? (_presentation.Slides.Count > 0 ? _presentation.Slides[1] : null); } }

        public PpSelectionType Type
        {
            get
            {
                return SelectedShapes.Count == 0 ? (CurrentSlide == null ? PpSelectionType.ppSelectionNone : PpSelectionType.ppSelectionSlides)
                    : TextSelected ? PpSelectionType.ppSelectionText : PpSelectionType.ppSelectionShapes;
            }
        }

        public ShapeRange ShapeRange
        {
            get
            {
                if (SelectedShapes.Count == 0) throw new COMException("Nothing appropriate is currently selected.", unchecked((int)0x80048240));
                return new ShapeRangeClass(SelectedShapes);
            }
        }

        public SlideRange SlideRange
        {
            get { return new SlideRangeClass(_presentation, new List<Slide> { (Slide)Slide }); }
        }
    }
}
