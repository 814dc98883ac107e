///////////////////////////////////////////////////////////////
// This is generated code. 
//////////////////////////////////////////////////////////////
// Code is generated on: Tuesday, March 5, 2013 4:44:11 PM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design. 
//////////////////////////////////////////////////////////////
using CyriRen.Atlas.DBGeneratedCode.FactoryClasses;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Field Creation Class for entity DimensionsEntity</summary>
	public class DimensionsFields
	{
		/// <summary>Creates a new DimensionsEntity.Boldtypeface field instance</summary>
		public static EntityField2 Boldtypeface
		{
			// Each property call builds a fresh field object through the factory rather than
			// returning a shared one, so a caller can set an alias, aggregate or expression on it
			// without changing the field other queries get. The cast is needed because the factory
			// returns the field through a more general type.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Boldtypeface);}
		}
		/// <summary>Creates a new DimensionsEntity.Closed field instance</summary>
		public static EntityField2 Closed
		{
			// Reading the property twice gives two separate field instances, so code that compares
			// fields or keeps one for later must keep its own reference instead of reading the
			// property again.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Closed);}
		}
		/// <summary>Creates a new DimensionsEntity.Column_ field instance</summary>
		public static EntityField2 Column_
		{
			// The trailing underscore is part of the generated member name and must match the
			// DimensionsFieldIndex entry of the same name; renaming either one alone breaks the
			// lookup or the build.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Column_);}
		}
		/// <summary>Creates a new DimensionsEntity.Companygroup field instance</summary>
		public static EntityField2 Companygroup
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Companygroup);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosblockallocation field instance</summary>
		public static EntityField2 Cosblockallocation
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosblockallocation);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosblockdistribution field instance</summary>
		public static EntityField2 Cosblockdistribution
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosblockdistribution);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosblockpostcost field instance</summary>
		public static EntityField2 Cosblockpostcost
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosblockpostcost);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosblockpostwork field instance</summary>
		public static EntityField2 Cosblockpostwork
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosblockpostwork);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosvalidfrom field instance</summary>
		public static EntityField2 Cosvalidfrom
		{
			// Validity start and end dates are separate fields; a range filter needs both
			// properties, each read once and combined into one predicate.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosvalidfrom);}
		}
		/// <summary>Creates a new DimensionsEntity.Cosvaliduntil field instance</summary>
		public static EntityField2 Cosvaliduntil
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Cosvaliduntil);}
		}
		/// <summary>Creates a new DimensionsEntity.Dataareaid field instance</summary>
		public static EntityField2 Dataareaid
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Dataareaid);}
		}
		/// <summary>Creates a new DimensionsEntity.Description field instance</summary>
		public static EntityField2 Description
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Description);}
		}
		/// <summary>Creates a new DimensionsEntity.Dimensioncode field instance</summary>
		public static EntityField2 Dimensioncode
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Dimensioncode);}
		}
		/// <summary>Creates a new DimensionsEntity.Incharge field instance</summary>
		public static EntityField2 Incharge
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Incharge);}
		}
		/// <summary>Creates a new DimensionsEntity.Italic field instance</summary>
		public static EntityField2 Italic
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Italic);}
		}
		/// <summary>Creates a new DimensionsEntity.Lineexceed field instance</summary>
		public static EntityField2 Lineexceed
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Lineexceed);}
		}
		/// <summary>Creates a new DimensionsEntity.Linesub field instance</summary>
		public static EntityField2 Linesub
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Linesub);}
		}
		/// <summary>Creates a new DimensionsEntity.Num field instance</summary>
		public static EntityField2 Num
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Num);}
		}
		/// <summary>Creates a new DimensionsEntity.Recid field instance</summary>
		public static EntityField2 Recid
		{
			// Every property maps one DimensionsFieldIndex value to its field, so adding or
			// removing a column means changing the index enum and this class together.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Recid);}
		}
		/// <summary>Creates a new DimensionsEntity.Recversion field instance</summary>
		public static EntityField2 Recversion
		{
			// This is an ordinary field object like the others; it can be used in filters and sort
			// clauses just as any other field.
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Recversion);}
		}
		/// <summary>Creates a new DimensionsEntity.Reversesign field instance</summary>
		public static EntityField2 Reversesign
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Reversesign);}
		}
		/// <summary>Creates a new DimensionsEntity.Underlinenumerals field instance</summary>
		public static EntityField2 Underlinenumerals
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Underlinenumerals);}
		}
		/// <summary>Creates a new DimensionsEntity.Underlinetxt field instance</summary>
		public static EntityField2 Underlinetxt
		{
			get { return (EntityField2)EntityFieldFactory.Create(DimensionsFieldIndex.Underlinetxt);}
		}		
	}
}
