/*
 * Keeps a document's saved queries, projects, upload queries and batch tasks in in-memory
 * dictionaries keyed by id or title, and its parameters in a list matched by name, behind
 * IDocumentQueryManager. Saves overwrite an entry already stored under the same key, lookups
 * return null when nothing matches, and deleting an absent entry does nothing. Renames move an
 * entry to a new key. RemoveUnusedQueries first passes presentation queries to
 * DocumentQueryManagerLogic, which calls back into GetSavedQueries and DeleteQuery on this
 * instance, and then drops the projects whose key the predicate rejects.
 */
using System.Collections.Generic;
using System.Linq;

using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Controls.MVM.DocumentQueryManager;

namespace CyriRen.Atlas6.Controls.MVM.Projects
{
    public class DocumentQueryManager : IDocumentQueryManager
    {
        /// <summary>
        /// Created on the first read of BatchTasks. A null assigned through the setter is also
        /// replaced by an empty dictionary on the next read.
        /// </summary>
        private Dictionary<string, BatchTask> _batchTasks;

        public DocumentQueryManager()
        {
            ContentIdToQueryLookup = new Dictionary<string, ClientQuery>();
            Projects = new Dictionary<string, Project>();
            UploadQueries = new Dictionary<string, UploadQuery>();
            Parameters = new List<DocumentParameter>();
        }

        public Dictionary<string, ClientQuery> ContentIdToQueryLookup { get; set; }
        public Dictionary<string, Project> Projects { get; set; }
        public Dictionary<string, UploadQuery> UploadQueries { get; set; }

        public void SaveQuery(string id, ClientQuery query)
        {
            ContentIdToQueryLookup[id] = query;
        }

        public void DeleteQuery(string id)
        {
            if (ContentIdToQueryLookup.ContainsKey(id))
            {
                ContentIdToQueryLookup.Remove(id);
            }
        }

        public ClientQuery GetQuery(string id)
        {
            ClientQuery result;
            ContentIdToQueryLookup.TryGetValue(id, out result);
            return result;
        }

        public List<ClientQuery> GetSavedQueries()
        {
            // Returns a new list on each call, so callers can delete from the manager while
            // iterating it.
            return ContentIdToQueryLookup.Values.ToList();
        }

        public List<ClientQuery> GetQueriesReferingTo(string controlName)
        {
            // Not used in designer
            throw new System.NotSupportedException();
        }

        public void SaveProject(string id, Project project)
        {
            Projects[id] = project;
        }

        public Project GetProject(string id)
        {
            Project result;
            Projects.TryGetValue(id, out result);
            return result;
        }

        public List<UploadQuery> GetUploadQueries()
        {
            return UploadQueries.Values.ToList();
        }

        public void SaveUploadQuery(UploadQuery query)
        {
            // Keyed by title, so DeleteUploadQuery must be given the query's title.
            UploadQueries[query.Title] = query;
        }

        public void DeleteUploadQuery(string id)
        {
            UploadQueries.Remove(id);
        }

        public Dictionary<string, BatchTask> BatchTasks
        {
            get { return _batchTasks ?? (_batchTasks = new Dictionary<string, BatchTask>()); }
            set { _batchTasks = value; }
        }

        public List<DocumentParameter> Parameters { get; set; }

        public List<DocumentParameter> GetParameters()
        {
            return Parameters;
        }

        public void DeleteParameter(string parameterName)
        {
            // Uses case-sensitive ordinal string.Equals, and only the first parameter with that
            // name is removed.
            var item = Parameters.FirstOrDefault(p => p.Name.Equals(parameterName));
            if (item != null)
            {
                Parameters.Remove(item);
            }
        }

        public void SaveParameter(DocumentParameter parameter)
        {
            // An existing parameter of the same name keeps its object and takes only the new
            // Value, so references held elsewhere see the update. Other fields of the passed
            // parameter are not copied.
            var existing = GetParameter(parameter.Name);
            if (existing == null)
            {
                Parameters.Add(parameter);
            }
            else
            {
                existing.Value = parameter.Value;
            }
        }

        public DocumentParameter GetParameter(string parameterName)
        {
            return Parameters.FirstOrDefault(item => item.Name.Equals(parameterName));
        }

        public List<Project> GetProjects()
        {
            // Not relevant in designer
            return new List<Project>();
        }

        public List<BatchTask> GetBatchTasks()
        {
            return BatchTasks.Values.ToList();
        }

        public void SaveBatchTask(BatchTask task)
        {
            BatchTasks[task.Title] = task;
        }

        public void DeleteBatchTask(BatchTask task)
        {
            BatchTasks.Remove(task.Title);
        }

        public void RenameSavedQuery(string oldName, string newName)
        {
            ClientQuery query;
            // TryGetValue leaves query null when oldName is absent, and Remove on an absent key
            // does nothing, so renaming a missing query changes nothing.
            ContentIdToQueryLookup.TryGetValue(oldName, out query);
            ContentIdToQueryLookup.Remove(oldName);

            if (query != null)
            {
                QueryHelper.RenameAndUpdateReference(query, newName);
                // Like SaveQuery, overwrites any query already stored under newName.
                ContentIdToQueryLookup[newName] = query;
            }
        }

        public void DeleteProject(string id)
        {
            Projects.Remove(id);
        }

        public void RenameProjects(string oldName, string newName)
        {
            // Renaming a missing project does nothing, and SaveProject overwrites any project
            // already stored under newName.
            var project = GetProject(oldName);
            if (project != null)
            {
                DeleteProject(oldName);
                SaveProject(newName, project);
            }
        }

        public void RemoveUnusedQueries(System.Predicate<string> isContentExist)
        {
            var logic = new DocumentQueryManagerLogic();
            logic.RemoveUnusedQueries(this, isContentExist);

            // ToList copies the pairs because DeleteProject removes entries from Projects during
            // the loop, which would otherwise break the enumeration.
            foreach (var project in Projects.ToList())
            {
                var key = project.Key;
                if (!isContentExist(key))
                {
                    DeleteProject(key);
                }
            }
        }

        public List<string> GetProjectNames()
        {
            return Projects.Keys.ToList();
        }
    }
}
