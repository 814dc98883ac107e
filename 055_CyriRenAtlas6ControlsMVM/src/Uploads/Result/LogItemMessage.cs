/*
 * Holds one log message and splits it into a header and detail lines. The header is the first
 * non-empty line, and Lines receives the lines after it, optionally capped. Split clears Lines
 * first, so it can be called again with a different cap to show more or fewer lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Result
{
    public class LogItemMessage : ViewModelBase

    {
        public LogItemMessage(LogMessageType type, string fullMessage, int? initialLines = null)
        {
            Type = type;
            FullMessage = fullMessage;
            Lines = new ObservableCollection<string>();
            Split(initialLines);

        }

        public string Header { get; set; }

        public void Split(int? numLines = null)
        {
            Lines.Clear();
            // An empty message leaves Lines empty but does not reset Header.
            if (string.IsNullOrEmpty(FullMessage))
            {
                return;

            }
            // Splitting on "\r" and "\n" as well as the platform newline handles mixed endings,
            // and RemoveEmptyEntries drops the blanks this creates; e.g. "A\r\n\r\nB\nC" gives A,
            // B, C, so Header is A and Lines is B, C.
            var splitLines = FullMessage.Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitLines.Any())
            {
                Header = splitLines.First();
                IEnumerable<string> skipLines = splitLines.Skip(1);


                // A null limit keeps every remaining line, and 0 keeps none; e.g. with "A\nB\nC"
                // and a limit of 1, Lines is just B.
                if (numLines != null)
                    skipLines = skipLines.Take(numLines.Value);
                Lines.AddRange(skipLines);
            }
        }
        public string FullMessage { get; set; }
        public LogMessageType Type { get; set; }
        public ObservableCollection<string> Lines { get; set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, FullMessage);
        }
    }
}
