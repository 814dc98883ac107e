// Written by hand for this build (not generated): the non-generic EntityCollection that 074's
// upload names, which the first commit lacks.
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>EntityCollection non-generic implementation, which holds entities of any type of this project.</summary>
	[Serializable]
	public class EntityCollection : EntityCollection<EntityBase2>
	{
		/// <summary>CTor</summary>
		public EntityCollection() : base()
		{
		}

		/// <summary>CTor</summary>
		/// <param name="entityFactoryToUse">The entity factory to use when creating entity objects during a GetMulti() call.</param>
		public EntityCollection(IEntityFactory2 entityFactoryToUse) : base(entityFactoryToUse)
		{
		}
	}
}
