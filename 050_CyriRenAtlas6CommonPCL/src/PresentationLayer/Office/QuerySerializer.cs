/*
 * Wraps queries, upload queries, projects and batch tasks in entry objects and writes them with
 * DataContractSerializer into XML strings. The save methods build the entry first and then call a
 * serialize method, and each of these rejects null.
 */
using System;
using System.Text;
using System.Xml;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Office
{
	public class QuerySerializer
	{
		public static string SaveQuery(string id, ClientQuery query)
		{
			// The entry pairs the query with QueryDetails built from the same id.
			var entry = CreateQueryEntry(id, query);
			return SerializeQueryEntry(entry);
		}

		public static string SerializeQueryEntry(AtlasQueryEntry entry)
		{
			if (entry == null)
			{
				throw new NullReferenceException("Cannot serialize null AtlasQueryEntry");
			}

			return Serialize(entry);
		}

		public static AtlasQueryEntry CreateQueryEntry(string id, ClientQuery query)
		{
			return new AtlasQueryEntry { QueryDetails = QueryDetails.Create(id, query), Query = query };
		}

		public static string SaveUploadQuery(string id, UploadQuery query)
		{
			var entry = new AtlasUploadQueryEntry { QueryDetails = QueryDetails.Create(id, query), UploadQuery = query };
			return SerializeUploadQueryEntry(entry);
		}

		private static string SerializeUploadQueryEntry(AtlasUploadQueryEntry entry)
		{
			if (entry == null)
			{
				throw new NullReferenceException("Cannot serialize null AtlasQueryEntry");
			}

			var settings = new XmlWriterSettings();

			var sb = new StringBuilder();
			// Disposing the writer at the end of the using block flushes it, so the builder holds
			// the complete XML before it is read.
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				var serializer = new DataContractSerializer(typeof(AtlasUploadQueryEntry));
				serializer.WriteObject(writer, entry);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Every wrapper but the upload one routes here: serializes any class type through its data
		/// contract, with the type named in the null error.
		/// </summary>
		public static string Serialize<T>(T entry)
			where T : class
		{
			if (entry == null)
			{
				throw new NullReferenceException(
					string.Format("Cannot serialize null object ({0})", typeof(T)));
			}

			var settings = new XmlWriterSettings();

			var sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
			{
				var serializer = new DataContractSerializer(typeof(T));
				serializer.WriteObject(writer, entry);
			}
			return sb.ToString();
		}

		public static string SaveProject(string id, Project project, bool isFormulaDrillDown)
		{ 
			// The project's id and drill-down flag travel in ProjectDetails beside the project
			// itself.
			var entry = new AtlasProjectEntry{ Details = new ProjectDetails(){ Id = id, IsFormulaDrillDown = isFormulaDrillDown }, Project = project };
			return SerializeProject(entry);
		}

		private static string SerializeProject(AtlasProjectEntry entry)
		{
			return Serialize(entry);
		}

		public static string SaveBatchTask(BatchTask task)
		{
			// The task's title is used as the entry's Id.
			var entry = new AtlasBatchQueryEntry { Id = task.Title, BatchTask = task };
			return Serialize(entry);
		}
	}
}
