///////////////////////////////////////////////////////////////
// This is generated code. 
//////////////////////////////////////////////////////////////
// Code is generated on: Tuesday, March 5, 2013 4:44:11 PM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design. 
//////////////////////////////////////////////////////////////
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Singleton implementation of the IFieldInfoProvider. This class is the singleton wrapper for a pool instance in the low-level code. It wraps the instance provided with 
	/// the FieldInfoProviderFactory class. 
	/// </summary>
	internal static class FieldInfoProviderSingleton
	{
		/// <summary>
		/// Being readonly, the provider is assigned only once, in the static constructor, so all
		/// callers share the same field metadata for the whole application domain.
		/// </summary>
		private static readonly IFieldInfoProvider _providerInstance;
		
		/// <summary>Static CTor for setting up all singleton instances.</summary>
		static FieldInfoProviderSingleton()
		{
			// The runtime runs the static constructor once and before the first member access,
			// even when several threads arrive together, so no lock is needed. If construction
			// throws, the type stays unusable for the rest of the domain.
			_providerInstance = new FieldInfoProviderCore();
		}
		
		/// <summary>Gets the singleton instance of the IFieldInfoProvider</summary>
		/// <returns>Instance of the IFieldInfoProvider.</returns>
		public static IFieldInfoProvider GetInstance()
		{
			// This always returns the same instance and never returns null once the type has
			// initialized.
			return _providerInstance;
		}
	}
}
