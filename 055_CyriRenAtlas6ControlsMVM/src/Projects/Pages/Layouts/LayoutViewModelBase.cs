/*
 * Serves as the base for page layouts that hold content containers and track which one is
 * selected. Subclasses supply the containers and the layout model. This class turns stored content
 * models into the matching view models and back, and translates messages from contents into
 * container messages. A value change in a content becomes a ContainerValueChangedMessage for the
 * container showing it. A content taking focus selects that container and announces it with a
 * ContainerSelectionChangedMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Containers;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts
{
    public abstract class LayoutViewModelBase : ViewModelNodeBase
    {
        public IContentContainer SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Only a change reported by Set raises the selection message, so assigning the
                // current item again sends nothing.
                if (SetSelectedItem(value))
                {
                    RaiseSelectionChanged(value);
                }
            }
        }

        /// <summary>
        /// Kept apart from the setter so that Handle can update the selection without raising the
        /// message twice.
        /// </summary>
        private bool SetSelectedItem(IContentContainer value)
        {
            return Set(() => SelectedItem, ref _selectedItem, value);
        }

        #region Methods

        public abstract void Load(LayoutBase layout);
        internal abstract void CleanupQueries();

        /// <summary>
        /// Handle searches this list to find the container displaying a given content.
        /// </summary>
        public abstract IEnumerable<IContentContainer> GetContents();
        public abstract IContentContainer CreateContainer();
        public abstract LayoutBase BuildModel();

        #endregion

        #region Implementation

        /// <summary>
        /// Types are compared exactly, so a subclass of a listed model type is not matched and
        /// falls into the NotImplementedException branch. A null model gives a null view model.
        /// </summary>
        internal ContentViewModelBase ContentModelToViewModel(Object model)
        {
            ContentViewModelBase value = null;

            if (model != null)
            {
                if (model.GetType() == typeof (TableContent))
                {
                    value = TableContentViewModel.FromModel((TableContent) model);
                }
                else if (model.GetType() == typeof (Pivot))
                {
                    value = PivotViewModel.FromModel((Pivot) model);
                }
                else if (model.GetType() == typeof (ChartContent))
                {
                    value = ChartContentViewModel.FromModel((ChartContent) model);
                }
                else if (model.GetType() == typeof (TextContent))
                {
                    value = TextContentViewModel.FromModel((TextContent) model);
                }
                else if (model.GetType() == typeof (ImageContent))
                {
                    value = ImageContentViewModel.FromModel((ImageContent) model);
                }
                else if (model.GetType() == typeof (PdfContent))
                {
                    value = PdfContentViewModel.FromModel((PdfContent) model);
                }
                else if (model.GetType() == typeof (RtfContent))
                {
                    value = RtfContentViewModel.FromModel((RtfContent) model);
                }
                else
                {
                    throw new NotImplementedException();
                }

                // Applied after the factory, so every view model's Id equals the model Title
                // whatever the factory set.
                value.Id = ((ContentBase) model).Title;
            }

            return value;
        }

        /// <summary>
        /// Mirrors ContentModelToViewModel. A container with no displayed content gives null, a
        /// null node throws NullReferenceException, and an unlisted view model type throws
        /// NotImplementedException.
        /// </summary>
        internal static ContentBase ContentViewModelToModel(IContentContainer node)
        {
            ContentBase value = null;

            if (node.DisplayedContent != null)
            {
                var content = node.DisplayedContent;
                if (node.DisplayedContent.GetType() == typeof (TableContentViewModel))
                {
                    value = ((TableContentViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(PivotViewModel))
                {
                    value = ((PivotViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(ChartContentViewModel))
                {
                    value = ((ChartContentViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(TextContentViewModel))
                {
                    value = ((TextContentViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(ImageContentViewModel))
                {
                    value = ((ImageContentViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(PdfContentViewModel))
                {
                    value = ((PdfContentViewModel)content).ToModel();
                }
                else if (node.DisplayedContent.GetType() == typeof(RtfContentViewModel))
                {
                    value = ((RtfContentViewModel)content).ToModel();
                }
                else
                {
                    throw new NotImplementedException();
                }

                // Copies the Id back into Title, so a round trip through both converters keeps it.
                value.Title = content.Id;
            }

            return value;
        }
        #endregion

        #region Internal

        protected void CleanupQueries(IEnumerable<IContentContainer> removedPanes)
        {
            // ToList takes a snapshot, so the message's list is unaffected if the source sequence
            // changes afterwards.
            var message = new ContainersDeletedMessage(removedPanes.ToList());
            Handle(message);
        }

        protected bool DropContainer(IContentContainer container)
        {
            var message = new DropContainerMessage(container);
            Handle(message);
            // True only if a receiver set DropHandled while handling the message.
            return message.DropHandled;
        }
        #endregion

        public override void Handle(INodeMessage message)
        {
            var contentMessage = message as ContentValueChangedMessage;
            var contentSelectionMessage = message as ContentSelectionChangedMessage;
            if (contentMessage != null)
            {
                // Changes from a content that none of this layout's containers shows are dropped
                // here and not passed on.
                var container = GetContents().FirstOrDefault(item => item.DisplayedContent == contentMessage.Content);
                if (container != null)
                {
                    base.Handle(new ContainerValueChangedMessage(container));
                }
            }
            else if (contentSelectionMessage != null)
            {
                // The result is null when no container shows the content, and the selection is
                // then cleared.
                var container = GetContents().FirstOrDefault(item => item.DisplayedContent == contentSelectionMessage.Content);
                if (SelectedItem != container)
                {
                    SetSelectedItem(container);
                }
                // Raised even when the selection did not change, unlike in the SelectedItem
                // setter, so focusing an already selected content is still announced.
                RaiseSelectionChanged(container);
            }
            else
            {
                // Any other message goes to the base handling unchanged.
                base.Handle(message);
            }
        }

        private void RaiseSelectionChanged(IContentContainer container)
        {
            // Calling base.Handle bypasses this override and any subclass override of Handle.
            base.Handle(new ContainerSelectionChangedMessage(container));
        }

        private IContentContainer _selectedItem;
    }
}
