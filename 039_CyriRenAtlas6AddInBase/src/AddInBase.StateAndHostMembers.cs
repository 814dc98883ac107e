using System.Collections.Generic;
using System.Threading.Tasks;
using CyriRen.Atlas6.Common.PCL;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.CommonClient;
using CyriRen.Atlas6.CommonClient.AddIn.Common;
using CyriRen.Atlas6.Common.PCL.Query;
using CyriRen.Atlas6.Controls.MVM;
using Microsoft.Office.Core;

namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// The state of the add-in and the members each Office host supplies.
    /// </summary>
    public abstract partial class AddInBase
    {
        private AtlasController _controller;
        private readonly Dictionary<string, stdole.IPictureDisp> _ribbonIconCache;
        private TaskScheduler _uiScheduler;

        /// <summary>True once the controller has reported Atlas initialized (OnAtlasInitialized).</summary>
        public bool IsInitialized { get; private set; }

        /// <summary>The Atlas ribbon, made when Office asks for the ribbon.</summary>
        public Ribbon AtlasRibbon { get; private set; }

        /// <summary>The query store in the active document's custom XML parts.</summary>
        public AddinQueryManager AddInQueryManager { get; private set; }

        /// <summary>Whether queries are saved in the document (SaveQueryInDocument).</summary>
        protected bool IsSupportSaveQuery { get; set; }

        protected string ExceptionMessagePrefix
        {
            get { return "Unhandled exception in " + AtlasAddInTitle; }
        }

        public virtual bool IsBusy { get; set; }

        public abstract IAddInDocument ActiveDocument { get; }

        public abstract HostAppType HostApplicationType { get; }

        public abstract object GetActiveSelection();

        public abstract string GetControlText(object control);

        public abstract void RenameControlName(string oldName, string newName);

        public abstract RunQueryBase GetQueryRunner();

        public abstract IList<ClientQuery> GetQueriesAffectedByValueChange(object selection);

        public abstract void InsertLookupValue(ClientQuery query, object control, string value);

        public abstract List<ControlEntry> GetDocumentControls();

        public abstract void SelectControl(ControlEntry control);

        public abstract void SelectControl(string controlName);

        public abstract ControlEntry GetSelectedControl();

        /// <summary>A host without control references resolves none.</summary>
        public virtual ResolveControlResult GetControlValues(ResolveControlParameter parameter)
        {
            return new ResolveControlResult { IsResolved = false };
        }

        protected abstract List<ClientQuery> InternalGetQueriesAtSelection(object selection);

        protected abstract CustomXMLParts GetActiveCustomXMLParts();

        protected abstract Dictionary<DataSource, ClientQuery> CachedFormulas();
    }
}
