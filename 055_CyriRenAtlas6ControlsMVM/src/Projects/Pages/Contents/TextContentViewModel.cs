/*
 * Holds a text page element: its text, a border flag and a text style view model, and converts
 * them to and from the TextContent model. Editing Text sends ContentValueChangedMessage to the
 * container, while loading from the model sets the text without that message, and gaining focus
 * sends ContentSelectionChangedMessage. TextStyleViewModel stores font, color and alignment, with
 * defaults of black 12-point Segoe UI centered vertically, and maps its enums and colors to
 * strings for the model.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class TextContentViewModel : ContentViewModelBase
    {
        private string _text;
        private bool _isShowBorder;
        private TextStyleViewModel _style = new TextStyleViewModel();

        public TextContentViewModel()
        {
        }

        /// <summary>
        /// The message is sent only when Set reports a real change, so assigning the same text
        /// again sends nothing.
        /// </summary>
        public string Text { get { return _text; } set { if (SetText(value)) Handle(new ContentValueChangedMessage(this)); } }

        /// <summary>
        /// Lets FromModel fill in the text without sending ContentValueChangedMessage.
        /// </summary>
        private bool SetText(string value)
        {
            return Set(() => Text, ref _text, value);
        }

        public TextStyleViewModel Style { get { return _style; } set { Set(() => Style, ref _style, value); } }

        public static TextContentViewModel FromModel(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextContent text)
        {
            // text must be non-null. A null Style in the model yields a default
            // TextStyleViewModel.
            var m = new TextContentViewModel { Id = text.Title, IsShowBorder = text.IsShowBorder, Style = TextStyleViewModel.FromModel(text.Style) };
            m.SetText(text.Text);
            return m;
        }

        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextContent ToModel()
        {
            var pageText = new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextContent();
            pageText.Title = Id;
            pageText.Text = Text;
            pageText.IsShowBorder = IsShowBorder;
            pageText.Style = Style.ToModel();
            return pageText;
        }

        public bool IsShowBorder { get { return _isShowBorder; } set { Set(() => IsShowBorder, ref _isShowBorder, value); } }

        /// <summary>
        /// Called when the text element gains focus, so the container treats it as the selected
        /// content.
        /// </summary>
        public void GotFocused()
        {
            Handle(new ContentSelectionChangedMessage(this));
        }
    }

    public class TextStyleViewModel : ViewModelBase
    {
        private Color _foreground = Colors.Black;
        private double _fontSize = 12;
        private bool _isBold;
        private bool _isItalic;
        private bool _isUnderline;
        private TextAlignment _textAlignment;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Center;
        private string _fontFamily = "Segoe UI";
        private bool _isWrapText;

        /// <summary>
        /// In the designer, the sample style shows bold text.
        /// </summary>
        public TextStyleViewModel()
        {
            if (IsInDesignMode)
            {
                IsBold = true;
            }
        }

        public Color Foreground { get { return _foreground; } set { Set(() => Foreground, ref _foreground, value); } }
        /// <summary>
        /// Values of zero or below are ignored, so the size keeps its previous value (12 for a new
        /// instance).
        /// </summary>
        public double FontSize { get { return _fontSize; } set { if (value > 0) Set(() => FontSize, ref _fontSize, value); } }
        public bool IsWrapText { get { return _isWrapText; } set { Set(() => IsWrapText, ref _isWrapText, value); } }
        public bool IsBold { get { return _isBold; } set { Set(() => IsBold, ref _isBold, value); } }
        public bool IsItalic { get { return _isItalic; } set { Set(() => IsItalic, ref _isItalic, value); } }
        public bool IsUnderline { get { return _isUnderline; } set { Set(() => IsUnderline, ref _isUnderline, value); } }
        public TextAlignment TextAlignment { get { return _textAlignment; } set { Set(() => TextAlignment, ref _textAlignment, value); } }
        public VerticalAlignment VerticalAlignment { get { return _verticalAlignment; } set { Set(() => VerticalAlignment, ref _verticalAlignment, value); } }
        /// <summary>
        /// A null or empty name is ignored, and the previous family is kept.
        /// </summary>
        public string FontFamily { get { return _fontFamily; } set { if (!string.IsNullOrEmpty(value)) Set(() => FontFamily, ref _fontFamily, value); } }

        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextStyle ToModel()
        {
            return new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextStyle
            {
                Foreground = Foreground.ToString(),
                FontSize = FontSize,
                IsBold = IsBold,
                IsItalic = IsItalic,
                IsUnderline = IsUnderline,
                TextAlignment = TextAlignment.ToString(),
                VerticalAlignment = VerticalAlignment.ToString(),
                FontFamily = FontFamily,
                IsWrapText = IsWrapText
            };
        }

        /// <summary>
        /// Alignment strings that fail to parse leave the enum at its zero value: Left for
        /// TextAlignment and Top for VerticalAlignment. So a missing VerticalAlignment loads as
        /// Top, not the Center default. An empty foreground becomes Black. A FontSize of 0 or an
        /// empty FontFamily is dropped by the setters, which keep 12 and Segoe UI. A null style
        /// gives all defaults.
        /// </summary>
        public static TextStyleViewModel FromModel(CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.TextStyle style)
        {
            if (style != null)
            {
                TextAlignment textAlignment;
                Enum.TryParse(style.TextAlignment, out textAlignment);
                var foreground = (String.IsNullOrEmpty(style.Foreground)) ? Colors.Black : ((Color)ColorConverter.ConvertFromString(style.Foreground));
                VerticalAlignment verticalAlignment;
                Enum.TryParse(style.VerticalAlignment, out verticalAlignment);
                return new TextStyleViewModel
                {
                    Foreground = foreground,
                    FontSize = style.FontSize,
                    IsBold = style.IsBold,
                    IsItalic = style.IsItalic,
                    IsUnderline = style.IsUnderline,
                    TextAlignment = textAlignment,
                    VerticalAlignment = verticalAlignment,
                    FontFamily = style.FontFamily,
                    IsWrapText = style.IsWrapText
                };
            }
            return new TextStyleViewModel();
        }
    }
}
