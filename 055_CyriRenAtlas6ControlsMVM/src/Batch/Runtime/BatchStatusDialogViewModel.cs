/*
 * Backs a dialog that lists a batch's error and warning messages. It builds LogItemMessage lists
 * from an ExecutionStatus and gives them to the view through one CompositeCollection. The expand,
 * collapse and toggle commands share the NumLinesToShow and IsExpandedLast state and apply it to
 * every message through Split. Copy and Export both format the same text through MessageToString
 * and report failures through the controller. The static sample properties build instances from
 * fixed text with a null controller.
 */
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Uploads.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

namespace CyriRen.Atlas6.Controls.MVM.Batch.Runtime
{
    public class BatchStatusDialogViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The atlas controller
        /// </summary>
        private IAtlasController Atlas { get; set; }

        /// <summary>
        /// AllMessages wraps this list instance and the warnings list. Assigning a new list to
        /// either property after construction leaves AllMessages showing the old one.
        /// </summary>
        public List<LogItemMessage> ErrorMessages { get; set; }

        public List<LogItemMessage> WarningMessages { get; set; }

        private ExecutionStatus Status { get; set; }

        public BatchStatusDialogViewModel(IAtlasController atlas, ExecutionStatus status)
        {
            Atlas = atlas;
            Status = status;

            // Both lists must exist before Update fills them and before the containers below
            // capture them.
            ErrorMessages = new List<LogItemMessage>();
            WarningMessages = new List<LogItemMessage>();
            Update();

            AllMessages = new CompositeCollection();
            AllMessages.Add(new CollectionContainer { Collection = ErrorMessages });
            AllMessages.Add(new CollectionContainer { Collection = WarningMessages });
        }

        /// <summary>
        /// The number of lines shown per message. It starts at 0 and is shared by the expand and
        /// collapse commands and set by the toggle.
        /// </summary>
        private int NumLinesToShow { get; set; }

        /// <summary>
        /// Clears both lists first, so repeated calls rebuild them rather than add duplicate
        /// entries.
        /// </summary>
        private void Update()
        {
            ErrorMessages.Clear();
            WarningMessages.Clear();
            ErrorMessages.AddRange(from msg in Status.ErrorMessages
                                   select new LogItemMessage(LogMessageType.Error, msg, 0));
            WarningMessages.AddRange(from msg in Status.WarningMessages
                                     select new LogItemMessage(LogMessageType.Warning, msg, 0));
        }


        public RelayCommand ExpandCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clamps the count to the longest message before stepping, so repeated expands
                    // past the end don't keep growing it. With messages of 3 and 5 lines and a
                    // count of 7, it drops to 5, becomes 6, and each message is split at 6.
                    NumLinesToShow = Math.Min(NumLinesToShow, GetAllMessages().Max(m => m.Lines.Count));
                    NumLinesToShow++;
                    foreach (var message in GetAllMessages())
                    {
                        message.Split(NumLinesToShow);
                    }
                });
            }
        }

        public RelayCommand CollapseCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    NumLinesToShow = Math.Min(NumLinesToShow, GetAllMessages().Max(m => m.Lines.Count));
                    // Uses the same clamp as expand, then steps down by one but never below 0.
                    NumLinesToShow = NumLinesToShow == 0 ? 0 : NumLinesToShow - 1;
                    foreach (var line in GetAllMessages())
                    {
                        line.Split(NumLinesToShow);
                    }
                });
            }
        }

        public RelayCommand ToggleExpandCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Alternates between two branches. The first run, with IsExpandedLast false,
                    // passes null to Split and sets the count to the longest message. The next run
                    // passes 0 and resets the count to 0.
                    int? lineToShow = null;
                    if (IsExpandedLast)
                    {
                        lineToShow = 0;
                        NumLinesToShow = 0;
                    }
                    else
                    {
                        lineToShow = null;
                        NumLinesToShow = GetAllMessages().Max(line => line.Lines.Count);
                    }
                    foreach (var line in GetAllMessages())
                    {
                        line.Split(lineToShow);
                    }
                    IsExpandedLast = !IsExpandedLast;
                });
            }
        }

        /// <summary>
        /// True only when errors and warnings both exist, not when just one of them does.
        /// </summary>
        public bool HasWarningsAndErrors
        {
            get { return ErrorMessages.Any() && WarningMessages.Any(); }
        }

        public CompositeCollection AllMessages { get; set; }

        /// <summary>
        /// Errors come first, then warnings, matching the order of the containers in AllMessages.
        /// </summary>
        private IEnumerable<LogItemMessage> GetAllMessages()
        {
            return ErrorMessages.Concat(WarningMessages);
        }

        public RelayCommand CopyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A failure to set the clipboard is caught here and shown through the
                        // controller, so it doesn't escape the command.
                        System.Windows.Clipboard.SetText(MessageToString());
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to copy", ex);
                    }
                });
            }
        }

        public RelayCommand ExportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A null result skips writing. An existing file is deleted before the text
                        // is written to its path.
                        var file = Atlas.View.ShowSaveDialog("", "Text log|*.txt");
                        if (file != null)
                        {
                            if (file.Exists)
                            {
                                file.Delete();
                            }
                            System.IO.File.WriteAllText(file.FullName, MessageToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to export", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Writes each non-empty group as a count line, then its full messages separated by a line
        /// of 80 '=' characters, then a blank line. With 2 errors and no warnings this gives
        /// "Errors: 2", the first error, the separator, the second error, and a blank line.
        /// </summary>
        private string MessageToString()
        {
            var preview = new StringBuilder();
            if (ErrorMessages.Any())
            {
                preview.AppendLine(string.Format("Errors: {0}", ErrorMessages.Count));
                preview.AppendLine(string.Join(string.Format("\r\n{0}\r\n", new string('=', 80)),
                    ErrorMessages.Select(e => e.FullMessage)));
                preview.AppendLine();
            }

            if (WarningMessages.Any())
            {
                preview.AppendLine(string.Format("Warnings: {0}", WarningMessages.Count));
                preview.AppendLine(string.Join(string.Format("\r\n{0}\r\n", new string('=', 80)),
                    WarningMessages.Select(e => e.FullMessage)));
                preview.AppendLine();
            }

            return preview.ToString();
        }

        /// <summary>
        /// Three errors and two warnings. Each access builds a new instance.
        /// </summary>
        public static BatchStatusDialogViewModel Sample
        {
            get { return CreateSample(true, true); }
        }

        public static BatchStatusDialogViewModel SampleWarnings
        {
            get { return CreateSample(false, true); }
        }

        public static BatchStatusDialogViewModel SampleErrors
        {
            get { return CreateSample(true, false); }
        }

        /// <summary>
        /// Each sample message is a numbered label followed by the same multi-line text. Lists for
        /// a kind that is switched off are left as the new status has them, and the view model gets
        /// a null controller.
        /// </summary>
        private static BatchStatusDialogViewModel CreateSample(bool hasErrors, bool hasWarnings)
        {
            var line = @"Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod
tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam,
quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo
consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse
cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non
proident, sunt in culpa qui officia deserunt mollit anim id est laborum.
";
            ExecutionStatus status = new ExecutionStatus();
            if (hasErrors)
            {
                status.ErrorMessages = new List<string>
                    {
                        "Error 1: " + line,
                        "Error 2: " + line,
                        "Error 3: " + line
                    };
            }
            if (hasWarnings)
            {
                status.WarningMessages = new List<string>
                    {
                        "Warning 1: " + line,
                        "Warning 2: " + line
                    };
            }

            return new BatchStatusDialogViewModel(null, status);
        }

        /// <summary>
        /// Records which branch the last toggle took. It is false at start, so the first toggle
        /// takes the null branch.
        /// </summary>
        private bool IsExpandedLast { get; set; }
    }
}
