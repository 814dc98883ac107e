// Stand-in for the Office shared interop assembly (office.dll): the text of a shape's text frame
// and its paragraph alignment, held in memory.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }

    public enum MsoParagraphAlignment
    {
        msoAlignMixed = -2,
        msoAlignLeft = 1,
        msoAlignCenter = 2,
        msoAlignRight = 3,
        msoAlignJustify = 4,
        msoAlignDistribute = 5,
        msoAlignThaiDistribute = 6,
        msoAlignJustifyLow = 7
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationMixed = -2,
        msoTextOrientationHorizontal = 1,
        msoTextOrientationUpward = 2,
        msoTextOrientationDownward = 3,
        msoTextOrientationVerticalFarEast = 4,
        msoTextOrientationVertical = 5,
        msoTextOrientationHorizontalRotatedFarEast = 6
    }

    public interface ParagraphFormat2
    {
        MsoParagraphAlignment Alignment { get; set; }
    }

    public interface TextRange2 : IEnumerable
    {
        string Text { get; set; }
        ParagraphFormat2 ParagraphFormat { get; }
    }

    public class TextRange2Class : TextRange2
    {
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// One alignment holds for the whole text however many paragraphs it has, so msoAlignMixed
        /// never comes back here as it can from Office.
        /// </summary>
        public ParagraphFormat2 ParagraphFormat { get; } = new ParagraphFormat2Class();

        /// <summary>The runs of the text: the in-memory text is one run.</summary>
        public IEnumerator GetEnumerator()
        {
            return new List<TextRange2> { this }.GetEnumerator();
        }
    }

    public class ParagraphFormat2Class : ParagraphFormat2
    {
        public MsoParagraphAlignment Alignment { get; set; } = MsoParagraphAlignment.msoAlignLeft;
    }
}
