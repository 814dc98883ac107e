/*
 * Holds one cached field: its name, the output field it came from, its DbType, a column name made
 * from the name, and a schema flag.
 */
using System.Data;
using CyriRen.Atlas40.AtlasCommon.Type;

namespace CyriRen.Atlas40.AtlasClientServiceLibrary.CacheManager
{
    public class FieldDescription
    {
        private string _name;
        private string _dbName;
        private FieldOutputField _field;
        private DbType _dbType;
        public string OriginalName
        {
            // OriginalName, OriginalFieldKey and Type all read through Field, so they throw while
            // Field is null.
            get { return Field.Name; }
        }

        public string OriginalFieldKey
        {
            get { return Field.Key; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DbName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }

        public FieldOutputField Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public DbType DbType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }

        public string Type
        {
            get
            {
                return Field.Type;
            }
        }

        public string GenerateFieldKey(DataSource ds)
        {
            // Joins the data source key and Name with a dot: key "ds1" and name "Amount" give
            // "ds1.Amount".
            return ds.Key + "." + Name;
        }

        public FieldDescription(string name,FieldOutputField field, DbType type)
        {
            Name = name;
            Field = field;
            DbType = type;
            // DbName is worked out only here; setting Name later leaves DbName as it was.
            DbName = DBHelper.GetValidFieldName(name);
        }
        private bool _isSchemaField;

        public bool IsSchemaField
        {
            get { return _isSchemaField; }
            set { _isSchemaField = value; }
        }
    }
}
