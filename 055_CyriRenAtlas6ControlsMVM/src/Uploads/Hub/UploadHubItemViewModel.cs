/*
 * Item view models for an upload hub list, in two kinds: saved upload queries and batch tasks.
 * Both kinds share a base class that holds selection and rename state and exposes commands. Each
 * command sends its action back to the injected IUploadHubItemCallback, passing the item itself.
 * Most commands are enabled only while the callback reports CanDesignUpload. Renaming takes two
 * steps: BeginRenameCommand only sets IsRenaming, and RenameTitleCommand passes the new title to
 * the callback.
 */
using System;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Uploads.Hub
{
    public abstract class UploadHubItemViewModelBase : ViewModelBase
    {
        bool _isSelected;
        bool _isRenaming;

        protected UploadHubItemViewModelBase(IUploadHubItemCallback callback)
        {
            Callback = callback;
        }

        public IUploadHubItemCallback Callback { get; set; }

        #region DeleteQueryCommand

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. With a null Callback, the
        /// can-execute check yields false, so the command stays disabled.
        /// </summary>
        public RelayCommand DeleteQueryCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.Delete(this);
                },
                () =>
                {
                    // The null-conditional plus the false fallback lets sample items, which have
                    // no callback, bind to this command without error.
                    return Callback?.CanDesignUpload ?? false;
                });
            }
        }

        #endregion

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // MvvmLight's Set raises PropertyChanged only when the value actually changes.
                Set(() => IsSelected, ref _isSelected, value);
            }
        }

        #region ShowInspectorCommand

        public RelayCommand ShowInspectorCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.Inspect(this);
                },
                () =>
                {
                    return Callback?.CanDesignUpload ?? false;
                });
            }
        }

        #endregion

        #region ShowRuntimeCommand

        public RelayCommand ShowRuntimeCommand
        {
            get
            {
                // There is no can-execute delegate, so this command is enabled even when the
                // callback does not report CanDesignUpload.
                return new RelayCommand(() =>
                {
                    Callback.Runtime(this);
                });
            }
        }

        #endregion

        #region CopyCommand

        public RelayCommand CopyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.CopySnippet(this);
                },
                () =>
                {
                    return Callback?.CanDesignUpload ?? false;
                });
            }
        }

        #endregion

        #region PasteCommand

        public RelayCommand PasteCommand
        {
            get
            {
                // The paste command comes from the callback rather than from the item, so all
                // items share whatever command the callback supplies.
                return Callback.PasteSnippetCommand;
            }
        }

        #endregion

        #region PreviewCommand

        public RelayCommand PreviewCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.PreviewTemplate(this);
                });
            }
        }

        #endregion

        /// <summary>
        /// Plain auto-property that raises no change notification; RenameTitleCommand compares
        /// against it.
        /// </summary>
        public string Title { get; set; }

        public bool IsRenaming
        {
            get
            {
                return _isRenaming;
            }
            set
            {
                Set(() => IsRenaming, ref _isRenaming, value);
            }
        }

        #region BeginRenameCommand

        public RelayCommand BeginRenameCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // This only switches the item into rename mode; the actual title change goes
                    // through RenameTitleCommand.
                    IsRenaming = true;
                },
                () =>
                {
                    return Callback?.CanDesignUpload ?? false;
                });
            }
        }

        #endregion

        #region RenameTitleCommand

        public RelayCommand<string> RenameTitleCommand
        {
            get
            {
                return new RelayCommand<string>((title) =>
                {
                    Callback.Rename(this, title);
                },
                (title) =>
                {
                    // Enabled only for a non-empty title that differs from the current one. For
                    // example, with Title "Q1", the argument "Q1" or "" disables the command, and
                    // "Q2" enables it when CanDesignUpload is true.
                    return (Callback?.CanDesignUpload ?? false) && !string.IsNullOrEmpty(title) && !Title.Equals(title);
                });
            }
        }

        #endregion
    }

    public class UploadHubItemViewModel : UploadHubItemViewModelBase
    {
        public UploadHubItemViewModel(IUploadHubItemCallback callback, string title, CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.UploadQuery uploadQuery, UploadQueryType type)
            : base(callback)
        {
            Title = title;
            Query = uploadQuery;
            Type = type;
        }

        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Query.UploadQuery Query { get; }
        public UploadQueryType Type { get; }

        public static UploadHubItemViewModel CreateSample(string title)
        {
            // Builds a design-time item with no callback and no query, so every command guarded by
            // CanDesignUpload is disabled.
            return new UploadHubItemViewModel(null, title, null, UploadQueryType.Append);
        }
    }

    public class BatchTaskHubItemViewModel : UploadHubItemViewModelBase
    {
        public BatchTaskHubItemViewModel(IUploadHubItemCallback callback, string title, BatchTask batchTask)
            :
            base(callback)
        {
            Title = title;
            BatchTask = batchTask;
        }

        public BatchTask BatchTask { get; }

        public static BatchTaskHubItemViewModel CreateSample(string title)
        {
            // Design-time item with no callback and no batch task.
            return new BatchTaskHubItemViewModel(null, title, null);
        }
    }
}
