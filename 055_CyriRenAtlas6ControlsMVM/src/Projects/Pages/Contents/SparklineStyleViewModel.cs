/*
 * Editable sparkline style for one table column, with change notification on every property,
 * converted to and from the persisted SparklineStyle inside a TableColumnStyle. Colors are held
 * here as nullable Color values and stored in the model as invariant strings, where an empty
 * string means no color. BuildModel replaces the model's SparklineStyle with a new object on every
 * call, and LoadModel reads from it, falling back to a new SparklineStyle when it is null.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class SparklineStyleViewModel : ViewModelBase
    {
        private SparkLineType _type;
        private Color? _color;
        /// <summary>
        /// Negative points start switched on and shown in red until a loaded model overrides them.
        /// </summary>
        private bool _negativePoint = true;
        private Color? _negativeColor = Colors.Red;
        private Color? _lastColor;
        private bool _lastPoint;
        private bool _showAxis;

        public SparkLineType Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

        public Color? Color
        {
            get { return _color; }
            set { Set(() => Color, ref _color, value); }
        }

        public bool NegativePoint
        {
            get { return _negativePoint; }
            set { Set(() => NegativePoint, ref _negativePoint, value); }
        }

        public Color? NegativeColor
        {
            get { return _negativeColor; }
            set { Set(() => NegativeColor, ref _negativeColor, value); }
        }


        public Color? LastColor
        {
            get { return _lastColor; }
            set { Set(() => LastColor, ref _lastColor, value); }
        }

        public bool LastPoint
        {
            get { return _lastPoint; }
            set { Set(() => LastPoint, ref _lastPoint, value); }
        }

        public bool ShowAxis
        {
            get { return _showAxis; }
            set { Set(() => ShowAxis, ref _showAxis, value); }
        }

        public void BuildModel(TableColumnStyle model)
        {
            var sparkline = new SparklineStyle();
            model.SparklineStyle = sparkline;

            sparkline.Type = Type;
            ColorConverter converter = new ColorConverter();
            // ConvertToInvariantString produces text that ConvertFromInvariantString in LoadModel
            // can read back, and an unset color is stored as an empty string.
            sparkline.Color = Color.HasValue ? converter.ConvertToInvariantString(Color) : "";
            sparkline.LastPoint = LastPoint;
            sparkline.LastColor = LastColor.HasValue ? converter.ConvertToInvariantString(LastColor) : "";
            sparkline.NegativePoint = NegativePoint;
            sparkline.NegativeColor = NegativeColor.HasValue ? converter.ConvertToInvariantString(NegativeColor) : "";
            sparkline.ShowAxis = ShowAxis;
        }

        public void LoadModel(TableColumnStyle model)
        {
            // A null style is loaded as a new SparklineStyle, so every property still gets
            // assigned.
            var sparkline = model.SparklineStyle ?? new SparklineStyle();

            Type = sparkline.Type;

            var parseColor = new System.Func<string, Color?>(color =>
            {
                // Null or empty strings map to no color, anything else is parsed, and text the
                // converter cannot read makes it throw.
                return string.IsNullOrEmpty(color) ? default(Color?) : (Color?)(new ColorConverter().ConvertFromInvariantString(color));
            });

            Color = parseColor(sparkline.Color);
            LastPoint = sparkline.LastPoint;
            LastColor = parseColor(sparkline.LastColor);
            NegativePoint = sparkline.NegativePoint;
            NegativeColor = parseColor(sparkline.NegativeColor);
            ShowAxis = sparkline.ShowAxis;
        }
    }
}
