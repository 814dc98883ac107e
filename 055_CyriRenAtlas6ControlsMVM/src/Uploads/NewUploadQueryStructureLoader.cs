using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM.Wizards.Query;

namespace CyriRen.Atlas6.Controls.MVM.Uploads
{
    public class NewUploadQueryStructureLoader : NewUploadQueryLoaderBase
    {
        protected override void OnBuildingTemplate()
        {
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(connectionName);

        }

        protected override NewField CreateField(NewDataSource ds, FieldOutputField field)
        {
            // The system label falls back to the stored name when GetLabel returns null, while
            // CustomDisplayLabel keeps the raw Label.
            return new NewField(ds)
            {
                Name = field.Name,
                SystemLabel = field.GetLabel() ?? field.Name,
                CustomDisplayLabel = field.Label
            };
        }

        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds)
        {
            string name = filterModel.Name;

            NewFilter newFilter = new NewFilter(ds)
            {
                Name = name,
                Label = filterModel.GetLabel() ?? name,
                IsPassThrough = filterModel.IsPassThroughFilter
            };
            return newFilter;
        }

        protected override UploadFieldProperties CreateUploadFieldProperties(UploadQueryTemplate uploadTemplate, NewField uploadField)
        {
            return new UploadFieldProperties();
        }
        
        protected override List<NewField> CreateParentFieldsCallback(NewDataSource dataSource)
        {
            return new List<NewField>();
        }
    }
}
