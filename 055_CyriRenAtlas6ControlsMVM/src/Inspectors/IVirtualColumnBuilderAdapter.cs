/*
 * Opens virtual column dialogs for a client query. New and edit calls hand back a calculated field
 * through okCallback, while formula editing hands back the formula text and a list of output
 * fields.
 */
using System;

using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Inspectors
{
    public interface IVirtualColumnBuilderAdapter
    {
        void NewVirtualColumn(NewClientQuery query, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback);

        void EditVirtualColumn(NewClientQuery query, CalculatedField field, ShowDialogParameter showDialogParameter, Action<CalculatedField> okCallback);

        void EditFormula(NewClientQuery query, ShowDialogParameter showDialogParameter, Action<string, System.Collections.Generic.List<IOutputField>> okCallback);
    }
}
