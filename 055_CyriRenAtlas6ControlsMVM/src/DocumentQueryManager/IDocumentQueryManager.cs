/*
 * A storage contract for items kept in a document: client queries and projects keyed by string id,
 * upload queries, parameters keyed by name, and batch tasks. Saved queries and projects each have
 * a rename taking an old and a new name. Control references are looked up through
 * GetQueriesReferingTo.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System;
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.Controls.MVM.DocumentQueryManager
{
    public interface IDocumentQueryManager
    {
        void SaveQuery(string id, ClientQuery query);
        void DeleteQuery(string id);
        ClientQuery GetQuery(string id);
        List<ClientQuery> GetSavedQueries();
        List<ClientQuery> GetQueriesReferingTo(string controlName);
        void SaveProject(string id, Project project);
        Project GetProject(string id);
        List<Project> GetProjects();
        List<UploadQuery> GetUploadQueries();
        void SaveUploadQuery(UploadQuery query);
        void DeleteUploadQuery(string id);
        List<DocumentParameter> GetParameters();
        void DeleteParameter(string parameterName);
        void SaveParameter(DocumentParameter parameter);
        DocumentParameter GetParameter(string parameterName);
        List<BatchTask> GetBatchTasks();
        void SaveBatchTask(BatchTask task);
        void DeleteBatchTask(BatchTask task);
        void RenameSavedQuery(string oldName, string newName);
        void DeleteProject(string id);
        void RenameProjects(string oldName, string newName);
        /// <summary>
        /// The caller supplies a Predicate&lt;string&gt; that decides, for each content name,
        /// whether it still exists.
        /// </summary>
        void RemoveUnusedQueries(Predicate<string> isContentExist);
    }
}
