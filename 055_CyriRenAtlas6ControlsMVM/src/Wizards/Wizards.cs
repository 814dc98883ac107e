/*
 * Concrete wizard and page types for the query wizard. QueryPaneWizard adds nothing to Wizard.
 * QueryWizardItem exposes help taken from its content and raises Help again whenever Content
 * changes. The two subclasses give typed access to field-selector and table-selector content.
 */
using System.Linq.Expressions;
using System.Windows.Controls;
using GalaSoft.MvvmLight.CommandWpf;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.CommonClient.WPF;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Wizards.FieldSelector;
using CyriRen.Atlas6.Controls.MVM.Wizards.TableSelector;

namespace CyriRen.Atlas6.Controls.MVM.Wizards
{
    public class QueryPaneWizard : Wizard
    {

    }

    public class QueryWizardItem : WizardItem
    {
        public QueryWizardItem(Wizard wizard) : base(wizard)
        {
        }
        protected override void OnContentChanged()
        {
            base.OnContentChanged();
            RaisePropertyChanged(() => Help);
        }

        /// <summary>
        /// Content that is not an IHelpSource, or that returns null help, yields
        /// HelpViewModel.Empty, so bindings never get null.
        /// </summary>
        public HelpViewModel Help => (Content as IHelpSource)?.Help ?? HelpViewModel.Empty;
    }

    public class FieldWizardItem : QueryWizardItem
    {
        public FieldWizardItem(Wizard wizard) : base(wizard)
        {
        }

        public FieldSelectorViewModel FieldSelector => Content as FieldSelectorViewModel;
    }

    public class TableWizardItem : QueryWizardItem
    {
        public TableWizardItem(Wizard wizard) : base(wizard)
        {
        }

        public DataSourceBuilderViewModel TableSelector => Content as DataSourceBuilderViewModel;
    }
}
