/*
 * Keeps a map from host document objects to their wrappers and gives derived factories guarded add
 * and remove, lookup and bulk teardown. Enable and Disable are left to subclasses.
 * GetOfficeVersion parses the subclass-supplied ApplicationVersion and maps its major number to an
 * OfficeVersion value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyriRen.Atlas6.Common;

namespace CyriRen.Atlas6.AddIn.Base
{
    public abstract class DocumentFactoryBase<TDocument, TDocumentWrapper> where TDocument : class where TDocumentWrapper : DocumentWrapperBase
    {
        /// <summary>
        /// Initializes this provider and logs in current Windows user with saved settings from previous session.
        /// </summary>
        public abstract void Enable();

        /// <summary>
        /// Closes documents, deactivates document number region and closes connection with Atlas server.
        /// </summary>
        public abstract void Disable();

        protected abstract string ApplicationVersion { get; }

        /// <summary>
        /// Gets dictionary of all documents.
        /// </summary>
        protected Dictionary<TDocument, TDocumentWrapper> Documents
        {
            get { return _documents; }
        }

        /// <summary>
        /// Null documents and documents already present are ignored, so the first wrapper
        /// registered for a document is kept and a later one for the same document is dropped.
        /// </summary>
        protected void Add(TDocument document, TDocumentWrapper documentWrapper)
        {
            if (document != null && !Documents.ContainsKey(document))
            {
                Documents.Add(document, documentWrapper);
            }
        }

        /// <summary>
        /// Null or unregistered documents are ignored rather than causing an exception.
        /// </summary>
        protected void Remove(TDocument document)
        {
            if (document != null && Documents.ContainsKey(document))
            {
                Documents.Remove(document);
            }
        }

        /// <summary>
        /// Finds wrapper of the given document.
        /// </summary>
        /// <param name="document">Document to find.</param>
        /// <returns>Document wrapper containing given document; otherwise, null.</returns>
        public TDocumentWrapper Find(TDocument document)
        {
            // Stays null, the default for a class type, when document is null or not registered.
            TDocumentWrapper documentWrapper = default(TDocumentWrapper);
            if (document != null)
            {
                Documents.TryGetValue(document, out documentWrapper);
            }
            return documentWrapper;
        }

        public OfficeVersion GetOfficeVersion()
        {
            int majorVersion;
            String assemblyVersion = ApplicationVersion;
            try
            {
                // Matches a bare major number or a major plus one dotted part, so "14.0" gives a
                // major of "14". If the string does not match, the group value is empty and
                // Int32.Parse throws, which the catch logs and rethrows.
                Match match = Regex.Match(assemblyVersion, @"^(?<major>\d+)(?:\.\d+)?$");
                majorVersion = Int32.Parse(match.Groups["major"].Value);
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(String.Format("Failed to parse the Office version: '{0}'", assemblyVersion), e, System.Diagnostics.EventLogEntryType.Error);
                throw;
            }
            // 12 maps to Office2007 and 14 to Office2010; every other number, such as 15, 16 or
            // 11, falls through to Office2013.
            if (majorVersion == 12)
            {
                return OfficeVersion.Office2007;
            }
            else if (majorVersion == 14)
            {
                return OfficeVersion.Office2010;
            }
            else
            {
                return OfficeVersion.Office2013;
            }
        }

        /// <summary>
        /// Each wrapper's panes are removed from its task pane collection before the map is
        /// emptied; the documents themselves are not closed here.
        /// </summary>
        protected void CloseAndDisposeDocuments()
        {
            foreach (KeyValuePair<TDocument, TDocumentWrapper> pair in Documents)
            {
                pair.Value.RemovePanes();
            }
            Documents.Clear();
        }

        private readonly Dictionary<TDocument, TDocumentWrapper> _documents = new Dictionary<TDocument, TDocumentWrapper>();
    }
}
