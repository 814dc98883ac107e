using System;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.EntityClasses
{
	/// <summary>Base class for all entity classes.<br/><br/></summary>
	[Serializable]
	public abstract class CommonEntityBase : SD.LLBLGen.Pro.ORMSupportClasses.EntityBase2
	{
		#region Class Constructors
		/// <summary> CTor</summary>
		protected CommonEntityBase() : base() { }

		/// <summary> CTor</summary>
		/// <param name="name">Explicit name of the type to use.</param>
		protected CommonEntityBase(string name) : base(name) { }
		#endregion
		
		#region Class Constructors - serialization
		/// <summary> CTor for deserialization</summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected CommonEntityBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion

		/// <summary>Gets the inheritance info provider instance of the project this entity instance is located in.</summary>
		/// <returns>InheritanceInfoProvider instance</returns>
		protected override SD.LLBLGen.Pro.ORMSupportClasses.IInheritanceInfoProvider GetInheritanceInfoProvider()
		{
			return CyriRen.Atlas.DBGeneratedCode.HelperClasses.InheritanceInfoProviderSingleton.GetInstance();
		}

		/// <summary>Creates a new TypeDefaultValue instance</summary>
		/// <returns>Requested instance</returns>
		protected override SD.LLBLGen.Pro.ORMSupportClasses.ITypeDefaultValue CreateTypeDefaultValueProvider()
		{
			return new CyriRen.Atlas.DBGeneratedCode.HelperClasses.TypeDefaultValue();
		}

		#region Custom entity code
		/// <summary>
		/// Creates the collection only when the ref field is still null. An existing collection is
		/// returned unchanged, so the flags and the context apply only on the first call for a
		/// given field.
		/// </summary>
		protected EntityCollection<T> GetOrCreateEntityCollection<T, TFactory>(string navigatorName, bool setContainingEntityInfo, bool forMN, ref EntityCollection<T> destination)
					 where T : SD.LLBLGen.Pro.ORMSupportClasses.EntityBase2, SD.LLBLGen.Pro.ORMSupportClasses.IEntity2 {
			if(destination == null) {				
				destination = new EntityCollection<T>(SD.LLBLGen.Pro.ORMSupportClasses.EntityFactoryCache2.GetEntityFactory(typeof(TFactory)));
				// A many-to-many collection is made read-only and never gets containing-entity
				// info, even when setContainingEntityInfo is true.
				if(forMN) {
					destination.IsReadOnly=true;
				}
				else if(setContainingEntityInfo) {
					destination.SetContainingEntityInfo(this, navigatorName);
				}
				// The context is copied once, at creation. If the entity's ActiveContext changes
				// later, a collection created earlier keeps the old one.
				destination.ActiveContext = this.ActiveContext;			
			}

			return destination;
		}
		#endregion
	}
}
