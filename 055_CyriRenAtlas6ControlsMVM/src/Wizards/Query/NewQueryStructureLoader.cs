/*
 * Overrides three factory hooks of NewQueryLoaderBase to turn model objects into wizard objects: a
 * FieldString becomes a NewFilter and a FieldOutputField becomes a NewField, both bound to the
 * given NewDataSource, and a connection name becomes a NewDataConnection.
 */
using System.Security.Principal;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public class NewQueryStructureLoader : NewQueryLoaderBase
    {
        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds)
        {
            // Name and the pass-through flag are copied straight across, while the label comes
            // from GetLabel() on the model.
            return new NewFilter(ds)
            {
                Name = filterModel.Name,
                IsPassThrough = filterModel.IsPassThroughFilter,
                Label = filterModel.GetLabel()
            };
        }

        protected override NewField CreateOutputField(NewDataSource ds, FieldOutputField outputModel)
        {
            return new NewField(ds)
            {
                Name = outputModel.Name,
                CustomDisplayLabel = outputModel.Label,
                Type = outputModel.Type
            };
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(connectionName);
        }
    }
}
