///////////////////////////////////////////////////////////////
// This is generated code. 
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////
using System.Linq.Expressions;
using SD.LLBLGen.Pro.ORMSupportClasses;
using SD.LLBLGen.Pro.LinqSupportClasses;
using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;

namespace CyriRen.Atlas.DBGeneratedCode.Linq
{
	/// <summary>Meta-data class for the construction of Linq queries which are executed using llblgen pro code.</summary>
	public class LinqMetaData : ILinqMetaData
	{
		#region Class Member Declarations
		/// <summary>
		/// A null adapter is allowed here; it is passed on unchanged to each data source.
		/// </summary>
		private IDataAccessAdapter _adapterToUse;
		private FunctionMappingStore _customFunctionMappings;
		/// <summary>
		/// No constructor sets the context, so it stays null until ContextToUse is assigned.
		/// </summary>
		private Context _contextToUse;
		#endregion

		/// <summary>CTor</summary>
		public LinqMetaData() : this(null, null)
		{
		}

		/// <summary>CTor</summary>
		public LinqMetaData(IDataAccessAdapter adapterToUse) : this(adapterToUse, null)
		{
		}

		/// <summary>CTor</summary>
		public LinqMetaData(IDataAccessAdapter adapterToUse, FunctionMappingStore customFunctionMappings)
		{
			_adapterToUse = adapterToUse;
			_customFunctionMappings = customFunctionMappings;
		}

		/// <summary>Returns a IDataSource instance which will enumerate all instances of the entity type specified when Execute() is called</summary>
		/// <param name="typeOfEntity">The entity type. Use to point out single entities in a type hierarchy as well (e.g. for Execute&lt;EmployeeEntity&gt;())</param>
		public IDataSource GetQueryableForEntity(int typeOfEntity)
		{
			// The int is cast straight to EntityType, so the numbers follow the enum order: 0 is
			// Custgroup through 3 is Dimensions.
			switch((EntityType)typeOfEntity)
			{
				case EntityType.CustgroupEntity:
					return this.Custgroup;
				case EntityType.CusttableEntity:
					return this.Custtable;
				case EntityType.CusttransEntity:
					return this.Custtrans;
				case EntityType.DimensionsEntity:
					return this.Dimensions;
				default:
					// Any number outside the enum gives null instead of throwing, so callers must
					// check the result.
					return null;
			}
		}
		/// <summary>Will perform the fetch of all entities of type 'CustgroupEntity' using the LLBLGen Pro runtime. This means all entities of the queried type which are stored
		/// in the database are fetched and will be available for enumeration.</summary>
		public DataSource2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CustgroupEntity> Custgroup
		{
			// Each read of the property builds a new data source from the current field values, so
			// changes to the adapter, mappings or context affect only queries created afterwards.
			get { return new DataSource2<CustgroupEntity>(_adapterToUse, new ElementCreator(), _customFunctionMappings, _contextToUse); }
		}
		/// <summary>Will perform the fetch of all entities of type 'CusttableEntity' using the LLBLGen Pro runtime. This means all entities of the queried type which are stored
		/// in the database are fetched and will be available for enumeration.</summary>
		public DataSource2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttableEntity> Custtable
		{
			get { return new DataSource2<CusttableEntity>(_adapterToUse, new ElementCreator(), _customFunctionMappings, _contextToUse); }
		}
		/// <summary>Will perform the fetch of all entities of type 'CusttransEntity' using the LLBLGen Pro runtime. This means all entities of the queried type which are stored
		/// in the database are fetched and will be available for enumeration.</summary>
		public DataSource2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.CusttransEntity> Custtrans
		{
			get { return new DataSource2<CusttransEntity>(_adapterToUse, new ElementCreator(), _customFunctionMappings, _contextToUse); }
		}
		/// <summary>Will perform the fetch of all entities of type 'DimensionsEntity' using the LLBLGen Pro runtime. This means all entities of the queried type which are stored
		/// in the database are fetched and will be available for enumeration.</summary>
		public DataSource2<CyriRen.Atlas.DBGeneratedCode.EntityClasses.DimensionsEntity> Dimensions
		{
			get { return new DataSource2<DimensionsEntity>(_adapterToUse, new ElementCreator(), _customFunctionMappings, _contextToUse); }
		}
		/// <summary>Gets or sets the adapter to use in queries. When not set, manually created adapter instances are used.</summary>
		public IDataAccessAdapter AdapterToUse
		{
			get { return _adapterToUse;}
			// Setting this affects only data sources obtained after the change; ones already
			// created keep the adapter they were built with.
			set { _adapterToUse = value;}
		}
		/// <summary>Gets or sets the custom function mappings to use. When not set, a new, empty instance is used per query execution</summary>
		public FunctionMappingStore CustomFunctionMappings
		{
			get { return _customFunctionMappings;}
			set { _customFunctionMappings = value; }
		}
		/// <summary>Gets or sets the Context instance to use for entity fetches.</summary>
		public Context ContextToUse
		{
			get { return _contextToUse;}
			set { _contextToUse = value; }
		}
	}
}
