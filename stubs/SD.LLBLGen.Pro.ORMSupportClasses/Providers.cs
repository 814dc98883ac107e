// Stand-in for LLBLGen Pro 4.0 ORMSupportClasses: the base classes of the generated field info,
// inheritance info and persistence info providers, which hold the meta data the generated code registers.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>Gives the field meta data of every entity.</summary>
    public interface IFieldInfoProvider
    {
        IFieldInfo GetFieldInfo(Enum fieldIndex);
        IFieldInfo GetFieldInfo(string elementName, string elementFieldName);
        IFieldInfo[] GetFieldInfos(string elementName);
        IEntityFields2 GetEntityFields(IInheritanceInfoProvider inheritanceInfoProvider, string elementName);
        IEntityFieldCore[] GetEntityFieldsArray(string elementName);
    }

    /// <summary>Holds the field meta data the generated FieldInfoProviderCore registers.</summary>
    public abstract class FieldInfoProviderBase : IFieldInfoProvider
    {
        private Dictionary<string, List<IFieldInfo>> _fieldInfosPerElement;
        private Dictionary<Type, string> _elementNamePerEnum;
        private Dictionary<string, IFieldInfo[]> _structures;

        protected FieldInfoProviderBase()
        {
            InitClass(0);
        }

        /// <summary>Prepares the stores for the number of elements given.</summary>
        protected void InitClass(int numberOfElements)
        {
            _fieldInfosPerElement = new Dictionary<string, List<IFieldInfo>>(numberOfElements);
            _elementNamePerEnum = new Dictionary<Type, string>(numberOfElements);
            _structures = null;
        }

        /// <summary>Binds a field index enum to the element whose fields it numbers.</summary>
        protected void AddFieldIndexEnumForElementName(Type fieldIndexEnumType, string elementName)
        {
            _elementNamePerEnum[fieldIndexEnumType] = elementName;
        }

        /// <summary>Registers one field of an element.</summary>
        protected void AddElementFieldInfo(string elementName, string elementFieldName, Type dataType, bool isPrimaryKey, bool isForeignKey,
                                           bool isReadOnly, bool isNullable, int fieldIndex, int maxLength, int scale, int precision)
        {
            List<IFieldInfo> infos;
            if (!_fieldInfosPerElement.TryGetValue(elementName, out infos))
            {
                infos = new List<IFieldInfo>();
                _fieldInfosPerElement.Add(elementName, infos);
            }
            infos.Add(new FieldInfo(elementFieldName, elementName, dataType, isPrimaryKey, isForeignKey, isReadOnly, isNullable,
                                    fieldIndex, maxLength, scale, precision));
        }

        /// <summary>Orders every element's fields by field index; call after all fields are registered.</summary>
        protected void ConstructElementFieldStructures(IInheritanceInfoProvider inheritanceInfoProvider)
        {
            var structures = new Dictionary<string, IFieldInfo[]>(_fieldInfosPerElement.Count);
            foreach (KeyValuePair<string, List<IFieldInfo>> pair in _fieldInfosPerElement)
            {
                var ordered = new IFieldInfo[pair.Value.Count];
                foreach (IFieldInfo info in pair.Value)
                {
                    if (info.FieldIndex < 0 || info.FieldIndex >= ordered.Length || ordered[info.FieldIndex] != null)
                    {
                        throw new InvalidOperationException(string.Format("Field index {0} of {1}.{2} is out of range or used twice.", info.FieldIndex, pair.Key, info.Name));
                    }
                    ordered[info.FieldIndex] = info;
                }
                structures.Add(pair.Key, ordered);
            }
            _structures = structures;
        }

        public IFieldInfo GetFieldInfo(Enum fieldIndex)
        {
            string elementName;
            if (fieldIndex == null || !_elementNamePerEnum.TryGetValue(fieldIndex.GetType(), out elementName))
            {
                throw new ArgumentException("Not a field index enum of this project.", "fieldIndex");
            }
            return GetFieldInfos(elementName)[Convert.ToInt32(fieldIndex)];
        }

        public IFieldInfo GetFieldInfo(string elementName, string elementFieldName)
        {
            foreach (IFieldInfo info in GetFieldInfos(elementName))
            {
                if (info.Name == elementFieldName)
                {
                    return info;
                }
            }
            throw new ArgumentException(string.Format("{0} has no field {1}.", elementName, elementFieldName), "elementFieldName");
        }

        public IFieldInfo[] GetFieldInfos(string elementName)
        {
            if (_structures == null)
            {
                throw new InvalidOperationException("ConstructElementFieldStructures has not been called.");
            }
            IFieldInfo[] infos;
            if (elementName == null || !_structures.TryGetValue(elementName, out infos))
            {
                throw new ArgumentException("Unknown element: " + elementName, "elementName");
            }
            return infos;
        }

        public IEntityFields2 GetEntityFields(IInheritanceInfoProvider inheritanceInfoProvider, string elementName)
        {
            return new EntityFields2(GetEntityFieldsArray(elementName), inheritanceInfoProvider, null);
        }

        public IEntityFieldCore[] GetEntityFieldsArray(string elementName)
        {
            IFieldInfo[] infos = GetFieldInfos(elementName);
            var fields = new IEntityFieldCore[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                fields[i] = new EntityField2(infos[i]);
            }
            return fields;
        }
    }

    /// <summary>Gives inheritance meta data; the entities of a project without hierarchies have none.</summary>
    public interface IInheritanceInfoProvider
    {
        IInheritanceInfo GetInheritanceInfo(string entityName, bool pkSide);
        IRelationCollection GetHierarchyRelations(string entityName, string objectAlias);
        IEntityFieldCore[] GetHierarchyFields(string entityName);
        IEntityFieldCore[] GetEntityFields(string entityName);
        IEntityFactoryCore GetEntityFactory(string entityName, object[] fieldValues, Dictionary<string, int> entityFieldStartIndexesPerEntity);
        IPredicateExpression GetEntityTypeFilter(string entityName, string objectAlias, bool negate);
    }

    /// <summary>Base of the generated InheritanceInfoProviderCore. No generated entity is in a hierarchy, so
    /// every entity gets no inheritance info, no hierarchy relations and no type filter.</summary>
    public abstract class InheritanceInfoProviderBase : IInheritanceInfoProvider
    {
        [Serializable]
        private class InheritanceInfo : IInheritanceInfo
        {
            public string EntityName { get; set; }
            public InheritanceHierarchyType HierarchyType { get; set; }
        }

        private readonly Dictionary<string, InheritanceHierarchyType> _hierarchyInfo = new Dictionary<string, InheritanceHierarchyType>();
        private Dictionary<string, IInheritanceInfo> _store = new Dictionary<string, IInheritanceInfo>();

        /// <summary>Builds the inheritance info of every registered entity.</summary>
        protected void BuildHierarchyInfoStore()
        {
            var store = new Dictionary<string, IInheritanceInfo>();
            foreach (KeyValuePair<string, InheritanceHierarchyType> pair in _hierarchyInfo)
            {
                store.Add(pair.Key, new InheritanceInfo { EntityName = pair.Key, HierarchyType = pair.Value });
            }
            _store = store;
        }

        public IInheritanceInfo GetInheritanceInfo(string entityName, bool pkSide)
        {
            IInheritanceInfo info;
            return entityName != null && _store.TryGetValue(entityName, out info) ? info : null;
        }

        public IRelationCollection GetHierarchyRelations(string entityName, string objectAlias)
        {
            // Where the entity has inheritance info, this stub throws NotSupportedException,
            // unlike LLBLGen Pro, which gives the relations that join an entity in a hierarchy to
            // its supertypes.
            if (GetInheritanceInfo(entityName, false) != null)
            {
                throw new NotSupportedException("Inheritance hierarchies are not supported by this runtime.");
            }
            return new RelationCollection();
        }

        public IEntityFieldCore[] GetHierarchyFields(string entityName)
        {
            return GetEntityFields(entityName);
        }

        public abstract IEntityFieldCore[] GetEntityFields(string entityName);

        /// <summary>
        /// This stub always returns null, whatever the entity and field values, while LLBLGen Pro
        /// uses the fetched values to pick the factory of the hierarchy subtype that a row belongs
        /// to.
        /// </summary>
        public IEntityFactoryCore GetEntityFactory(string entityName, object[] fieldValues, Dictionary<string, int> entityFieldStartIndexesPerEntity)
        {
            // outside a hierarchy the entity's own factory builds the entity
            return null;
        }

        public IPredicateExpression GetEntityTypeFilter(string entityName, string objectAlias, bool negate)
        {
            // Where the entity has inheritance info, this stub throws NotSupportedException,
            // unlike LLBLGen Pro, which gives a predicate that limits rows to the entity's type
            // within its hierarchy.
            if (GetInheritanceInfo(entityName, false) != null)
            {
                throw new NotSupportedException("Inheritance hierarchies are not supported by this runtime.");
            }
            return null;
        }
    }

    /// <summary>Gives the table and column of every entity field.</summary>
    public interface IPersistenceInfoProvider
    {
        IFieldPersistenceInfo GetFieldPersistenceInfo(string elementName, string fieldName);
        IFieldPersistenceInfo[] GetFieldPersistenceInfos(string elementName);
    }

    /// <summary>Holds the table/column mappings the generated PersistenceInfoProviderCore registers.</summary>
    public abstract class PersistenceInfoProviderBase : IPersistenceInfoProvider
    {
        private class ElementMapping
        {
            public string Catalog;
            public string Schema;
            public string Target;
            public IFieldPersistenceInfo[] Fields;
        }

        private Dictionary<string, ElementMapping> _mappings = new Dictionary<string, ElementMapping>();

        /// <summary>Prepares the store for the number of elements given.</summary>
        protected void InitClass(int numberOfElements)
        {
            _mappings = new Dictionary<string, ElementMapping>(numberOfElements);
        }

        /// <summary>Maps an element on its table (catalog and schema as given; an adapter may leave them out).</summary>
        protected void AddElementMapping(string elementName, string catalogName, string schemaName, string elementTargetName, int numberOfFields)
        {
            _mappings[elementName] = new ElementMapping
            {
                Catalog = catalogName,
                Schema = schemaName,
                Target = elementTargetName,
                Fields = new IFieldPersistenceInfo[numberOfFields]
            };
        }

        /// <summary>Maps one field of an element on its column.</summary>
        protected void AddElementFieldMapping(string elementName, string elementFieldName, string sourceColumnName, bool isSourceColumnNullable,
                                              string sourceColumnDbType, int sourceColumnMaxLength, int sourceColumnScale, int sourceColumnPrecision,
                                              bool isIdentity, string identityValueSequenceName, TypeConverter typeConverterToUse, Type actualDotNetType,
                                              int fieldIndex)
        {
            ElementMapping mapping = GetMapping(elementName);
            mapping.Fields[fieldIndex] = new FieldPersistenceInfo(mapping.Catalog, mapping.Schema, mapping.Target, sourceColumnName,
                                                                  isSourceColumnNullable, sourceColumnDbType, sourceColumnMaxLength,
                                                                  sourceColumnScale, sourceColumnPrecision, isIdentity,
                                                                  identityValueSequenceName, typeConverterToUse, actualDotNetType);
            _fieldNames[elementName + "." + elementFieldName] = fieldIndex;
        }

        private readonly Dictionary<string, int> _fieldNames = new Dictionary<string, int>();

        public IFieldPersistenceInfo GetFieldPersistenceInfo(string elementName, string fieldName)
        {
            int index;
            if (!_fieldNames.TryGetValue(elementName + "." + fieldName, out index))
            {
                throw new ArgumentException(string.Format("{0}.{1} is not mapped.", elementName, fieldName));
            }
            return GetMapping(elementName).Fields[index];
        }

        public IFieldPersistenceInfo[] GetFieldPersistenceInfos(string elementName)
        {
            return GetMapping(elementName).Fields;
        }

        private ElementMapping GetMapping(string elementName)
        {
            ElementMapping mapping;
            if (elementName == null || !_mappings.TryGetValue(elementName, out mapping))
            {
                throw new ArgumentException("Element is not mapped: " + elementName, "elementName");
            }
            return mapping;
        }
    }
}
