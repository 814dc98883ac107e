/*
 * Models help content serialized with DataContractSerializer under an empty XML namespace. A
 * Documentation root holds per-platform ServiceHelp entries, each with EntityHelp items, plus
 * FeatureHelp items looked up by code. Lookups ignore case and return the first match or null.
 * HelpBase.IsEmpty defines what counts as empty content, ServiceHelp extends that test to its
 * entities, and PruneEmpty uses both tests to drop empty entities and services.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace CyriRen.Atlas6.CommonClient
{
	[DataContract(Namespace = "")]
	public class Documentation
	{
		[DataMember]
		public List<ServiceHelp> Services { get; set; } = new List<ServiceHelp>();

		[DataMember]
		public List<FeatureHelp> Features { get; set; } = new List<FeatureHelp>();

		public void PruneEmpty()
		{
			// Looping over a ToList copy lets services be removed from Services without
			// invalidating the enumeration.
			foreach (var service in Services.ToList())
			{
				service.PruneEmpty();

				if (service.IsEmpty())
				{
					Services.Remove(service);
				}
			}
		}

		public EntityHelp GetEntity(string platform, string entityName)
		{
			var service = GetService(platform);

			if (service != null)
			{
				return service.Entities.FirstOrDefault(e => e.Name.Equals(entityName, System.StringComparison.InvariantCultureIgnoreCase));
			}

			return null;
		}

		public ServiceHelp GetService(string platform)
		{
			return Services.FirstOrDefault(s => s.DataPlatform.Equals(platform, System.StringComparison.InvariantCultureIgnoreCase));
		}

		public FeatureHelp GetFeature(string code)
		{
			return Features.FirstOrDefault(f => f.Code.Equals(code, System.StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The whole object is read from the stream, and its two lists replace the current ones.
		/// </summary>
		public void Load(Stream stream)
		{
			var serializer = new DataContractSerializer(this.GetType());
			var readObject = serializer.ReadObject(stream);
			var documentation = readObject as Documentation;
			if (documentation != null)
			{
				Services = documentation.Services;
				Features = documentation.Features;
			}
		}

		public void Save(Stream stream)
		{
			var serializer = new DataContractSerializer(this.GetType());
			// Disposing the writer flushes the XML into the stream; XmlWriterSettings leaves
			// CloseOutput false, so the caller's stream stays open.
			using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
			{
				serializer.WriteObject(writer, this);
			}
		}
	}

	[DataContract(Namespace = "")]
	public abstract class HelpBase
	{
		/// <summary>
		/// Null values are left out of the XML, but an empty string is not the default for string
		/// and is still written.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string Title { get; set; } = string.Empty;

		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; } = string.Empty;

		[DataMember(EmitDefaultValue = false)]
		public List<HelpSource> Sources { get; set; } = new List<HelpSource>();

		/// <summary>
		/// Title is ignored. Example: Description "" with one source whose Title, Icon and Url are
		/// all empty counts as empty, while any description text makes the item non-empty.
		/// </summary>
		public virtual bool IsEmpty()
		{
			if (string.IsNullOrEmpty(Description))
			{
				if (Sources.Count == 0)
				{
					return true;
				}

				return Sources.All(source => source.IsEmpty());
			}

			return false;
		}
	}

	[DataContract(Namespace = "")]
	public class HelpSource
	{
		[DataMember(EmitDefaultValue = false)]
		public string Title { get; set; } = string.Empty;

		[DataMember(EmitDefaultValue = false)]
		public string Icon { get; set; } = string.Empty;

		[DataMember(EmitDefaultValue = false)]
		public string Url { get; set; } = string.Empty;

		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Icon) && string.IsNullOrEmpty(Url);
		}
	}

	[DataContract(Namespace = "", Name = "Feature")]
	public class FeatureHelp : HelpBase
	{
		[DataMember]
		public string Code { get; set; }
	}

	[DataContract(Namespace = "", Name = "Service")]
	public class ServiceHelp : HelpBase
	{
		[DataMember]
		public List<EntityHelp> Entities { get; set; } = new List<EntityHelp>();

		/// <summary>
		/// DataContractSerializer skips constructors and initializers, so a deserialized
		/// ServiceHelp has null lists when they are absent from the XML.
		/// </summary>
		public ServiceHelp(string dataPlatform)
		{
			DataPlatform = dataPlatform;
		}

		[DataMember]
		public string DataPlatform { get; set; }

		public void PruneEmpty()
		{
			foreach (var entity in Entities.ToList())
			{
				if (entity.IsEmpty())
				{
					Entities.Remove(entity);
				}
			}
		}

		/// <summary>
		/// A service is empty only when its own content is empty and it has no entity that carries
		/// content.
		/// </summary>
		public override bool IsEmpty()
		{
			if (base.IsEmpty())
			{
				if (Entities.Count == 0)
				{
					return true;
				}

				return Entities.All(e => e.IsEmpty());
			}

			return false;
		}
	}

	[DataContract(Namespace = "", Name = "Entity")]
	public class EntityHelp : HelpBase
	{
		public EntityHelp(string name)
		{
			Name = name;
		}

		[DataMember]
		public string Name { get; set; }
	}
}
