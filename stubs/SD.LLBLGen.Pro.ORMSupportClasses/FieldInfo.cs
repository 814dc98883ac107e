// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: field meta data (IFieldInfo) and field-to-column
// mapping (IFieldPersistenceInfo), as the generated info providers register them.
using System;
using System.ComponentModel;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Meta data of one entity field.</summary>
    public interface IFieldInfo
    {
        string Name { get; }
        string ContainingObjectName { get; }
        Type DataType { get; }
        bool IsPrimaryKey { get; }
        bool IsForeignKey { get; }
        bool IsReadOnly { get; }
        bool IsNullable { get; }
        int FieldIndex { get; }
        int MaxLength { get; }
        int Scale { get; }
        int Precision { get; }
    }

    /// <summary>Meta data of one entity field.</summary>
    [Serializable]
    public class FieldInfo : IFieldInfo
    {
        public FieldInfo(string name, string containingObjectName, Type dataType, bool isPrimaryKey, bool isForeignKey,
                         bool isReadOnly, bool isNullable, int fieldIndex, int maxLength, int scale, int precision)
        {
            Name = name;
            ContainingObjectName = containingObjectName;
            DataType = dataType;
            IsPrimaryKey = isPrimaryKey;
            IsForeignKey = isForeignKey;
            IsReadOnly = isReadOnly;
            IsNullable = isNullable;
            FieldIndex = fieldIndex;
            MaxLength = maxLength;
            Scale = scale;
            Precision = precision;
        }

        public string Name { get; private set; }
        public string ContainingObjectName { get; private set; }
        public Type DataType { get; private set; }
        public bool IsPrimaryKey { get; private set; }
        public bool IsForeignKey { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsNullable { get; private set; }
        public int FieldIndex { get; private set; }
        public int MaxLength { get; private set; }
        public int Scale { get; private set; }
        public int Precision { get; private set; }
    }

    /// <summary>Where a field lives in the database.</summary>
    public interface IFieldPersistenceInfo
    {
        string SourceCatalogName { get; }
        string SourceSchemaName { get; }
        string SourceObjectName { get; }
        string SourceColumnName { get; }
        bool SourceColumnIsNullable { get; }
        string SourceColumnDbType { get; }
        int SourceColumnMaxLength { get; }
        int SourceColumnScale { get; }
        int SourceColumnPrecision { get; }
        bool IsIdentity { get; }
        string IdentityValueSequenceName { get; }
        TypeConverter TypeConverterToUse { get; }
        Type ActualDotNetType { get; }
    }

    /// <summary>Where a field lives in the database.</summary>
    [Serializable]
    public class FieldPersistenceInfo : IFieldPersistenceInfo
    {
        public FieldPersistenceInfo(string catalog, string schema, string objectName, string columnName, bool isNullable,
                                    string dbType, int maxLength, int scale, int precision, bool isIdentity,
                                    string identityValueSequenceName, TypeConverter typeConverterToUse, Type actualDotNetType)
        {
            SourceCatalogName = catalog;
            SourceSchemaName = schema;
            SourceObjectName = objectName;
            SourceColumnName = columnName;
            SourceColumnIsNullable = isNullable;
            SourceColumnDbType = dbType;
            SourceColumnMaxLength = maxLength;
            SourceColumnScale = scale;
            SourceColumnPrecision = precision;
            IsIdentity = isIdentity;
            IdentityValueSequenceName = identityValueSequenceName;
            TypeConverterToUse = typeConverterToUse;
            ActualDotNetType = actualDotNetType;
        }

        public string SourceCatalogName { get; private set; }
        public string SourceSchemaName { get; private set; }
        public string SourceObjectName { get; private set; }
        public string SourceColumnName { get; private set; }
        public bool SourceColumnIsNullable { get; private set; }
        public string SourceColumnDbType { get; private set; }
        public int SourceColumnMaxLength { get; private set; }
        public int SourceColumnScale { get; private set; }
        public int SourceColumnPrecision { get; private set; }
        public bool IsIdentity { get; private set; }
        public string IdentityValueSequenceName { get; private set; }
        [NonSerialized]
        private TypeConverter _typeConverter;
        public TypeConverter TypeConverterToUse { get { return _typeConverter; } private set { _typeConverter = value; } }
        public Type ActualDotNetType { get; private set; }
    }
}
