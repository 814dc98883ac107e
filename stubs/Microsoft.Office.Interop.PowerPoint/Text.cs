// Stand-in for the PowerPoint primary interop assembly: a shape's text frame: its text (one text,
// read through TextFrame or TextFrame2), font, paragraph alignment and click action.
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// A shape's text is held in memory. TextFrame wraps TextFrame2's range, so both read and write
    /// one text and one paragraph alignment. The font and the click actions reached through
    /// TextFrame are held by that range itself.
    /// </summary>
    public interface TextFrame
    {
        TextRange TextRange { get; }
    }

    public interface TextFrame2
    {
        TextRange2 TextRange { get; }
    }

    public interface TextRange
    {
        string Text { get; set; }
        Font Font { get; }
        ParagraphFormat ParagraphFormat { get; }
        ActionSettings ActionSettings { get; }
    }

    public interface Font
    {
        MsoTriState Bold { get; set; }
        MsoTriState Italic { get; set; }
        MsoTriState Underline { get; set; }
        float Size { get; set; }
        string Name { get; set; }
        ColorFormat Color { get; }
    }

    public interface ColorFormat
    {
        int RGB { get; set; }
    }

    public interface ParagraphFormat
    {
        PpParagraphAlignment Alignment { get; set; }
    }

    public interface ActionSettings
    {
        ActionSetting this[PpMouseActivation Index] { get; }
    }

    public interface ActionSetting
    {
        PpActionType Action { get; set; }
        Hyperlink Hyperlink { get; }
    }

    public interface Hyperlink
    {
        string Address { get; set; }
        string TextToDisplay { get; set; }
    }

    public class TextFrame2Class : TextFrame2
    {
        public TextRange2 TextRange { get; } = new TextRange2Class();
    }

    public class TextFrameClass : TextFrame
    {
        internal TextFrameClass(TextFrame2Class frame)
        {
            TextRange = new TextRangeClass(frame.TextRange);
        }

        public TextRange TextRange { get; }
    }

    public class TextRangeClass : TextRange, ParagraphFormat
    {
        private readonly TextRange2 _text;

        internal TextRangeClass(TextRange2 text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public Font Font { get; } = new FontClass();
        public ParagraphFormat ParagraphFormat { get { return this; } }
        public ActionSettings ActionSettings { get; } = new ActionSettingsClass();

        /// <summary>The alignment of the text's paragraphs (the same one TextFrame2 reads).</summary>
        public PpParagraphAlignment Alignment
        {
            get { return (PpParagraphAlignment)(int)_text.ParagraphFormat.Alignment; }
            set { _text.ParagraphFormat.Alignment = (MsoParagraphAlignment)(int)value; }
        }
    }

    public class FontClass : Font, ColorFormat
    {
        /// <summary>
        /// New text gets fixed defaults (Calibri, 18 points, RGB 0), whereas PowerPoint takes a new
        /// shape's font from the presentation's theme.
        /// </summary>
        public MsoTriState Bold { get; set; } = MsoTriState.msoFalse;
        public MsoTriState Italic { get; set; } = MsoTriState.msoFalse;
        public MsoTriState Underline { get; set; } = MsoTriState.msoFalse;
        public float Size { get; set; } = 18;
        public string Name { get; set; } = "Calibri";
        public ColorFormat Color { get { return this; } }
        public int RGB { get; set; }
    }

    public class ActionSettingsClass : ActionSettings
    {
        private readonly Dictionary<PpMouseActivation, ActionSetting> _settings = new Dictionary<PpMouseActivation, ActionSetting>();

        public ActionSetting this[PpMouseActivation Index]
        {
            get
            {
                ActionSetting setting;
                if (!_settings.TryGetValue(Index, out setting)) _settings[Index] = setting = new ActionSettingClass();
                return setting;
            }
        }
    }

    public class ActionSettingClass : ActionSetting, Hyperlink
    {
        public PpActionType Action { get; set; } = PpActionType.ppActionNone;
        public Hyperlink Hyperlink { get { return this; } }
        public string Address { get; set; } = string.Empty;
        public string TextToDisplay { get; set; } = string.Empty;
    }
}
