/*
 * Base view model for a piece of page content. Id and IsReadOnly raise MvvmLight change
 * notifications through Set, LogicalParent is a plain settable link, and Handle passes every
 * incoming node message to NodeHelper.ParentHandle unless a subclass overrides it.
 */
using CyriRen.Atlas6.Controls.MVM.Common;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class ContentViewModelBase : GalaSoft.MvvmLight.ViewModelBase, INode
    {
        private string _id;
        private bool _isReadOnly;

        public string Id
        {
            // An unset id reads as an empty string, so callers never get null here.
            get { return _id ?? ""; }
            set { Set(() => Id, ref _id, value); }
        }


        public INode LogicalParent { get; set; }

        public virtual void Handle(INodeMessage message)
        {
            NodeHelper.ParentHandle(this, message);
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { Set(() => IsReadOnly, ref _isReadOnly, value); }
        }
    }
}
