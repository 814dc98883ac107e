using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyriRen.Atlas6.Common.Metadata;

namespace CyriRen.Atlas6.Contracts.Contract
{
    /// <summary>
    /// Metadata lookups on the server. Every call is keyed by a session id from Logon rather than
    /// by a connection name.
    /// </summary>
    [ServiceContract]
    public interface IMetadata
    {
        /// <summary>
        /// Get a list of Tables in AX
        /// </summary>
        /// <returns>List of tables</returns>
        [OperationContract]
        List<Entity> EntityList(Guid sessionId, bool refresh);

        /// <summary>
        /// Get a list of Enums in AX
        /// </summary>
        /// <returns>List of enums</returns>
        [OperationContract]
        List<Entity> EnumList(Guid sessionId);

        /// <summary>
        /// Get a list of Extended Data Types in AX
        /// </summary>
        /// <returns>List of extended data types</returns>
        [OperationContract]
        List<Entity> ExtendedDataTypesList(Guid sessionId);

        /// <summary>
        /// Get a specified table with it's metadata
        /// </summary>
        /// <param name="tableName">Input table name</param>
        /// <returns>Table with properties</returns>
        [OperationContract]
        Entity Entity(Guid sessionId, string tableName, bool refresh);

        /// <summary>
        /// Get a specified enum
        /// </summary>
        /// <param name="enumId">Input enum Id</param>
        /// <returns>Enum</returns>
        [OperationContract]
        Entity Enum(Guid sessionId, int enumId);

        /// <summary>
        /// Get a specified extended data type(Edt) with its metadata
        /// </summary>
        /// <param name="edtId">Input Edt name</param>
        /// <returns>Edt with properties</returns>
        [OperationContract]
        Entity ExtendedDataType(Guid sessionId, int edtId);

        /// <summary>
        /// Gets a specified view with its metadata
        /// </summary>
        /// <param name="viewName">Input View name</param>
        [OperationContract]
        Entity View(Guid sessionId, string viewName, bool refresh);

        /// <summary>
        /// Gets a specific field's data sources
        /// </summary>
        /// <param name="sessionId">Current sessionId</param>
        /// <param name="tableName">the name of the table containing the field</param>
        /// <param name="fieldName">the name of the field </param>
        [OperationContract]
        Entity MainTable(Guid sessionId, string tableName, string fieldName);

        /// <summary>
        /// Returns the enum ID value for a given enum by looking up it's enum name
        /// </summary>
        /// <param name="enumName">Name of the enum </param>
        [OperationContract]
        int EnumNameToId(Guid sessionId, string enumName);

        /// <summary>
        /// Returns Enum ID value by looking up enum value name and enum name
        /// </summary>
        [OperationContract]
        int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName);

        /// <summary>
        /// Returns the extended data type ID value for a given enum by looking up it's extended data type name
        /// </summary>
        /// <param name="typeName">Name of the extended data type</param>
        [OperationContract]
        int TypeNameToId(Guid sessionId, string typeName);

        /// <summary>
        /// Searches label
        /// </summary>
        /// <param name="sessionId">current session</param>
        /// <param name="language">language</param>
        /// <param name="searchCriteria">label search criteria</param>
        /// <returns>list of label found</returns>
        [OperationContract]
        Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria);
    }
}
