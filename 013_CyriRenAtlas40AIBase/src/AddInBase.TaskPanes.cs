/*
 * Resolves a document's data connection reference, finds or creates the per-window designer and
 * navigator task panes, and picks the action a shape selection triggers for the pane.
 * ValidateDataConnection turns a "=" reference into a name through GetControlValue and asks the
 * client whether that name exists. If it does not, the name is repointed through the caller's
 * callbacks, either silently or through a modal picker. The pane properties look for a pane whose
 * host Id matches and whose window is active, and create one when none matches, so reading them
 * can add a pane. TaskPaneBehaviour maps four binary inputs to an action through a fixed lookup
 * table.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using System.Windows.Forms;
namespace CyriRen.Atlas40.AIBase
{
    using CyriRen.Atlas40.AtlasCommon.Client;
    using CyriRen.Atlas40.AtlasCommonClient;
    using CyriRen.Atlas40.AtlasCommonClient.BatchUpload;
    using CyriRen.Atlas40.UserControlsWPF.ContentControl.Form;

	using AtlasCommon;
	using AtlasCommon.Type;
	using AtlasCommonClient;
	using UserControlsWPF;

    public abstract partial class AddInBase :
		Microsoft.Office.Tools.AddInBase,
		IBatchAddIn
    {
	    /// <summary>
	    /// Returns true when the name exists or a callback repointed it, and false otherwise; a
	    /// null name becomes empty and is checked like any other. Example: a missing name with
	    /// three connections opens the picker; picking one runs updateAction and returns true, and
	    /// closing the dialog without a choice returns false. With zero connections no callback
	    /// runs and the result is false.
	    /// </summary>
	    public bool ValidateDataConnection(string connectionName, DataConnectionSelectUpdate updateAction, DataConnectionReplaceAll replaceAction)
	    {
	        if (connectionName == null)
	        {
	            connectionName = string.Empty;
	        }

            // A nested call made while the picker is open returns false at once. The check sits
            // before the try, so this early exit does not run the finally and leaves the outer
            // call's flag set.
            if (_validatingConnection) // Guard against re-entrant code
            {
                return false;
            }
            _validatingConnection = true;
            try
            {
            
            // The list is fetched once, before the name is resolved, and is reused by both the
            // one-connection branch and the picker branch.
            var dataConnections = Client(true).DataConnections();
			var isValidOrHandled = true;
            // A leading "=" marks a reference that is read through GetControlValue. A null result
            // becomes an empty name; a failure is logged and also becomes an empty name, which is
            // then checked like any other.
            if (connectionName.StartsWith("="))
            {
                try
                {
                    connectionName = GetControlValue(connectionName) ?? String.Empty;
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to retrieve connection reference: " + connectionName, ex);
                    connectionName = String.Empty;
                }
            }

            var isConnectionNameAvailable = Client(true).DataConnectionAvailable(connectionName);
            if (!isConnectionNameAvailable)
            {
				isValidOrHandled = false;
                // If this is the only one, go straight ahead with setting to that value.
                if (dataConnections.Count == 1)
                {
                    // With exactly one connection the reference is repointed to it silently.
                    // Without an update callback nothing is changed and the result stays false.
                    if (updateAction != null)
                    {
                        updateAction(dataConnections.First().ConnectionName);
					    isValidOrHandled = true;
                    }
                }
                else if (dataConnections.Count > 1)
                {
                    var dataConnectionSelect = new DataConnectionSelect
                                                                        {
                                                                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                                                                        };
                    // Both handlers write the captured isValidOrHandled. ShowDialog blocks until
                    // the dialog closes, so any change they make is in place before the value is
                    // returned.
                    dataConnectionSelect.OnDataConnectionSelectUpdate += newName =>
                    {
                        if (updateAction != null)
                        {
                            updateAction(newName);
							isValidOrHandled = true;
                        }
                    };

                    // Replace-all is offered only when the caller supplied replaceAction, so the
                    // handler and the ReplaceAllEnabled flag below always agree.
                    if (replaceAction != null)
                    {
                        dataConnectionSelect.OnDataConnectionReplaceAll +=
                                                    (currentConnectionName, replaceWithConnectionName) =>
                                                             {
                                                                 replaceAction(currentConnectionName, replaceWithConnectionName);
																 isValidOrHandled = true;
                                                             };
                    }
                    dataConnectionSelect.ReplaceAllEnabled = replaceAction != null;
                    dataConnectionSelect.DataConnections = dataConnections;
                    dataConnectionSelect.MissingConnectionName = connectionName;
                    dataConnectionSelect.ShowDialog();
                }
            }
			return isValidOrHandled;
            }
            finally
            {
                // The guard is cleared even if something above throws.
                _validatingConnection = false;
            }
	    }

		/// <summary>
		/// This is a public static field rather than a const, so its value can be reassigned at run
		/// time.
		/// </summary>
		public static string ATLAS_CALCULATIONMODE = "AtlasCalculationMode";
		/// <summary>
		/// Key names for column formatting settings; each constant's value is its own name spelled
		/// the same way.
		/// </summary>
		protected static class ColumnFormatting
		{
			public const string AddIndent = "AddIndent";
			public const string Calculation = "Calculation";
			public const string ColumnWidthExcel = "ColumnWidthExcel";
			public const string ColumnWidthWord = "ColumnWidthWord";
			public const string FontBold = "FontBold";
			public const string FontColor = "FontColor";
			public const string FontItalic = "FontItalic";
			public const string FontName = "FontName";
			public const string FontOutlineFont = "FontOutlineFont";
			public const string FontShadow = "FontShadow";
			public const string FontSize = "FontSize";
			public const string FontStrikethrough = "FontStrikethrough";
			public const string FontStyle = "FontStyle";
			public const string FontSubscript = "FontSubscript";
			public const string FontSuperscript = "FontSuperscript";
			public const string FontThemeFont = "FontThemeFont";
			public const string FontTintAndShade = "FontTintAndShade";
			public const string FontUnderline = "FontUnderline";
			public const string HorizontalAlignment = "HorizontalAlignment";
			public const string IndentLevel = "IndentLevel";
			public const string InteriorColour = "InteriorColour";
			public const string InteriorColourIndex = "InteriorColourIndex";
			public const string InteriorPattern = "InteriorPattern";
			public const string InteriorPatternColour = "InteriorPatternColour";
			public const string InteriorPatternTintAndShade = "InteriorPatternTintAndShade";
			public const string InteriorThemeColour = "InteriorThemeColour";
			public const string InteriorTintAndShade = "InteriorTintAndShade";
			public const string NumberFormat = "NumberFormat";
			public const string Orientation = "Orientation";
			public const string ReadingOrder = "ReadingOrder";
			public const string RowHeight = "RowHeight";
			public const string ShrinkToFit = "ShrinkToFit";
			public const string TotalRowCalculation = "TotalRowCalculation";
			public const string VerticalAlignment = "VerticalAlignment";
			public const string WrapText = "WrapText";
		} 
		
		protected enum ReportRowType { Header, Data, Total }

		#region query execution implementation
		/// <summary>
		/// The base version throws, so any call fails unless a subclass overrides it together with
		/// GetContentSubRange.
		/// </summary>
		public virtual int GetContentSubRangeCount(string contentAddress)
		{
			throw new NotImplementedException("Get content sub-range count not supported.");
		}

		/// <summary>
		/// The base version gives from and to no meaning and always throws.
		/// </summary>
		public virtual string GetContentSubRange(string contentAddress, int from, int to)
		{
			throw new NotImplementedException("Get content sub-range not supported.");
		}
		#endregion

        #region Atlas Task Panes
		/// <summary>
		/// Null when no designer pane is available; otherwise the WPF ElementHost inside the host
		/// control. It reads through Ctp, so it can create the pane.
		/// </summary>
		public ElementHost DesignerElementHost 
		{
			get
			{
				var host = DesignerHost;
			    return host == null ? null : host.ElementHost;
			}
		}

		/// <summary>
		/// The cast holds on both paths Ctp takes: FindActiveTaskPane returns only panes whose
		/// Control is an AtlasUserControlHost, and CreateAtlasTaskPane always adds one.
		/// </summary>
		public AtlasUserControlHost DesignerHost
		{
			get
			{
				var ctp = Ctp;
				if (ctp == null)
					return null;
				return (AtlasUserControlHost) ctp.Control;
			}
		}



        /// <summary>
        /// Each read first looks for a designer pane bound to the active window and creates one
        /// from TaskPaneSettings if none is found, which gives each window its own pane. Null only
        /// when CustomTaskPanes is null; a failed creation throws instead.
        /// </summary>
        public Microsoft.Office.Tools.CustomTaskPane Ctp
		{
			get
			{
				if (CustomTaskPanes == null)
                    return null;
                var ctp = FindActiveTaskPane(PANE_ID_DESIGNER);
                if (ctp == null)
				{
					var controlSettings = UserSettings.TaskPaneSettings;
					ctp = CreateAtlasTaskPane(PANE_ID_DESIGNER, controlSettings, CTPResized_Designer);
				}
				return ctp;
			}
		    
		}

		/// <summary>
		/// Same lookup as Ctp, for the navigator pane with NavigatorPaneSettings. VisibleChanged is
		/// hooked only when the pane is created, so each pane gets the handler once however often
		/// this is read.
		/// </summary>
		public Microsoft.Office.Tools.CustomTaskPane NavCtp
		{
			get
			{
                if (CustomTaskPanes == null)
                    return null;
                var ctp = FindActiveTaskPane(PANE_ID_NAVIGATOR);
                if (ctp == null)
                {
                    var controlSettings = UserSettings.NavigatorPaneSettings;
                    ctp = CreateAtlasTaskPane(PANE_ID_NAVIGATOR, controlSettings, CTPResized_Navigator);
                    ctp.VisibleChanged += NavCtpVisibleChanged;
                }
                return ctp;
			}
		}

	    /// <summary>
	    /// Builds a host tagged with paneId and the active window, then adds it to the collection,
	    /// bound to that window when there is one. Width and left or right docking come from the
	    /// settings, the host fills the pane, and the passed handler tracks resizing. Failures are
	    /// logged with the pane id and rethrown, so Ctp and NavCtp raise the exception rather than
	    /// return null.
	    /// </summary>
	    private Microsoft.Office.Tools.CustomTaskPane CreateAtlasTaskPane(string paneId,
                                                     AtlasControlSettings taskPaneSettings, EventHandler onResized)
	    {
	        try
	        {
	            var window = GetActiveWindow();
	            var designerHost = new AtlasUserControlHost(paneId, window);
	            var ctp = window == null
	                          ? CustomTaskPanes.Add(designerHost, ATLAS_TASK_PANES_TITLE)
	                          : CustomTaskPanes.Add(designerHost, ATLAS_TASK_PANES_TITLE, window);
	            ctp.Width = taskPaneSettings.Width;
	            ctp.DockPosition = taskPaneSettings.IsDockLeft
	                                   ? Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionLeft
	                                   : Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
	            ctp.Control.Dock = DockStyle.Fill;
	            ctp.DockPositionChanged += AtlasTaskPane_DockPositionChanged;
	            ctp.Control.Resize += onResized;
	            return ctp;
	        }
	        catch (Exception ex)
	        {
	            AtlasEventLog.Write(string.Format(@"Failed to create atlas task pane '{0}': {1}", paneId, ex.Message), ex);
	            throw;
	        }
	    }

	    /// <summary>
	    /// Returns the first pane whose host Id equals paneId by ordinal comparison and whose
	    /// window is active. A pane that throws while being inspected counts as no match. A failure
	    /// of the whole search returns null, which makes Ctp and NavCtp create a new pane.
	    /// </summary>
	    private Microsoft.Office.Tools.CustomTaskPane FindActiveTaskPane(string paneId)
        {
            try
            {
                return CustomTaskPanes.FirstOrDefault(ctp =>  
                {
                    var isOurDesigner = false;
                    try
                    {
                        var host = ctp.Control as AtlasUserControlHost;
                        if (host != null && string.Equals(host.Id, paneId))
                        {
                            isOurDesigner = IsActiveWindow(host.OfficeWindow);
                        }
                    }
                    catch
                    {
                        isOurDesigner = false;
                    }
                    return isOurDesigner;
                });
            }
            catch
            {
                return null;
            }
        }

		/// <summary>
		/// Same pattern as DesignerHost, but reads through NavCtp, so it can create the navigator
		/// pane.
		/// </summary>
		public AtlasUserControlHost NavigatorHost
		{
			get
			{
				var ctp = NavCtp;
				if (ctp == null)
					return null;
				return ((AtlasUserControlHost)ctp.Control);
			}
		}

		public ElementHost NavigatorElementHost 
		{
			get
			{
				var host = NavigatorHost;
			    return host == null ? null : host.ElementHost;
			}
		}
        #endregion

	    #region Run Queries

        public bool IsRunningBatch
        {
            get;
            set;
        }

        #endregion

        #region private fields and methods
	    /// <summary>
	    /// Static, so a single value is shared by every AddInBase instance.
	    /// </summary>
	    private static AtlasUserSettings _userSettings = null;
        #endregion
    }

    /// <summary>
    /// Picks the pane action for a shape selection from four inputs. The index constants are static
    /// readonly ints, each 0 or 1, which matches the 2 by 2 by 2 by 2 table.
    /// </summary>
    public static class TaskPaneBehaviour
    {
        // 4-D decision table [current pane mode] [target pane mode] [pane visibility] [same window]
        // (easy to read, easy to generate static code, a search required per decision)

        public static readonly int CONTEXT = 0;
        public static readonly int DESIGNER = 1;

        public static readonly int VISIBLE = 0;
        public static readonly int HIDDEN = 1;

        public static readonly int SAME = 0;
        public static readonly int DIFFERENT = 1;

        /// <summary>
        /// Values follow declaration order, so Invalid is 3; the table stores the values, not their
        /// numbers. Each value named with "Moved" is the one the table gives for a different
        /// window.
        /// </summary>
        public enum ShapeSelectionAction
        {
			CtpOnInContext,
			CtpOnMovedInContext,
			CtpOnContextToDesigner,
			Invalid,
			CtpOffInContext,
			CtpOffMovedInContext,
			CtpOffContextToDesigner,
			CtpOnDesignerToContext,
			CtpOnContextToDesignerMoved,
			CtpOnInDesigner,
			CtpOnMovedInDesigner,
			CtpOffDesignerToContext,
			CtpOffInDesigner,
			CtpOffMovedInDesigner,
			CtpOnDesignerToContextMoved
        }

        /// <summary>
        /// The static constructor fills all 16 cells, so no cell keeps the default CtpOnInContext
        /// unintentionally. Only two cells are Invalid: hidden and different window while the mode
        /// changes.
        /// </summary>
        private static readonly ShapeSelectionAction[,,,] _actionDecisionTable = new ShapeSelectionAction[2, 2, 2, 2];

        /// <summary>
        /// Runs once, before the class is first used; the table is private and is written only
        /// here.
        /// </summary>
        static TaskPaneBehaviour()
        {
            // in context, to context, was visible, same window
            _actionDecisionTable[CONTEXT, CONTEXT, VISIBLE, SAME] = ShapeSelectionAction.CtpOnInContext;
            // in context, to context, was visible, different window
            _actionDecisionTable[CONTEXT, CONTEXT, VISIBLE, DIFFERENT] = ShapeSelectionAction.CtpOnMovedInContext;
            // in context, to designer, was visible, same window
            _actionDecisionTable[CONTEXT, DESIGNER, VISIBLE, SAME] = ShapeSelectionAction.CtpOnContextToDesigner;
            // in context, to designer, was visible, different window
            _actionDecisionTable[CONTEXT, DESIGNER, VISIBLE, DIFFERENT] = ShapeSelectionAction.CtpOnContextToDesignerMoved;

            // in context, to context, was hidden, same window
            _actionDecisionTable[CONTEXT, CONTEXT, HIDDEN, SAME] = ShapeSelectionAction.CtpOffInContext;
            // in context, to context, was hidden, different window
            _actionDecisionTable[CONTEXT, CONTEXT, HIDDEN, DIFFERENT] = ShapeSelectionAction.CtpOffMovedInContext;
            // in context, to designer, was hidden, same window
            _actionDecisionTable[CONTEXT, DESIGNER, HIDDEN, SAME] = ShapeSelectionAction.CtpOffContextToDesigner;
            // in context, to designer, was hidden, different window
            _actionDecisionTable[CONTEXT, DESIGNER, HIDDEN, DIFFERENT] = ShapeSelectionAction.Invalid;

            // in designer, to context, was visible, same window
            _actionDecisionTable[DESIGNER, CONTEXT, VISIBLE, SAME] = ShapeSelectionAction.CtpOnDesignerToContext;
            // in designer, to context, was visible, different window
            _actionDecisionTable[DESIGNER, CONTEXT, VISIBLE, DIFFERENT] = ShapeSelectionAction.CtpOnDesignerToContextMoved;
            // in designer, to designer, was visible, same window
            _actionDecisionTable[DESIGNER, DESIGNER, VISIBLE, SAME] = ShapeSelectionAction.CtpOnInDesigner;
            // in designer, to designer, was visible, different window
            _actionDecisionTable[DESIGNER, DESIGNER, VISIBLE, DIFFERENT] = ShapeSelectionAction.CtpOnMovedInDesigner;

            // in designer, to context, was hidden, same window
            _actionDecisionTable[DESIGNER, CONTEXT, HIDDEN, SAME] = ShapeSelectionAction.CtpOffDesignerToContext;
            // in designer, to context, was hidden, different window
            _actionDecisionTable[DESIGNER, CONTEXT, HIDDEN, DIFFERENT] = ShapeSelectionAction.Invalid;
            // in designer, to designer, was hidden, same window
            _actionDecisionTable[DESIGNER, DESIGNER, HIDDEN, SAME] = ShapeSelectionAction.CtpOffInDesigner;
            // in designer, to designer, was hidden, different window
            _actionDecisionTable[DESIGNER, DESIGNER, HIDDEN, DIFFERENT] = ShapeSelectionAction.CtpOffMovedInDesigner;
        }

        /// <summary>
        /// A struct, so each copy is independent and setting a property on a copy leaves the
        /// original unchanged.
        /// </summary>
        public struct TaskPaneParameters 
        {
			public delegate Query GetQueryDelegate();
			public GetQueryDelegate GetQueryFunction;
			/// <summary>
			/// Calls the delegate on every call, so the result reflects its current state; null
			/// when no delegate is set, as in a default instance.
			/// </summary>
			public Query GetCurrentQuery()
			{
				Query query = null;
				if (GetQueryFunction != null)
				{
					query = GetQueryFunction();
				}
				return query;
			}

			public QueryType QueryPaneType { get; set; }
			public bool IsUploadPane { get; set; }
			public bool IsBatchPane { get; set; }
        }
        /// <summary>
        /// Indexes the table directly with the caller's ints. Example: from DESIGNER (1), to
        /// CONTEXT (0), VISIBLE (0), DIFFERENT (1) gives CtpOnDesignerToContextMoved. Any index
        /// other than 0 or 1 raises IndexOutOfRangeException, which is logged and returned as
        /// Invalid, so this result looks the same as the two Invalid cells.
        /// </summary>
        public static ShapeSelectionAction GetPaneStateAction(int from, int to, int visible, int isSame)
        {
            try
            {
                return _actionDecisionTable[from, to, visible, isSame];
            }
            catch(Exception ex)
            {
                AtlasEventLog.Write(ex);
                return ShapeSelectionAction.Invalid;
            }
        }
    }


	#region Resources
	/// <summary>
	/// Adds icon lookup on top of the generated resource class.
	/// </summary>
	internal class Resources : Properties.Resources
	{
		/// <summary>
		/// Nothing in this class assigns it, so it stays null and ResourceManager uses the current
		/// UI culture.
		/// </summary>
		private static System.Globalization.CultureInfo resourceCulture;
		/// <summary>
		/// Returns null when no resource has that id; a resource of another type makes the cast
		/// throw InvalidCastException.
		/// </summary>
		public static System.Drawing.Icon Icon(string resourceID)
		{
			var obj = Properties.Resources.ResourceManager.GetObject(resourceID, resourceCulture);
			if (obj == null) { return null; }
			return (System.Drawing.Icon)obj;
		}
	}
	#endregion
}
