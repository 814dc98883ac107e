/*
 * Abstract base for the editor nodes shown in the field properties editor. Derived nodes supply
 * Label and IsMissing and may override ErrorMessage, TabTitle and Help, while whether the field
 * exists is decided by a delegate that the creator of the node assigns.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;
using System;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.FieldPropertiesEditor
{
    public abstract class EditFieldNodeBase
        : ViewModelBase, IHelpSource
    {
        protected static readonly string MISSING_FIELD_ERROR_TEMPLATE = "{0} ({1}) is missing";

        private HelpViewModel _help = HelpViewModel.Empty;

        public Func<bool> IsFieldExists { get; set; }
        /// <summary>
        /// Calls IsFieldExists on every read, so IsFieldExists must be assigned before IsExist is
        /// read; otherwise invoking the null delegate throws NullReferenceException.
        /// </summary>
        public bool IsExist { get { return IsFieldExists(); } }

        public virtual string ErrorMessage => string.Empty;
        public virtual string TabTitle => "Field";

        public abstract string Label { get; }
        public abstract bool IsMissing { get; }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public virtual HelpViewModel Help
        {
            get { return _help; }
            set { this._help = value; }
        }
    }
}
