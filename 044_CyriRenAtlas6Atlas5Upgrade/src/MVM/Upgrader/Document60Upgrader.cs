/*
 * Rewrites Atlas query definitions so that a data-area id kept as a DataAreaId or DataAreaId_Ref
 * attribute on a server query becomes a data-area filter field, and the attribute is removed.
 * Entries come from the custom XML parts of an open workbook, or from a snippet or presentation
 * file that is written out to a target path. Each entry is walked recursively: client queries
 * reach their server queries and the projects of their context queries, projects reach their
 * client, upload and batch queries, and batches reach the upload queries of their upload
 * statements. Each outcome goes to the shared UpgradedFileLog as an upgraded or ignored item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using DocumentFormat.OpenXml.Packaging;
using CyriRen.Atlas6.Atlas5Upgrade.MVM.Structures;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Office;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.CommonClient;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM.Upgrader
{
	public class Document60Upgrader
	{
		public Document60Upgrader(FileInfo sourceFile, UpgradedFileLog upgradedFileLog)
		{
			SourceFile = sourceFile;
			UpgradedFileLog = upgradedFileLog;
		}

		private FileInfo SourceFile { get; set; }

		private UpgradedFileLog UpgradedFileLog { get; set; }

		#region Core Upgrader

		/// <summary>
		/// Picks the handler from the entry's runtime type, trying query, upload, batch, then
		/// project, and stops at the first match. The log's name and type are filled only after the
		/// upgrade returns, so an entry whose upgrade throws reaches the ignored list without them;
		/// an entry of any other type is left unchanged with an empty log.
		/// </summary>
		private void UpgradeDocumentEntry(object entry, UpgradedQueryLog log)
		{
			AtlasQueryEntry queryEntry = entry as AtlasQueryEntry;
			AtlasUploadQueryEntry uploadQueryEntry = entry as AtlasUploadQueryEntry;
			AtlasBatchQueryEntry batchQueryEntry = entry as AtlasBatchQueryEntry;
			AtlasProjectEntry projectEntry = entry as AtlasProjectEntry;
			if (queryEntry != null)
			{
				UpgradeAtlasQueryEntry(queryEntry);
				log.Name = queryEntry.QueryDetails.Id;
				log.Type = queryEntry.Query.GetPresentationType().Name;
				return;
			}
			if (uploadQueryEntry != null)
			{
				UpgradeAtlasUploadQueryEntry(uploadQueryEntry);
				log.Name = uploadQueryEntry.UploadQuery.Title;
				log.Type = uploadQueryEntry.UploadQuery.QueryType.ToString();
				return;
			}
			if (batchQueryEntry != null)
			{
				UpgradeAtlasBatchQueryEntry(batchQueryEntry);
				log.Name = batchQueryEntry.Id;
				log.Type = "Batch";
				return;
			}
			if (projectEntry != null)
			{
				UpgradeAtlasProjectEntry(projectEntry);
				log.Name = projectEntry.Project.Name;
				log.Type = "Presentation";
			}
		}

		private void UpgradeAtlasQueryEntry(AtlasQueryEntry entry)
		{
			ClientQuery query = entry.Query;
			UpgradeClientQuery(query);
		}

		/// <summary>
		/// Recursion can go deep: a context query's project holds client queries, which come back
		/// here and have their own context queries upgraded in turn.
		/// </summary>
		private void UpgradeClientQuery(ClientQuery query)
		{
			foreach (IServerQuery serverQuery in query.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
			{
				UpgradeServerQuery(serverQuery);
			}

			// upgrade context queries
			foreach (Project subProject in GetContextQueries(query))
			{
				UpgradeProject(subProject);
			}
		}

		private void UpgradeProject(Project project)
		{
			foreach (ClientQuery query in project.ContentIdToPresentationQueryDict.Values)
			{
				UpgradeClientQuery(query);
			}

			foreach (var item in project.UploadQueries.Values)
			{
				UpgradeUpload(item);
			}

			foreach (var item in project.BatchTasks.Values)
			{
				UpgradeBatch(item);
			}
		}

		private void UpgradeBatch(BatchTask batch)
		{
			foreach (UploadStatement item in batch.GetAllStatements().OfType<UploadStatement>())
			{
				UpgradeUpload(item.UploadQuery);
			}
		}

		/// <summary>
		/// Only the first upload template is changed, so the query must have at least one. The
		/// filter field is fetched or created in every case, while the upload column is created
		/// only when a value exists, through the Lazy. When both attributes are present the
		/// reference is applied last, so the column's upload value ends as the reference while the
		/// filter keeps the plain value and also refers to the reference.
		/// </summary>
		private void UpgradeUpload(UploadQuery query)
		{
			UploadTemplate uploadTemplate = query.UploadTemplates[0];
			string dataArea = GetDataArea(uploadTemplate.Query);
			string dataAreaRef = GetDataAreaRef(uploadTemplate.Query);
			Lazy<UploadColumn> dataAreaUploadColumn = new Lazy<UploadColumn>(() => uploadTemplate.GetOrAddDataAreaUploadColumn());
			FieldString dataAreaIdField = uploadTemplate.Query.GetOrCreateDataAreaIdFilter();
			bool isIDUpload = query.QueryType == QueryType.BasicID || query.QueryType == QueryType.ComplexID;
			bool dataAreaFilterExist = false;

			if (!string.IsNullOrEmpty(dataArea))
			{
				dataAreaUploadColumn.Value.UploadValue = dataArea;
				dataAreaIdField.Value = dataArea;
				dataAreaFilterExist = true;
			}

			if (!string.IsNullOrEmpty(dataAreaRef))
			{
				dataAreaUploadColumn.Value.UploadValue = dataAreaRef;
				dataAreaIdField.SetRefersTo(dataAreaRef);
				dataAreaFilterExist = true;
			}

			// Only BasicID and ComplexID uploads also register the filter as a range field of the
			// primary data source, keyed by the field's key.
			if (isIDUpload && dataAreaFilterExist)
			{
				uploadTemplate.Query.PrimaryDataSource.RangeFields[dataAreaIdField.Key] = dataAreaIdField;
			}

			// The attributes are removed even when they were empty or absent, so a second pass
			// finds no value to convert.
			ClearDataAreaId(uploadTemplate.Query);
		}

		/// <summary>
		/// Gathers dataviews from the query itself plus those on report columns or chart series,
		/// skipping members whose list is null, then yields the project of each non-null dataview
		/// that has one. The result is a lazy sequence, read only when the caller iterates it.
		/// </summary>
		private IEnumerable<Project> GetContextQueries(ClientQuery query)
		{
			IEnumerable<Dataview> dataviews = query.ContextQueries;
			ReportPresentationBase report = query.Presentation as ReportPresentationBase;
			ChartPresentation chart = query.Presentation as ChartPresentation;

			if (report != null)
			{
				dataviews = dataviews.Concat(
					report.GetAllColumns().Where(column => column.ContextQueries != null)
						.SelectMany(column => column.ContextQueries));
			}

			if (chart != null)
			{
				dataviews = dataviews.Concat(chart.Series.Where(s => s.ContextQueries != null)
					.SelectMany(s => s.ContextQueries));
			}

			return from item in dataviews where item != null select item.Project
					into project where project != null select project;
		}

		private void UpgradeAtlasProjectEntry(AtlasProjectEntry project)
		{
			UpgradeProject(project.Project);
		}

		private void UpgradeAtlasBatchQueryEntry(AtlasBatchQueryEntry batch)
		{
			UpgradeBatch(batch.BatchTask);
		}

		private void UpgradeAtlasUploadQueryEntry(AtlasUploadQueryEntry upload)
		{
			UpgradeUpload(upload.UploadQuery);
		}

		/// <summary>
		/// Unlike the upload path, the filter is created on each call and the plain value is set
		/// after the reference.
		/// </summary>
		private void UpgradeServerQuery(IServerQuery server)
		{
			string dataArea = GetDataArea(server);
			string dataAreaRef = GetDataAreaRef(server);
			FieldString dataAreaIdField = server.CreateDataAreaIdFilter();
			bool dataAreaFilterExist = false;

			if (!string.IsNullOrEmpty(dataAreaRef))
			{
				dataAreaIdField.SetRefersTo(dataAreaRef);
				dataAreaFilterExist = true;
			}

			if (!string.IsNullOrEmpty(dataArea))
			{
				dataAreaIdField.Value = dataArea;
				dataAreaFilterExist = true;
			}

			if (dataAreaFilterExist)
			{
				List<Field> tempFields = server.PrimaryDataSource.RangeFields.Values.ToList();
				server.PrimaryDataSource.RangeFields = new Dictionary<string, Field>();
				server.PrimaryDataSource.RangeFields[dataAreaIdField.Key] = dataAreaIdField;
				foreach (Field field in tempFields)
				{
					server.PrimaryDataSource.RangeFields[field.Key] = field;
				}
			}

			ClearDataAreaId(server);
		}

		/// <summary>
		/// Both lookups return null when the attribute is missing, which callers treat like an
		/// empty string.
		/// </summary>
		private static string GetDataAreaRef(IServerQuery server)
		{
			string result;
			server.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId_Ref, out result);
			return result;
		}

		private static string GetDataArea(IServerQuery server)
		{
			string result;
			server.Attributes.TryGetValue(AtlasQueryAttributeName.DataAreaId, out result);
			return result;
		}
		#endregion

		#region Deserde

		/// <summary>
		/// Reads the whole stream, looks at the root element in the Atlas6 namespace and
		/// deserializes as the matching entry type, checking query, upload, batch and project roots
		/// in that order. Any failure, including a deserialization error, is written to the console
		/// and gives null, as does an unknown root, so callers skip the part.
		/// </summary>
		[DebuggerStepThrough]
		private object DeserializeEntry(StreamReader reader)
		{
			try
			{
				string xml = reader.ReadToEnd();
				XDocument xmlDoc = XDocument.Parse(xml);
				XmlNamespaceManager namespaces = new XmlNamespaceManager(new NameTable());
				namespaces.AddNamespace("g", "http://www.cyriren.com.au/Atlas6");

				XElement queryEntry = xmlDoc.XPathSelectElement("/g:AtlasQueryEntry", namespaces);
				XElement uploadQueryEntry = xmlDoc.XPathSelectElement("/g:AtlasUploadQueryEntry", namespaces);
				XElement projectEntry = xmlDoc.XPathSelectElement("/g:AtlasProjectEntry", namespaces);
				XElement batchQueryEntry = xmlDoc.XPathSelectElement("/g:AtlasBatchQueryEntry", namespaces);
				string error = string.Empty;
				if (queryEntry != null)
				{
					AtlasQueryEntry aqe = Deserialize<AtlasQueryEntry>(xml, out error);
					if (aqe != null) return aqe;
				}

				if (uploadQueryEntry != null)
				{
					AtlasUploadQueryEntry aqe = Deserialize<AtlasUploadQueryEntry>(xml, out error);
					if (aqe != null) return aqe;
				}

				if (batchQueryEntry != null)
				{
					AtlasBatchQueryEntry aqe = Deserialize<AtlasBatchQueryEntry>(xml, out error);
					if (aqe != null) return aqe;
				}

				if (projectEntry != null)
				{
					AtlasProjectEntry aqe = Deserialize<AtlasProjectEntry>(xml, out error);
					if (aqe != null) return aqe;
				}

				if (!string.IsNullOrEmpty(error))
				{
					Console.WriteLine(error);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return null;
		}
		#endregion

		#region Serde

		/// <summary>
		/// Writing goes through QuerySerializer, while reading in this class goes through
		/// DataContractSerializer.
		/// </summary>
		[DebuggerStepThrough]
		private string SerializeEntry<T>(T obj) where T : class
		{
			return QuerySerializer.Serialize(obj);
		}

		/// <summary>
		/// Empty input throws rather than returning null; a reader error is copied into error and
		/// then rethrown, so the catch in DeserializeEntry handles it.
		/// </summary>
		[DebuggerStepThrough]
		private static T Deserialize<T>(string xml, out string error) where T : class
		{
			error = string.Empty;
			if (string.IsNullOrEmpty(xml))
			{
				throw new Exception("XML is empty");
			}

			using (TextReader reader = new StringReader(xml))
			{
				try
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(T));
					XmlReader xmlReader = XmlReader.Create(reader);
					return (T)serializer.ReadObject(xmlReader);
				}
				catch (Exception ex)
				{
					error = ex.Message;
					throw;
				}
			}
		}
		#endregion

		#region Extension

		private static void ClearDataAreaId(IServerQuery serverQuery)
		{
			serverQuery.Attributes.Remove(AtlasQueryAttributeName.DataAreaId_Ref);
			serverQuery.Attributes.Remove(AtlasQueryAttributeName.DataAreaId);
		}
		#endregion

		/// <summary>
		/// Works in two passes: the first reads, upgrades and serializes every custom XML part, the
		/// second swaps each old part for its new XML. Parts with invalid XML or no recognised
		/// entry are skipped with no log entry; an entry whose upgrade or serialization throws goes
		/// to the ignored list and its part is kept.
		/// </summary>
		public void UpgradeWorkbook(WorkbookPart workbookPart)
		{
			ExcelDocPart excelDocPart = new ExcelDocPart(workbookPart);
			List<UpgradePair> upgradedParts = new List<UpgradePair>();

			foreach (CustomXmlPart customPart in excelDocPart.GetCustomXmlParts())
			{
				if (!Helper.IsValidXml(customPart.GetStream()))
					continue;

				using (StreamReader reader = new StreamReader(customPart.GetStream()))
				{
					object entry = this.DeserializeEntry(reader);
					if (entry == null)
						continue;

					UpgradedQueryLog log = new UpgradedQueryLog();
					string xml = string.Empty;

					try
					{
						this.UpgradeDocumentEntry(entry, log);
						if (entry is AtlasQueryEntry)
						{
							xml = this.SerializeEntry((AtlasQueryEntry)entry);
						}
						else if (entry is AtlasUploadQueryEntry)
						{
							xml = this.SerializeEntry((AtlasUploadQueryEntry)entry);
						}
						else if (entry is AtlasBatchQueryEntry)
						{
							xml = this.SerializeEntry((AtlasBatchQueryEntry)entry);
						}
						else if (entry is AtlasProjectEntry)
						{
							xml = this.SerializeEntry((AtlasProjectEntry)entry);
						}

					}
					catch (Exception e)
					{
						xml = string.Empty;
						log.Error = e.Message;
						this.UpgradedFileLog.IgnoredItems.Add(log);
					}

					if (!string.IsNullOrEmpty(xml))
					{
						upgradedParts.Add(new UpgradePair(customPart, xml, log));
					}
				}
			}

			// Each replacement deletes the old part before adding the new one; a failure is logged
			// as a file exception and the remaining parts are still processed.
			foreach (UpgradePair part in upgradedParts)
			{
				try
				{
					if (string.IsNullOrEmpty(part.Log.Error))
					{
						excelDocPart.DeleteCustomXmlPart(part.OldPart);
						excelDocPart.AddCustomXmlPart(part.NewXml);
					}

					this.UpgradedFileLog.UpgradedItems.Add(part.Log);
				}
				catch (Exception e)
				{
					this.UpgradedFileLog.AddException(e);
				}
			}
		}

		/// <summary>
		/// Upgrades every client, upload and batch query of the snippet, leaving other query kinds
		/// as they are, and writes the result as indented XML to targetFile, which File.Create
		/// creates or overwrites. A null snippet writes nothing and logs nothing; any exception,
		/// including one during writing, marks the snippet ignored with its message.
		/// </summary>
		public void UpgradeSnippet(string targetFile)
		{
			this.UpgradedFileLog.TargetFile = targetFile;
			UpgradedQueryLog log = new UpgradedQueryLog();
			log.Name = "Snippet " + Path.GetFileNameWithoutExtension(this.SourceFile.Name);

			try
			{
				using (FileStream fileStream = File.OpenRead(this.SourceFile.FullName))
				{
					AtlasSnippet snippet = AtlasIO.Deserialize<AtlasSnippet>(fileStream);
					if (snippet != null)
					{
						foreach (IQuery query in snippet.Queries)
						{
							if (query is ClientQuery)
							{
								this.UpgradeClientQuery((ClientQuery)query);
							}
							else if (query is UploadQuery)
							{
								this.UpgradeUpload((UploadQuery)query);
							}
							else if (query is BatchTask)
							{
								this.UpgradeBatch((BatchTask)query);
							}
						}

						using (FileStream fileTarget = File.Create(targetFile))
						{
							XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
							using (XmlWriter xmlWriter = XmlWriter.Create(fileTarget, settings))
							{
								AtlasIO.Serialize(snippet, xmlWriter);
							}

							this.UpgradedFileLog.UpgradedItems.Add(log);
						}
					}
				}
			}
			catch (Exception e)
			{
				log.Error = e.Message;
				this.UpgradedFileLog.IgnoredItems.Add(log);
			}
		}

		/// <summary>
		/// Same flow as UpgradeSnippet for a whole project, except that a null project is logged as
		/// ignored without an error message.
		/// </summary>
		public void UpgradePresentation(string targetFile)
		{
			this.UpgradedFileLog.TargetFile = targetFile;
			UpgradedQueryLog log = new UpgradedQueryLog();
			log.Name = "Presentation " + Path.GetFileNameWithoutExtension(this.SourceFile.Name);

			try
			{
				using (FileStream fileStream = File.OpenRead(this.SourceFile.FullName))
				{
					Project presentation = AtlasIO.Deserialize<Project>(fileStream);
					if (presentation != null)
					{
						UpgradeProject(presentation);
						using (FileStream fileTarget = File.Create(targetFile))
						{
							XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
							using (XmlWriter xmlWriter = XmlWriter.Create(fileTarget, settings))
							{
								AtlasIO.Serialize(presentation, xmlWriter);
							}

							this.UpgradedFileLog.UpgradedItems.Add(log);
						}
					}
					else
					{
						this.UpgradedFileLog.IgnoredItems.Add(log);
					}
				}
			}
			catch (Exception e)
			{
				log.Error = e.Message;
				this.UpgradedFileLog.IgnoredItems.Add(log);
			}
		}

		/// <summary>
		/// Keeps a read part, its upgraded XML and its log together until the replacement pass.
		/// </summary>
		private class UpgradePair
		{
			public CustomXmlPart OldPart { get; set; }

			public string NewXml { get; set; }

			public UpgradedQueryLog Log { get; set; }

			public UpgradePair(CustomXmlPart oldPart, string newXml, UpgradedQueryLog log)
			{
				this.OldPart = oldPart;
				this.NewXml = newXml;
				this.Log = log;
			}
		}
	}
}
