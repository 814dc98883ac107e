/*
 * Base for inspector view models that edit a set of fields. It builds an
 * InspectorEditFieldsNavigation and hands it the derived class's GetEditFields as a delegate.
 * Derived classes start editing a field through EditField, which forwards to that navigation.
 */
using GalaSoft.MvvmLight;
using CyriRen.Atlas6.Controls.MVM.Wizards.Common;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public abstract class InspectorEditFieldsViewModelBase : ViewModelBase
    {
        protected abstract List<IEditField> GetEditFields();

        protected InspectorEditFieldsViewModelBase(IAtlasController atlas, IInspectorEditField editField, InspectorTab tab)
        {
            
            Atlas = atlas;
            // GetEditFields is passed as a method, not called here, so the navigation asks the
            // derived class for its fields through the delegate.
            FieldsNavigation = new InspectorEditFieldsNavigation(editField, GetEditFields, tab) ;
           
        }

        public IAtlasController Atlas { get; }

        protected void EditField(IEditField field) { FieldsNavigation.EditField(field); }

        private InspectorEditFieldsNavigation FieldsNavigation { get; }
        
    }
}
