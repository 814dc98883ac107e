///////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////

using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Singleton implementation of the InheritanceInfoProvider.</summary>
	public static class InheritanceInfoProviderSingleton
	{
		// no locking required as the _providerInstance is initialized at construction
		private static readonly SD.LLBLGen.Pro.ORMSupportClasses.IInheritanceInfoProvider _providerInstance = new InheritanceInfoProviderCore();

		/// <summary>Gets the singleton instance of the InheritanceInfoProviderCore</summary>
		/// <returns>Instance of the InheritanceInfoProvider.</returns>
		public static SD.LLBLGen.Pro.ORMSupportClasses.IInheritanceInfoProvider GetInstance()
		{
			// The instance is created once by the static field initializer, so every caller shares
			// the same provider and no lock is needed to hand it out.
			return InheritanceInfoProviderSingleton._providerInstance;
		}
	}
	
	/// <summary>ProviderImplementation of the InheritanceInfoProvider.</summary>
	internal class InheritanceInfoProviderCore : SD.LLBLGen.Pro.ORMSupportClasses.InheritanceInfoProviderBase
	{
		#region Class Constructor
		/// <summary>CTor</summary>
		internal InheritanceInfoProviderCore() : base()
		{
			// The hierarchy store is built inside the constructor, so the provider is complete
			// before the singleton field is assigned.
			this.Init();
		}

		/// <summary>Initializes this object.</summary>
		private void Init()
		{
			// None of the four entities in this project has a sub-type or super-type, so the store
			// built here holds no inheritance hierarchy.
			this.BuildHierarchyInfoStore();
		}
		#endregion

		#region Overridden Methods
		/// <summary>Gets the entity fields for the entity type specified, so a new EntityFields2 object can be constructed.</summary>
		/// <param name="entityName">Name of the entity.</param>
		/// <returns></returns>
		public override SD.LLBLGen.Pro.ORMSupportClasses.IEntityFieldCore[] GetEntityFields(string entityName)
		{
			// Field sets are created by entity name, so the name passed in must match one the
			// field factory knows.
			return EntityFieldsFactory.CreateFields(entityName);
		}
		#endregion
	}
}
