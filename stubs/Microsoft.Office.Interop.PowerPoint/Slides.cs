// Stand-in for the PowerPoint primary interop assembly: a presentation's slides and the shapes on
// them (text boxes and tables), with their text, tags and position, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Slides and shapes held in memory: each slide owns a list of shapes, and each shape keeps its
    /// text, tags and bounds. Select on a slide or a shape updates the presentation's window (the
    /// current slide and the selected shapes) and then raises the application's
    /// WindowSelectionChange. Positions are 1-based as in PowerPoint and map onto 0-based lists. A
    /// bad position surfaces as the list's ArgumentOutOfRangeException rather than the COMException
    /// PowerPoint raises.
    /// </summary>
    public interface Slides : IEnumerable
    {
        int Count { get; }
        Slide this[int Index] { get; }
        Slide Add(int Index, int Layout);
    }

    public interface Slide
    {
        int SlideIndex { get; }
        Shapes Shapes { get; }
        dynamic Parent { get; }
        void Select();
    }

    public interface SlideRange
    {
        int SlideIndex { get; }
        Shapes Shapes { get; }
        dynamic Parent { get; }
        Slide this[int Index] { get; }
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
        Shape this[object Index] { get; }
        Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height);
        Shape AddTable(int NumRows, int NumColumns, float Left = -1, float Top = -1, float Width = -1, float Height = -1);
    }

    public interface Shape
    {
        int Id { get; }
        string Name { get; set; }
        dynamic Parent { get; }
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        MsoTriState HasTable { get; }
        MsoTriState HasTextFrame { get; }
        Table Table { get; }
        TextFrame TextFrame { get; }
        TextFrame2 TextFrame2 { get; }
        Tags Tags { get; }
        void Select(MsoTriState Replace = MsoTriState.msoTrue);
        void Delete();
    }

    public interface ShapeRange
    {
        int Count { get; }
        Shape this[object Index] { get; }
        MsoTriState HasTable { get; }
        MsoTriState HasTextFrame { get; }
        Table Table { get; }
        TextFrame2 TextFrame2 { get; }
        Tags Tags { get; }
    }

    public interface Tags
    {
        int Count { get; }
        string this[string Name] { get; }
        void Add(string Name, string Value);
    }

    public class SlidesClass : Slides
    {
        private readonly PresentationClass _presentation;
        private readonly List<SlideClass> _slides = new List<SlideClass>();

        internal SlidesClass(PresentationClass presentation)
        {
            _presentation = presentation;
        }

        public int Count { get { return _slides.Count; } }
        public Slide this[int Index] { get { return _slides[Index - 1]; } }

        /// <summary>A blank slide at the position (the in-memory host keeps no layouts).</summary>
        public Slide Add(int Index, int Layout)
        {
            var slide = new SlideClass(_presentation, this);
            _slides.Insert(Index - 1, slide);
            return slide;
        }

        internal int IndexOf(SlideClass slide)
        {
            return _slides.IndexOf(slide) + 1;
        }

        public IEnumerator GetEnumerator()
        {
            return _slides.GetEnumerator();
        }
    }

    public class SlideClass : Slide
    {
        private readonly SlidesClass _slides;

        internal SlideClass(PresentationClass presentation, SlidesClass slides)
        {
            Presentation = presentation;
            _slides = slides;
            Shapes = new ShapesClass(this);
        }

        internal PresentationClass Presentation { get; }
        public int SlideIndex { get { return _slides.IndexOf(this); } }
        public Shapes Shapes { get; }
        public dynamic Parent { get { return Presentation; } }

        public void Select()
        {
            Presentation.Window.CurrentSlide = this;
            Presentation.Window.SelectedShapes = new List<Shape>();
            ((ApplicationClass)Presentation.Application).OnWindowSelectionChange(Presentation.Window);
        }
    }

    public class SlideRangeClass : SlideRange
    {
        private readonly PresentationClass _presentation;
        private readonly List<Slide> _slides;

        internal SlideRangeClass(PresentationClass presentation, List<Slide> slides)
        {
            _presentation = presentation;
            _slides = slides;
        }

        public int SlideIndex { get { return _slides[0].SlideIndex; } }
        public Shapes Shapes { get { return _slides[0].Shapes; } }
        public dynamic Parent { get { return _presentation; } }
        public Slide this[int Index] { get { return _slides[Index - 1]; } }
    }

    public class ShapesClass : Shapes
    {
        /// <summary>
        /// One counter serves the whole process, so IDs keep rising across every slide and
        /// presentation. PowerPoint keeps shape IDs unique only within a slide, so its numbers
        /// restart low on each slide and differ from these.
        /// </summary>
        private static int _lastId;
        private readonly SlideClass _slide;
        private readonly List<ShapeClass> _shapes = new List<ShapeClass>();

        internal ShapesClass(SlideClass slide)
        {
            _slide = slide;
        }

        public int Count { get { return _shapes.Count; } }

        /// <summary>By 1-based position or by name.</summary>
        public Shape this[object Index]
        {
            get
            {
                var name = Index as string;
                var shape = name == null ? _shapes[Convert.ToInt32(Index) - 1] : _shapes.FirstOrDefault(s => s.Name == name);
                if (shape == null) throw new COMException("The item " + name + " wasn't found.", unchecked((int)0x80070057));
                return shape;
            }
        }

        /// <summary>
        /// Orientation is ignored and the box always holds horizontal text, unlike PowerPoint,
        /// which sets the text direction from it.
        /// </summary>
        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            return Add("TextBox", null, Left, Top, Width, Height);
        }

        /// <summary>A table of empty cells; left out, position and size are PowerPoint's defaults.</summary>
        public Shape AddTable(int NumRows, int NumColumns, float Left = -1, float Top = -1, float Width = -1, float Height = -1)
        {
            return Add("Table", new TableClass(NumRows, NumColumns), Left < 0 ? 60 : Left, Top < 0 ? 100 : Top, Width < 0 ? 600 : Width, Height < 0 ? 40 * NumRows : Height);
        }

        private Shape Add(string kind, TableClass table, float left, float top, float width, float height)
        {
            int id = ++_lastId;
            var shape = new ShapeClass(_slide, this, id, kind + " " + id, table) { Left = left, Top = top, Width = width, Height = height };
            _shapes.Add(shape);
            return shape;
        }

        internal void Remove(ShapeClass shape)
        {
            _shapes.Remove(shape);
        }

        public IEnumerator GetEnumerator()
        {
            return _shapes.ToList().GetEnumerator();
        }
    }

    public class ShapeClass : Shape
    {
        private readonly SlideClass _slide;
        private readonly ShapesClass _owner;
        private readonly TableClass _table;

        internal ShapeClass(SlideClass slide, ShapesClass owner, int id, string name, TableClass table)
        {
            _slide = slide;
            _owner = owner;
            _table = table;
            Id = id;
            Name = name;
            TextFrame2 = new TextFrame2Class();
            TextFrame = new TextFrameClass((TextFrame2Class)TextFrame2);
        }

        public int Id { get; }
        public string Name { get; set; }
        public dynamic Parent { get { return _slide; } }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public MsoTriState HasTable { get { return _table != null ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }
        public MsoTriState HasTextFrame { get { return _table == null ? MsoTriState.msoTrue : MsoTriState.msoFalse; } }

        /// <summary>The shape's table; PowerPoint raises an error for a shape that has none.</summary>
        public Table Table
        {
            get
            {
                if (_table == null) throw new COMException("This shape does not have a table.", unchecked((int)0x80048240));
                return _table;
            }
        }

        public TextFrame TextFrame { get; }
        public TextFrame2 TextFrame2 { get; }
        public Tags Tags { get; } = new TagsClass();

        /// <summary>Selects the shape (alone, or with those already selected) on its slide.</summary>
        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            var window = _slide.Presentation.Window;
            window.CurrentSlide = _slide;
            window.SelectedShapes = Replace == MsoTriState.msoFalse ? window.SelectedShapes.Concat(new[] { this }).ToList() : new List<Shape> { this };
            window.TextSelected = false;
            ((ApplicationClass)_slide.Presentation.Application).OnWindowSelectionChange(window);
        }

        public void Delete()
        {
            _owner.Remove(this);
            _slide.Presentation.Window.SelectedShapes.Remove(this);
        }
    }

    public class ShapeRangeClass : ShapeRange
    {
        private readonly List<Shape> _shapes;

        internal ShapeRangeClass(List<Shape> shapes)
        {
            _shapes = shapes;
        }

        public int Count { get { return _shapes.Count; } }
        public Shape this[object Index] { get { return _shapes[Convert.ToInt32(Index) - 1]; } }

        // The properties of a range are those of its shape (the in-memory host selects one shape at a time).
        public MsoTriState HasTable { get { return _shapes[0].HasTable; } }
        public MsoTriState HasTextFrame { get { return _shapes[0].HasTextFrame; } }
        public Table Table { get { return _shapes[0].Table; } }
        public TextFrame2 TextFrame2 { get { return _shapes[0].TextFrame2; } }
        public Tags Tags { get { return _shapes[0].Tags; } }
    }

    public class TagsClass : Tags
    {
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int Count { get { return _tags.Count; } }

        /// <summary>The tag's value, "" when the shape has no such tag.</summary>
        public string this[string Name]
        {
            get { string value; return _tags.TryGetValue(Name, out value) ? value : string.Empty; }
        }

        public void Add(string Name, string Value)
        {
            _tags[Name] = Value;
        }
    }
}
