/*
 * Pairs a label file name with its raw bytes, so LabelDefaultsCopy can write an embedded default
 * under that name.
 */
namespace CyriRen.Atlas40.AXLabelCopy
{
    class Label
    {
        private readonly byte[] _content;
        private readonly string _fileName = string.Empty;

        public Label(string fileName, byte[] content)
        {
            _fileName = fileName;
            _content = content;
        }

        public string FileName { get { return _fileName; } }
        public byte[] Content { get { return _content; } }
    }
}
