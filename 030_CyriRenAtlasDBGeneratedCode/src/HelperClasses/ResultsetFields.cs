///////////////////////////////////////////////////////////////
// This is generated code.
//////////////////////////////////////////////////////////////
// Code is generated using LLBLGen Pro version: 4.0
// Code is generated on: 12/20/2019 9:02:38 AM
// Code is generated using templates: SD.TemplateBindings.SharedTemplates
// Templates vendor: Solutions Design.
//////////////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;
using SD.LLBLGen.Pro.ORMSupportClasses;

using CyriRen.Atlas.DBGeneratedCode;
using CyriRen.Atlas.DBGeneratedCode.HelperClasses;

namespace CyriRen.Atlas.DBGeneratedCode.HelperClasses
{
	/// <summary>Implementation of the Resultset Fields class.</summary>
	[Serializable]
	public class ResultsetFields : EntityFields2, ISerializable
	{
		/// <summary>CTor</summary>
		public ResultsetFields(int amountFields) : base(amountFields, InheritanceInfoProviderSingleton.GetInstance(), null)
		{
		}
		
		/// <summary>CTor. Initializes object with field information from the info parameter objects.</summary>
		/// <param name="info">SerializationInfo object</param>
		/// <param name="context">StreamingContext object</param>
		protected ResultsetFields(SerializationInfo info, StreamingContext context) 
			: base(info.GetInt32("_amountFields"), InheritanceInfoProviderSingleton.GetInstance(), null)
		{
			// The field list is read back under the same key that GetObjectData writes, so the two
			// keys must stay in step.
			List<IEntityField2> fields = (List<IEntityField2>)info.GetValue("_fields", typeof(List<IEntityField2>));
			// The base constructor has already sized the set from "_amountFields", so each index
			// written here is within range as long as the list holds no more entries than that
			// count.
			for(int i=0;i<fields.Count;i++)
			{
				this[i] = fields[i];
			}
		}
		
		/// <summary>Implements the ISerializable.GetObjectData() to make it possible to serialize this object.</summary>
		/// <param name="info">SerializationInfo object</param>
		/// <param name="context">StreamingContext object</param>
		virtual public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The count is stored apart from the list because the deserializing constructor needs
			// it before the list is read.
			info.AddValue("_amountFields", this.Count);
			List<IEntityField2> fields = new List<IEntityField2>(this.Count);
			for(int i = 0; i < this.Count; i++)
			{
				fields.Add(this[i]);
			}

			info.AddValue("_fields", fields, typeof(List<IEntityField2>));
		}
	}
}
