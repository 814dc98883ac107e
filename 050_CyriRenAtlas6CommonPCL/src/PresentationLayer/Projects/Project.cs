/*
 * Root of a saved project: a name, its pages, string-keyed maps of presentation queries, upload
 * queries, parameters and batch tasks, plus versions and a thumbnail. Each map is created on first
 * read, so callers can add entries without null checks, also after deserialization, which runs no
 * constructors or initializers. DateModified and DateCreated carry no DataMember and are not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.atlasreports.example/Atlas6")]
    public class Project
    {
        [DataMember]
        public String Name { get; set; }
        /// <summary>
        /// A public field, not a property. It is serialized, but its initializer does not run on
        /// deserialization, so data with no pages leaves it null.
        /// </summary>
        [DataMember]
        public List<Page> Pages = new List<Page>();

        /// <summary>
        /// Dictionary keys are unique: Add with an existing key throws, while the indexer replaces
        /// the entry.
        /// </summary>
        private Dictionary<string, ClientQuery> _contentIdToPresentationQueryDict;

        [DataMember]
        public Dictionary<string, ClientQuery> ContentIdToPresentationQueryDict
        {
            get { return _contentIdToPresentationQueryDict ?? (_contentIdToPresentationQueryDict = new Dictionary<string, ClientQuery>()); }
            set { _contentIdToPresentationQueryDict = value; }
        }

        private Dictionary<string, UploadQuery> _uploadQueries;

        [DataMember]
        public Dictionary<string, UploadQuery> UploadQueries
        {
            get { return _uploadQueries ?? (_uploadQueries = new Dictionary<string, UploadQuery>()); }
            set { _uploadQueries = value; }
        }

        private Dictionary<string, DocumentParameter> _parameters;

        [DataMember]
        public Dictionary<string, DocumentParameter> Parameters
        {
            get { return _parameters??(_parameters = new Dictionary<string, DocumentParameter>()); }
            set { _parameters = value; }
        }
        [DataMember]
        public ProjectType ProjectType { get; set; }

        /// <summary>
        /// Without DataMember these dates are never written, so a deserialized project has both at
        /// DateTime.MinValue.
        /// </summary>
        public DateTime DateModified { get; set; }

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The field has both an initializer and a lazy getter; the getter covers deserialized
        /// objects, where the initializer did not run.
        /// </summary>
        private Dictionary<string, BatchTask> _batchTasks = new Dictionary<string, BatchTask>();
        [DataMember]
        public Dictionary<string, BatchTask> BatchTasks
        {
            get { return _batchTasks ?? (_batchTasks = new Dictionary<string, BatchTask>()); }
            set { _batchTasks = value; }
        }

        /// <summary>
        /// Not created on demand, so this may be null. Each ProjectVersion holds a whole Project,
        /// which the serializer writes out in full.
        /// </summary>
        [DataMember]
        public List<ProjectVersion> ProjectVersions { get; set; }

        [DataMember]
        public Image Thumbnail { get; set; }
    }
}
