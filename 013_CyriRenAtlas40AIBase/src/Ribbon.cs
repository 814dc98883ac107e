/*
 * Supplies the Office ribbon for the add-in. It returns the ribbon XML from an embedded resource
 * and answers the callbacks that XML names: labels, screen tips, pressed, enabled and visible
 * states, and button actions. Captions are built once in the constructor, from the server when it
 * is reachable and otherwise from a local cache file or a built-in English set; each successful
 * server build rewrites that cache. Enablement depends on log-on state and on values read from an
 * XML license document, which are cached in nullable fields until a ribbon refresh clears them and
 * invalidates the ribbon so Office calls the getters again. Nearly every action delegates to the
 * AddInBase instance passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using CyriRen.Atlas40.AtlasClientServiceAppShared;
using CyriRen.Atlas40.AtlasCommon;
using CyriRen.Atlas40.AtlasCommon.LicensingUtilities;

using Microsoft.Office.Core;

using stdole;
using System.IO;

namespace CyriRen.Atlas40.AIBase
{
	/// <summary>
	/// Exposed to COM because Office calls GetCustomUI and the callbacks by name through
	/// IRibbonExtensibility; a callback's name and parameter list must match what the ribbon XML
	/// declares, so renaming a method or changing its signature breaks the control that uses it.
	/// </summary>
	[ComVisible(true)]
	public class Ribbon : IRibbonExtensibility
	{
		#region Constants 
			/// <summary>
			/// Name of the binary label cache written by SaveRibbonLabels and read by
			/// RestoreRibbonLabels; RibbonLabelFilename places it under a "Ribbon" folder.
			/// </summary>
			private const string RIBBON_LABELS_FILENAME = "AtlasRibbon.labels";
			private const string RIBBON_SCREENTIP_LABELS_FILENAME = "AtlasRibbonScreenTip.labels";
			/// <summary>
			/// Item indices of the mode dropdown; they must line up with the order of _addinModes,
			/// where index 0 holds the designer key and index 1 the context key.
			/// </summary>
			public const int MODE_DESIGNER = 0;
			public const int MODE_CONTEXT = 1;
		#endregion

		#region Member Variables 
			/// <summary>
			/// Set by Office through Ribbon_Load and used for every invalidation; only the
			/// parameterless RefreshRibbon_OnAction checks it for null before use.
			/// </summary>
			private IRibbonUI _ribbon;
			private readonly AddInBase _addIn;
			/// <summary>
			/// Control id to caption; filled in the constructor and read by Control_GetLabel and
			/// Mode_ItemLabel.
			/// </summary>
			private Dictionary<string, string> _ribbonLabels;
			/// <summary>
			/// Control id to screen tip; filled only when labels come from the server, so it stays
			/// empty offline and Control_GetScreenTip then answers with empty strings.
			/// </summary>
			private Dictionary<string, string> _ribbonScreenTipLabels;
			/// <summary>
			/// Dictionary keys of the mode dropdown items, in dropdown order.
			/// </summary>
			private readonly string[] _addinModes = new[] { "designerMode", "contextMode" };
			/// <summary>
			/// Static, so the server lookup made by the last constructed Ribbon is shared by every
			/// instance; keyed by label id.
			/// </summary>
			private static Dictionary<string, string> _labelsIdToLabel = null;
			/// <summary>
			/// Three lazily computed license answers; null means not yet computed, and
			/// RefreshRibbon_OnAction(IRibbonControl) resets all three to null.
			/// </summary>
			private bool? _isExcelOnly;
			private int? _atlasLicCapability;
			private bool? _atlasDisableUpload;
		#endregion

		#region Lifetime 
			/// <summary>
			/// Leaves _addIn and both label dictionaries unset, while most callbacks below read
			/// _addIn and the dictionaries.
			/// </summary>
			public Ribbon()
			{
			}

			public Ribbon(AddInBase addIn)
			{
				_addIn = addIn;
				// The add-in starts in context mode before any caption is loaded.
				_addIn.Mode=AddInMode.Context;

				//init ribbon dictionary
				_ribbonLabels = new Dictionary<string, string>();
				// Both dictionaries exist before the server call so the populate methods can add
				// to them; RestoreRibbonLabels replaces _ribbonLabels wholesale anyway.
				_ribbonScreenTipLabels = new Dictionary<string, string>();

				//get languages from server
				var client = GetClient(false);
				try
				{
					// client comes from GetClient(false), which does not require a log-on and
					// yields null instead of throwing; a null proxy or a stopped endpoint is
					// treated as offline, so captions come from the cache file or the English
					// defaults.
					if (client == null || !client.IsEndPointRunning())
					{
						//Atlas offline
						RestoreRibbonLabels();
					}
					else
					{  
						// Every label id that the two populate methods read must appear in this
						// list, or their lookups throw KeyNotFoundException and the catch below
						// falls back to cached captions.
						var labelIdLst = new System.Collections.Generic.List<string>(){
"@LBL131","@LBL299","@LBL390","@LBL139","@LBL81","@LBL51","@LBL46","@LBL53","@LBL333","@LBL176","@LBL338","@LBL342","@LBL90","@LBL182","@LBL51","@LBL218","@LBL57","@LBL11","@LBL260","@LBL391","@LBL261","@LBL127","@LBL340","@LBL275","@LBL275","@LBL353","@LBL227","@LBL111","@LBL101","@LBL98","@LBL7","@LBL40","@LBL162","@LBL44","@LBL286","@LBL142","@LBL225","@LBL139","@LBL78","@LBL271","@LBL57","@LBL1","@LBL40","@LBL162","@LBL44","@LBL84","@LBL142","@LBL225","@LBL349","@LBL349","@LBL44","@LBL84","@LBL142","@LBL225","@LBL186","@LBL68","@LBL133","@LBL165","@LBL322","@LBL152","@LBL47","@LBL275","@LBL133","@LBL315","@LBL314","@LBL81","@LBL206","@LBL81","@LBL98","@LBL7","@LBL98","@LBL7","@LBL238","@LBL1","@LBL84","@LBL63","@LBL370","@LBL93","@LBL19","@LBL144","@LBL281","@LBL57","@LBL125","@LBL49","@LBL110","@LBL204","@LBL342","@LBL372","@LBL148","@LBL148","@LBL387","@LBL301","@LBL391","@LBL230","@LBL373","@LBL122","@LBL145","@LBL143","@LBL115","@LBL321","@LBL184","@LBL8","@LBL47","@LBL256","@LBL221","@LBL144"
};
						// The first argument is an empty string and the language is the client's
						// user language; the returned map replaces the static _labelsIdToLabel.
						_labelsIdToLabel = client.GetLabelsByLanguage(string.Empty, labelIdLst, client.UserLanguage());
						// Captions are built and saved before screen tips, so if building screen
						// tips fails, the catch reloads the complete set that was just written to
						// the cache file.
						PopulateRibbonLabelsWithClient();
						PopulateRibbonScreenTipWithClient();
					}
				}
				catch (Exception)
				{
					// Any failure in the lookup or in either populate method lands here; screen
					// tips keep whatever entries were added before the failure, while captions are
					// reloaded from the cache or the defaults.
					RestoreRibbonLabels();
				}
			}

			/// <summary>
			/// Makes Office re-query the callbacks of the "mode" dropdown so its selection follows
			/// _addIn.Mode.
			/// </summary>
			private void InvalidateAtlasModes()
			{
				_ribbon.InvalidateControl("mode");
			}

			#region populate labels to dictionary

			/// <summary>
			/// Maps control ids to server-translated texts. Several ids share one label id, and
			/// some entries are composed; for example "balance" joins two labels with a space.
			/// Dictionary.Add throws on a duplicate key, so each control id may appear only once
			/// here.
			/// </summary>
			private void PopulateRibbonLabelsWithClient()
			{

				_ribbonLabels.Add("grpReportingOptions", _labelsIdToLabel["@LBL131"]);
				_ribbonLabels.Add("grpReportingDesign", _labelsIdToLabel["@LBL299"]);
				_ribbonLabels.Add("grpUpload", _labelsIdToLabel["@LBL390"]);
				_ribbonLabels.Add("grpSavedQuery", _labelsIdToLabel["@LBL139"]);
				_ribbonLabels.Add("grpHelp", _labelsIdToLabel["@LBL81"]);

				_ribbonLabels.Add("lblTaskPanes", _labelsIdToLabel["@LBL51"]);
				_ribbonLabels.Add("journal", _labelsIdToLabel["@LBL46"]);
				_ribbonLabels.Add("mainTable", _labelsIdToLabel["@LBL53"]);
				_ribbonLabels.Add("mainTableInsertSeparator", _labelsIdToLabel["@LBL333"]); //Insert only new record
				_ribbonLabels.Add("mainTableAppend", _labelsIdToLabel["@LBL176"]);
				_ribbonLabels.Add("mainTableUpdateSeparator", _labelsIdToLabel["@LBL338"]);//Update existing records
				_ribbonLabels.Add("mainTableTableColumns", _labelsIdToLabel["@LBL342"]);
				_ribbonLabels.Add("mainTableFindReplace", _labelsIdToLabel["@LBL90"]);
				// Replaces one fixed product name inside the translated text with the add-in's own
				// name; if the text does not contain it, Replace returns it unchanged.
				_ribbonLabels.Add("about", (_labelsIdToLabel["@LBL182"]).Replace("Microsoft Dynamics AX","Atlas"));
				_ribbonLabels.Add("mode", _labelsIdToLabel["@LBL51"]);
				_ribbonLabels.Add("designerMode", _labelsIdToLabel["@LBL218"]);
				_ribbonLabels.Add("contextMode", _labelsIdToLabel["@LBL57"]);
				_ribbonLabels.Add("uploadMode", _labelsIdToLabel["@LBL11"]);

				_ribbonLabels.Add("documentFields", _labelsIdToLabel["@LBL260"]);
				_ribbonLabels.Add("fieldList", _labelsIdToLabel["@LBL391"]);
				_ribbonLabels.Add("addFields", _labelsIdToLabel["@LBL261"]);
				_ribbonLabels.Add("addProperties", _labelsIdToLabel["@LBL127"]);

				_ribbonLabels.Add("navigationPane", _labelsIdToLabel["@LBL340"]);

				_ribbonLabels.Add("cache", _labelsIdToLabel["@LBL275"]);
				_ribbonLabels.Add("cacheMenuItem", _labelsIdToLabel["@LBL275"]);
				_ribbonLabels.Add("reportRanking", _labelsIdToLabel["@LBL353"]);
				// This caption gets a fixed prefix before the translated text, unlike the English
				// fallback entry for the same id.
				_ribbonLabels.Add("applicationElement", "AX " + _labelsIdToLabel["@LBL227"]);
				_ribbonLabels.Add("label", _labelsIdToLabel["@LBL111"]);
				_ribbonLabels.Add("propertyValue", _labelsIdToLabel["@LBL101"]);
				_ribbonLabels.Add("balance", _labelsIdToLabel["@LBL98"] + " " + _labelsIdToLabel["@LBL7"]);
				_ribbonLabels.Add("field", _labelsIdToLabel["@LBL40"]);
				_ribbonLabels.Add("lookup", _labelsIdToLabel["@LBL162"]);
				_ribbonLabels.Add("list", _labelsIdToLabel["@LBL44"]);

				_ribbonLabels.Add("summary", _labelsIdToLabel["@LBL286"]);
				_ribbonLabels.Add("matrix", _labelsIdToLabel["@LBL142"]);
				_ribbonLabels.Add("pivotTable", _labelsIdToLabel["@LBL225"]);
				_ribbonLabels.Add("savedQuery", _labelsIdToLabel["@LBL139"]);
				_ribbonLabels.Add("design", _labelsIdToLabel["@LBL78"]);
				_ribbonLabels.Add("reportTypeSeperator", _labelsIdToLabel["@LBL271"]);
				_ribbonLabels.Add("contextSeperator", _labelsIdToLabel["@LBL57"]);
				_ribbonLabels.Add("balanceMenuItem", _labelsIdToLabel["@LBL1"]);
				_ribbonLabels.Add("fieldMenuItem", _labelsIdToLabel["@LBL40"]);
				_ribbonLabels.Add("lookupMenuItem", _labelsIdToLabel["@LBL162"]);
				_ribbonLabels.Add("listMenuItem", _labelsIdToLabel["@LBL44"]);
				_ribbonLabels.Add("summaryMenuItem", _labelsIdToLabel["@LBL84"]);
				_ribbonLabels.Add("matrixMenuItem", _labelsIdToLabel["@LBL142"]);
				_ribbonLabels.Add("pivotTableMenuItem", _labelsIdToLabel["@LBL225"]);
				_ribbonLabels.Add("drillDown", _labelsIdToLabel["@LBL349"]);
				_ribbonLabels.Add("viewTransaction", _labelsIdToLabel["@LBL349"]);//drillDown
				// The run-query items reuse the plain item labels with "..." appended, so a label
				// "List" becomes "List...".
				_ribbonLabels.Add("listRunQueryMenuItem", string.Format("{0}...", _labelsIdToLabel["@LBL44"]));
				_ribbonLabels.Add("summaryRunQueryMenuItem", string.Format("{0}...", _labelsIdToLabel["@LBL84"]));
				_ribbonLabels.Add("matrixRunQueryMenuItem", string.Format("{0}...", _labelsIdToLabel["@LBL142"]));
				_ribbonLabels.Add("pivotTableRunQueryMenuItem", string.Format("{0}...", _labelsIdToLabel["@LBL225"]));
				_ribbonLabels.Add("preference", _labelsIdToLabel["@LBL186"]);
				_ribbonLabels.Add("sessionDate", _labelsIdToLabel["@LBL68"]);
				_ribbonLabels.Add("refresh", _labelsIdToLabel["@LBL133"]);
				_ribbonLabels.Add("automaticCalc", _labelsIdToLabel["@LBL165"]);
				_ribbonLabels.Add("manualCalc", _labelsIdToLabel["@LBL322"]);
				_ribbonLabels.Add("recalculate", _labelsIdToLabel["@LBL152"]);
				_ribbonLabels.Add("reportsSeperator", _labelsIdToLabel["@LBL47"]);
				_ribbonLabels.Add("cacheSeperator", _labelsIdToLabel["@LBL275"]);
				_ribbonLabels.Add("reportRefresh", _labelsIdToLabel["@LBL133"]);
				_ribbonLabels.Add("dataConnection", _labelsIdToLabel["@LBL144"]);
				_ribbonLabels.Add("flushRecords", _labelsIdToLabel["@LBL315"]);
				_ribbonLabels.Add("flushAot", _labelsIdToLabel["@LBL314"]);

				// A few captions are fixed English strings even when the server is available.
				_ribbonLabels.Add("cmdGlobeWebSite", "CyriRen web site");
				_ribbonLabels.Add("cmdOnlineHelp", _labelsIdToLabel["@LBL206"]);
				_ribbonLabels.Add("helpMenuItem", _labelsIdToLabel["@LBL81"]);
				_ribbonLabels.Add("compatibilityMode", "Compatibility mode");
				_ribbonLabels.Add("freeFormatMenuSeperator", _labelsIdToLabel["@LBL98"] + " " + _labelsIdToLabel["@LBL7"]);
				_ribbonLabels.Add("freeFormatSeperator", _labelsIdToLabel["@LBL98"] + " " + _labelsIdToLabel["@LBL7"]);
				_ribbonLabels.Add("balanceFreeFormatMenuItem", _labelsIdToLabel["@LBL1"]);
				_ribbonLabels.Add("summaryStructuredMenuItem", _labelsIdToLabel["@LBL84"]);
				_ribbonLabels.Add("transactionListSeperator", _labelsIdToLabel["@LBL63"]);
				_ribbonLabels.Add("summarisedSeperator", _labelsIdToLabel["@LBL370"]);
				_ribbonLabels.Add("batchTask", _labelsIdToLabel["@LBL93"]);
				_ribbonLabels.Add("batchProcessing", _labelsIdToLabel["@LBL19"]);
				_ribbonLabels.Add("refreshRibbon", "Refresh Ribbon");
				_ribbonLabels.Add("templateDesign", _labelsIdToLabel["@LBL238"]);
				_ribbonLabels.Add("journalSeperator", _labelsIdToLabel["@LBL46"]);
				_ribbonLabels.Add("journalMenuItem", _labelsIdToLabel["@LBL46"]);
				_ribbonLabels.Add("tableSeperator", _labelsIdToLabel["@LBL53"]);
				_ribbonLabels.Add("mainTableAppendMenuItem", _labelsIdToLabel["@LBL176"]);
				_ribbonLabels.Add("mainTableTableColumnsMenuItem", _labelsIdToLabel["@LBL342"]);
				_ribbonLabels.Add("mainTableFindReplaceMenuItem", _labelsIdToLabel["@LBL90"]);

				// Saving only after every Add has succeeded means the cache file holds a complete
				// server-built set, which RestoreRibbonLabels uses on the next offline start.
				SaveRibbonLabels();
			}

			/// <summary>
			/// Tips exist only for the ids listed; other ids get an empty tip from
			/// Control_GetScreenTip. Some tips are composed, such as "reportRefresh": first label,
			/// a space, then the second label in parentheses.
			/// </summary>
			private void PopulateRibbonScreenTipWithClient()
			{

				_ribbonScreenTipLabels.Add("designerMode", _labelsIdToLabel["@LBL281"]);
				_ribbonScreenTipLabels.Add("contextMode", _labelsIdToLabel["@LBL57"]);
				_ribbonScreenTipLabels.Add("uploadMode", _labelsIdToLabel["@LBL49"]);
				_ribbonScreenTipLabels.Add("viewTransaction", _labelsIdToLabel["@LBL110"]);
				_ribbonScreenTipLabels.Add("listRunQueryMenuItem", _labelsIdToLabel["@LBL204"]);
				_ribbonScreenTipLabels.Add("summaryRunQueryMenuItem", _labelsIdToLabel["@LBL204"]);
				_ribbonScreenTipLabels.Add("matrixRunQueryMenuItem", _labelsIdToLabel["@LBL204"]);
				_ribbonScreenTipLabels.Add("pivotTableRunQueryMenuItem", _labelsIdToLabel["@LBL204"]);
				_ribbonScreenTipLabels.Add("balanceFreeFormatMenuItem", _labelsIdToLabel["@LBL125"]);
				_ribbonScreenTipLabels.Add("field", _labelsIdToLabel["@LBL342"]);
				_ribbonScreenTipLabels.Add("lookup", _labelsIdToLabel["@LBL372"]);
				_ribbonScreenTipLabels.Add("summary", _labelsIdToLabel["@LBL148"]);
				_ribbonScreenTipLabels.Add("list", _labelsIdToLabel["@LBL148"]);
				_ribbonScreenTipLabels.Add("summaryStructuredMenuItem", _labelsIdToLabel["@LBL148"]);
				_ribbonScreenTipLabels.Add("matrix", _labelsIdToLabel["@LBL148"]);
				_ribbonScreenTipLabels.Add("pivotTable", _labelsIdToLabel["@LBL148"]);
				_ribbonScreenTipLabels.Add("cacheMenuItem", _labelsIdToLabel["@LBL387"]);
				_ribbonScreenTipLabels.Add("reportRanking", _labelsIdToLabel["@LBL301"]);
				_ribbonScreenTipLabels.Add("addFields", _labelsIdToLabel["@LBL391"]);
				_ribbonScreenTipLabels.Add("label", _labelsIdToLabel["@LBL230"]);
				_ribbonScreenTipLabels.Add("propertyValue", _labelsIdToLabel["@LBL373"] + " " + _labelsIdToLabel["@LBL122"]);
				_ribbonScreenTipLabels.Add("design", _labelsIdToLabel["@LBL145"]);
				_ribbonScreenTipLabels.Add("balanceMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("fieldMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("lookupMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("listMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("summaryMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("matrixMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("pivotTableMenuItem", _labelsIdToLabel["@LBL143"]);
				_ribbonScreenTipLabels.Add("sessionDate", _labelsIdToLabel["@LBL115"]);
				_ribbonScreenTipLabels.Add("refresh", _labelsIdToLabel["@LBL321"]);
				_ribbonScreenTipLabels.Add("automaticCalc", _labelsIdToLabel["@LBL184"]);
				_ribbonScreenTipLabels.Add("manualCalc", _labelsIdToLabel["@LBL184"]);
				// The parenthesised part is a fixed English text, not a translated label.
				_ribbonScreenTipLabels.Add("recalculate", _labelsIdToLabel["@LBL8"] + " (" + "Free Format" + ")");
				_ribbonScreenTipLabels.Add("reportRefresh", _labelsIdToLabel["@LBL47"] + " (" + _labelsIdToLabel["@LBL286"] + ")");
				_ribbonScreenTipLabels.Add("flushRecords", _labelsIdToLabel["@LBL256"]);
				_ribbonScreenTipLabels.Add("flushAot", _labelsIdToLabel["@LBL221"]);
				_ribbonScreenTipLabels.Add("dataConnection", _labelsIdToLabel["@LBL144"]);
			}


			/// <summary>
			/// Offline fallback used when no cache file exists or it cannot be read. It must cover
			/// every control id whose caption comes from Control_GetLabel, because a missing key
			/// makes that callback throw.
			/// </summary>
			private void PopulateRibbonLabelsWithEnglishLabels()
			{
				_ribbonLabels.Add("mode", "Mode");
				_ribbonLabels.Add("designerMode", "Designer");
				_ribbonLabels.Add("contextMode", "Context");
				_ribbonLabels.Add("uploadMode", "Upload");

				_ribbonLabels.Add("documentFields", "Document fields");
				_ribbonLabels.Add("fieldList", "Field list");
				_ribbonLabels.Add("addFields", "Add fields");
				_ribbonLabels.Add("addProperties", "Add properties");
				_ribbonLabels.Add("cache", "Cache");
				_ribbonLabels.Add("cacheMenuItem", "Cache");
				_ribbonLabels.Add("reportRanking", "Report ranking");
				_ribbonLabels.Add("applicationElement", "Application element");
				_ribbonLabels.Add("label", "Label");
				_ribbonLabels.Add("propertyValue", "Property value");
				_ribbonLabels.Add("balance", "Balance");
				_ribbonLabels.Add("field", "Field");
				_ribbonLabels.Add("lookup", "Lookup");
				_ribbonLabels.Add("list", "List");
				_ribbonLabels.Add("summary", "Summary");
				_ribbonLabels.Add("matrix", "matrix");
				_ribbonLabels.Add("pivotTable", "Pivot table");
				_ribbonLabels.Add("savedQuery", "Saved query");
				_ribbonLabels.Add("design", "Design");
				_ribbonLabels.Add("reportTypeSeperator", "Report type");
				_ribbonLabels.Add("contextSeperator", "Context");
				_ribbonLabels.Add("balanceMenuItem", "Balance");
				_ribbonLabels.Add("fieldMenuItem", "Field");
				_ribbonLabels.Add("lookupMenuItem", "Lookup");
				_ribbonLabels.Add("listMenuItem", "List");
				_ribbonLabels.Add("summaryMenuItem", "Summary");
				_ribbonLabels.Add("matrixMenuItem", "Matrix");
				_ribbonLabels.Add("pivotTableMenuItem", "Pivot table");
				_ribbonLabels.Add("drillDown", "Drill down");
				_ribbonLabels.Add("viewTransaction", "View transaction");
				_ribbonLabels.Add("listRunQueryMenuItem", "List...");
				_ribbonLabels.Add("summaryRunQueryMenuItem", "Summary...");
				_ribbonLabels.Add("matrixRunQueryMenuItem", "Matrix...");
				_ribbonLabels.Add("pivotTableRunQueryMenuItem", "Pivot table...");
				_ribbonLabels.Add("preference", "Preference");
				_ribbonLabels.Add("sessionDate", "Session date");
				_ribbonLabels.Add("refresh", "Refresh");
				_ribbonLabels.Add("automaticCalc", "Automatic calculation");
				_ribbonLabels.Add("manualCalc", "Manual calculation");
				_ribbonLabels.Add("recalculate", "Recalculate");
				_ribbonLabels.Add("reportsSeperator", "Reports");
				_ribbonLabels.Add("cacheSeperator", "Cache");
				_ribbonLabels.Add("reportRefresh", "Refresh");
				_ribbonLabels.Add("dataConnection", "Change data connection");
				_ribbonLabels.Add("flushRecords", "Flush cached data base records");
				_ribbonLabels.Add("flushAot", "Flush cache application object information");

				_ribbonLabels.Add("helpMenuItem", "Help");
				_ribbonLabels.Add("compatibilityMode", "Compatibility mode");
				_ribbonLabels.Add("freeFormatMenuSeperator", "Free format");
				_ribbonLabels.Add("freeFormatSeperator", "Free format");
				_ribbonLabels.Add("balanceFreeFormatMenuItem", "Balance");
				_ribbonLabels.Add("summaryStructuredMenuItem", "Summary");
				_ribbonLabels.Add("transactionListSeperator", "Transaction list");
				_ribbonLabels.Add("summarisedSeperator", "Summarised");
				_ribbonLabels.Add("refreshRibbon", "Refresh Ribbon");

				_ribbonLabels.Add("mainTable", "Table");
				_ribbonLabels.Add("mainTableInsertSeparator", "Insert only new records");
				_ribbonLabels.Add("mainTableAppend", "Append");
				_ribbonLabels.Add("mainTableUpdateSeparator", "Update existing records");
				_ribbonLabels.Add("mainTableTableColumns", "Table columns");
				_ribbonLabels.Add("mainTableFindReplace", "Find and replace");

				_ribbonLabels.Add("templateDesign", "Templates");
				_ribbonLabels.Add("journalSeperator", "Journals");
				_ribbonLabels.Add("journalMenuItem", "Journals");
				_ribbonLabels.Add("tableSeperator", "Table");
				_ribbonLabels.Add("mainTableAppendMenuItem", "Append");
				_ribbonLabels.Add("mainTableTableColumnsMenuItem", "Table columns");
				_ribbonLabels.Add("mainTableFindReplaceMenuItem", "Find and replace");
				_ribbonLabels.Add("grpReportingOptions", "Report options");
				_ribbonLabels.Add("grpReportingDesign", "Reporting");
				_ribbonLabels.Add("grpUpload", "Upload");
				_ribbonLabels.Add("grpSavedQuery", "Design");
				_ribbonLabels.Add("grpHelp", "Help");
				_ribbonLabels.Add("lblTaskPanes", "Task Panes");
				_ribbonLabels.Add("journal", "Journal");
				_ribbonLabels.Add("about", "About Atlas");
				_ribbonLabels.Add("navigationPane", "Navigation Pane");
				_ribbonLabels.Add("cmdGlobeWebSite", "CyriRen web site");
				_ribbonLabels.Add("cmdOnlineHelp", "Online help");

				_ribbonLabels.Add("batchTask", "Batch tasks");
				_ribbonLabels.Add("batchProcessing", "Batch processing");
			}


			/// <summary>
			/// Writes an Int32 entry count, then each key and value as BinaryWriter length-prefixed
			/// strings; a null value is stored as an empty string. OpenOrCreate does not truncate,
			/// so bytes from a longer earlier file can remain after the new entries, but the reader
			/// stops after the leading count of pairs.
			/// </summary>
			private void SaveRibbonLabels()
			{
				using (var stream = AtlasFile.OpenStream(RibbonLabelFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
				{
					var writer = new BinaryWriter(stream);
					// The count goes first because RestoreRibbonLabels reads exactly that many
					// key/value pairs.
					writer.Write(_ribbonLabels.Count);
					foreach (var label in _ribbonLabels)
					{
						writer.Write(label.Key);
						writer.Write(label.Value ?? string.Empty);
					}
					writer.Flush();
					stream.Close();
				}
			}

			/// <summary>
			/// Reads into a local dictionary and swaps it into _ribbonLabels only after the whole
			/// file has been read, so a truncated or corrupt file never leaves a half-filled set;
			/// any read error falls back to the English defaults. The indexer assignment makes a
			/// repeated key in the file overwrite instead of throwing.
			/// </summary>
			private void RestoreRibbonLabels()
			{
				var fileName = RibbonLabelFilename;
				if (AtlasFile.FileExists(fileName))
				{
					try
					{
						using (var stream = AtlasFile.OpenStream(fileName, FileMode.Open, FileAccess.Read))
						{
							var reader = new BinaryReader(stream);
							var labels = new Dictionary<string, string>();
							var count = reader.ReadInt32();
							for (var i = 0; i < count; i++)
							{
								var key = reader.ReadString();
								labels[key] = reader.ReadString();
							}
							_ribbonLabels = labels;
							stream.Close();
						}
					}
					catch (Exception)
					{
						_ribbonLabels = new Dictionary<string, string>();
						PopulateRibbonLabelsWithEnglishLabels();
					}
				}
				else
				{
					_ribbonLabels = new Dictionary<string, string>();
					PopulateRibbonLabelsWithEnglishLabels();
				}
			}

			/// <summary>
			/// Relative path of a "Ribbon" folder plus the cache file name; the same path is passed
			/// to AtlasFile for both saving and restoring.
			/// </summary>
			private static string RibbonLabelFilename
			{
				get
				{
					return Path.Combine("Ribbon", RIBBON_LABELS_FILENAME);
				}
			}

			#endregion
		#endregion

		#region IRibbonExtensibility 
		/// <summary>
		/// Holds the IRibbonUI handed over in Ribbon_Load; the action callbacks use it to
		/// invalidate controls.
		/// </summary>
		public IRibbonUI AtlasRibbon
			{
				get { return _ribbon; }
				set { _ribbon = value; }
			}

			/// <summary>
			/// Office passes the ribbon id of the host window type. Returning null gives that
			/// window no custom UI; otherwise the XML is read from the embedded resource, whose
			/// name is matched case-insensitively.
			/// </summary>
			public string GetCustomUI(string ribbonID)
			{

				var isShowRibbon = _addIn.IsShowRibbon(ribbonID);
				if (!isShowRibbon)
				{
					return null; //Don't show the ribbon
				}

				return GetResourceText("CyriRen.Atlas40.AIBase.Ribbon.xml");
			}
		#endregion

		#region RibbonCallback 
			/// <summary>
			/// Office's onLoad callback; every later invalidation goes through the reference stored
			/// here.
			/// </summary>
			public void Ribbon_Load(IRibbonUI ribbonUI)
			{
				AtlasRibbon = ribbonUI;
			}

			/// <summary>
			/// Uses the indexer, so a control id absent from _ribbonLabels raises
			/// KeyNotFoundException instead of getting a default caption.
			/// </summary>
			public string Control_GetLabel(IRibbonControl control)
			{
				return _ribbonLabels[control.Id];
			}

			/// <summary>
			/// Returns the Atlas label, in upper case when the host application's major version is 15.
			/// </summary>
			/// <param name="control"></param>
			/// <returns></returns>
			public string AtlasLabel(IRibbonControl control)
			{
				// Release comes from AtlasVersion; the check reads the product major version of
				// the main module of the current process, so upper-casing follows the host
				// executable's version.
				var atlasLabel = String.Format("Atlas {0}",CyriRen.Atlas40.AtlasCommon.AtlasVersion.Release);
			  if (FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule.FileName).ProductMajorPart.Equals(15))
			    return atlasLabel.ToUpper();
				
				return atlasLabel;
			}

			/// <summary>
			/// Unlike captions, a missing id gets an empty string, which is also what every control
			/// gets when the tips were not loaded from the server.
			/// </summary>
			public string Control_GetScreenTip(IRibbonControl control)
			{
				var screenTip = string.Empty;

				if (_ribbonScreenTipLabels.ContainsKey(control.Id))
				{
					screenTip = _ribbonScreenTipLabels[control.Id];
				}

				return screenTip;
			}

			/// <summary>
			/// Computed once and cached. With no license document the value defaults to 1;
			/// otherwise it is the text of the first LicenseCapabilities element converted through
			/// Int16, so "2" gives 2. Other callbacks compare the result with 1.
			/// </summary>
			public int Control_RuntimeClientLic()
			{
				if (_atlasLicCapability == null)
				{
					var nodeText = "1";
					var doc = GetLicense();
					if (doc != null)
					{
						nodeText = doc.GetElementsByTagName("LicenseCapabilities")[0].InnerText;
					}
					_atlasLicCapability = Convert.ToInt16(nodeText);
				}

				return _atlasLicCapability.Value;
			}

			/// <summary>
			/// Get license for the ribbons controls button disabled
			/// </summary>
			/// <returns></returns>
			private XmlDocument GetLicense()
			{
				// Null whenever the add-in is not logged in, which the license callbacks turn into
				// their default answers.
				XmlDocument doc = null;

				if (GetIsLoggedOn())
				{
					var client = GetClient();

					// A server license is parsed from its LicenseDoc XML text; a null license
					// leads to reading the local license file instead.
					var license = client.GetLicense();
					if (license == null)
					{
						//not logged on or wrong server and port. use local license
						doc = LicUtil.GetLicenseFile();
						LicUtil.SaveDate(false);
					}
					else
					{
						doc = new XmlDocument();
						doc.LoadXml(license.LicenseDoc);

					}
				}

				return doc;
			}

			/// <summary>
			/// Cached result: true by default, false when there is no license document, and false
			/// when the capability text is "2" and the host is not Excel. Examples: capability "2"
			/// in Word gives false, "2" in Excel gives true, and "1" in any host gives true.
			/// </summary>
			public bool Control_ExcelClientLic()
			{
				if (_isExcelOnly == null)
				{
					_isExcelOnly = true;
					var doc = GetLicense();
					if (doc != null)
					{
						var capabilityValue = doc.GetElementsByTagName("LicenseCapabilities")[0].InnerText;
						if (capabilityValue.Equals("2") && _addIn.HostApplicationType != HostAppType.Excel)
						{
							_isExcelOnly = false;
						}
					}
					else
					{
						_isExcelOnly = false;
					}
				}

				return _isExcelOnly.Value;
			}

			/// <summary>
			/// Creates the task-pane controls on first use, flips the pane's visibility, clears
			/// _aucActive when the pane ends up hidden, and then refreshes the pane.
			/// </summary>
			public void TaskPaneToggle_OnAction(IRibbonControl control)
			{
				if (_addIn.Ctp == null)
					_addIn.InitControls(null);
				_addIn.SetIsTaskPaneVisible(_addIn.Ctp, !_addIn.GetIsTaskPaneVisible(_addIn.Ctp));
				// Visibility is read again after setting it, so the cleanup follows the resulting
				// state rather than the requested one.
				if (!_addIn.GetIsTaskPaneVisible(_addIn.Ctp))
					_addIn._aucActive = null;
				_addIn.RefreshCtp();
			}

			/// <summary>
			/// Ignores isPressed: a click always selects designer mode, then the whole ribbon is
			/// invalidated so every toggle re-reads its pressed state.
			/// </summary>
			public void DesignerMode_OnAction(IRibbonControl control, bool isPressed)
			{
				_addIn.Mode = AddInMode.Designer;
				AtlasRibbon.Invalidate();
			}

			public bool DesignerMode_GetPressed(IRibbonControl control)
			{
				return _addIn.Mode == AddInMode.Designer;
			}

			public void ContextMode_OnAction(IRibbonControl control, bool isPressed)
			{
				// Unpressing the context toggle falls back to designer mode, so a mode is always
				// set.
				_addIn.Mode = isPressed ? AddInMode.Context : AddInMode.Designer;
				AtlasRibbon.Invalidate();
			}

			public bool ContextMode_GetPressed(IRibbonControl control)
			{
				return _addIn.Mode == AddInMode.Context;
			}

			public void UploadMode_OnAction(IRibbonControl control, bool isPressed)
			{
				// Like designer mode, this always selects upload mode regardless of isPressed.
				_addIn.Mode = AddInMode.Upload;
				AtlasRibbon.Invalidate();
			}

			public bool UploadMode_GetPressed(IRibbonControl control)
			{
				return _addIn.Mode == AddInMode.Upload;
			}


			public bool AddFields_GetEnabled(IRibbonControl control)
			{
				// Only Word and PowerPoint hosts enable field insertion.
				return _addIn.HostApplicationType == HostAppType.Word || _addIn.HostApplicationType == HostAppType.PowerPoint;
			}

			public void AddFields_OnAction(IRibbonControl control)
			{
				_addIn.AddFields();
			}


			public void AddProperties_OnAction(IRibbonControl control)
			{
				_addIn.ShowAIControlProperties();
			}


			/// <summary>
			/// The toggle state drives the navigator; NavigationPane_GetPressed reads the actual
			/// pane visibility back.
			/// </summary>
			public void NavigationPane_OnAction(IRibbonControl control, bool isPressed)
			{
				if (isPressed)
				{
					_addIn.ShowNavigator();
				}
				else
				{
					_addIn.HideNavigator();
				}
			}

			public bool NavigationPane_GetPressed(IRibbonControl control)
			{
				return _addIn.IsNavigatorPaneVisible();
			}

			public bool NavigationPane_GetEnabled(IRibbonControl control)
			{
				// Disabled in Visio, when logged out, or when Control_ExcelClientLic is false;
				// that last check reuses the cached license answer.
				return _addIn.HostApplicationType != HostAppType.Visio && GetIsLoggedOn() && Control_ExcelClientLic();
			}

			public bool SettingsMenu_GetVisible(IRibbonControl control)
			{
				return _addIn.HostApplicationType == HostAppType.Excel;
			}

		#region COMPATIBILITY_MODE 
			/// <summary>
			/// Stores the toggle state directly on the add-in; the getter below reads it back.
			/// </summary>
			public void CompatibilityMode_OnAction(IRibbonControl control, bool isPressed)
			{
				if (isPressed)
				{
					_addIn.IsCompatibilityMode = true;
				}
				else
				{
					_addIn.IsCompatibilityMode = false;
				}
			}

			public bool CompatibilityMode_GetPressed(IRibbonControl control)
			{
				return _addIn.IsCompatibilityMode;
			}

			public bool CompatibilityMode_GetVisible(IRibbonControl control)
			{
				//visible only in Excel
				return _addIn.HostApplicationType == HostAppType.Excel;
			}
		#endregion

			/// <summary>
			/// Wraps AddInBase.Client so that any exception becomes null. The constructor passes
			/// false so no log-on is required, while GetLicense uses the default of true.
			/// </summary>
			private ClientServiceResilientProxy GetClient(bool loginRequired = true)
			{
				try
				{
					return AddInBase.Client(loginRequired);
				}
				catch
				{
					return null;
				}
			}

		#region Atlas

			/// <summary>
			/// Opens the fixed address through the shell's default handler.
			/// </summary>
			public void GlobeWebSite_OnAction(IRibbonControl control)
			{
				Process.Start("http://www.cyriren.example");
			}

			public void OnlineHelp_OnAction(IRibbonControl control)
				{
						Process.Start("http://support.cyriren.example/home/");
				}

			/// <summary>
			/// Clearing the three cached license values before Invalidate makes the enabled
			/// callbacks that Office calls next run GetLicense again. The task pane is hidden when
			/// the user is logged out or Control_ExcelClientLic is false.
			/// </summary>
			public void RefreshRibbon_OnAction(IRibbonControl control)
			{
				_atlasLicCapability = null;
				_isExcelOnly = null;
				_atlasDisableUpload = null;
				AtlasRibbon.Invalidate();
				//if user not logged on or not the correct license type close Ctp		
				if (!GetIsLoggedOn() || !Control_ExcelClientLic())
				{
					_addIn.SetIsTaskPaneVisible(_addIn.Ctp, false);
				}
			}

			/// <summary>
			/// Overload for calls from code rather than from Office. It does not clear the license
			/// caches, so enablement is recomputed from the cached answers, and it does nothing
			/// when the ribbon has not loaded yet.
			/// </summary>
			public void RefreshRibbon_OnAction()
			{
				if (AtlasRibbon != null)
				{
					AtlasRibbon.Invalidate();
					//if user not logged on or not the correct license type close Ctp		
					if (!GetIsLoggedOn() || !Control_ExcelClientLic())
					{
						if (_addIn != null && _addIn.Ctp != null)
						{
							_addIn.SetIsTaskPaneVisible(_addIn.Ctp, false);
						}
					}
				}
			}
		#endregion
		
			public void About_OnAction(IRibbonControl control)
			{
				_addIn.ShowDocumentation();
			}
				
			/// <summary>
			/// Each handler of this kind opens the query designer for one query type, then
			/// invalidates the mode dropdown so it shows the add-in's current mode.
			/// </summary>
			public void CacheMenuItem_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.DB_Cache);
				InvalidateAtlasModes();
			}

			public void ReportRanking_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.ReportRanking);
				InvalidateAtlasModes();
			}

			public void Label_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.Label);
				InvalidateAtlasModes();
			}

			public void Property_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.Property);
				InvalidateAtlasModes();
			}

			public void Balance_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.Balance);
				InvalidateAtlasModes();
			}

			public void Field_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.FieldNode);
				InvalidateAtlasModes();
			}

			public void Lookup_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.LookupNode);
				InvalidateAtlasModes();
			}

			public void List_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.ReportList);
				InvalidateAtlasModes();
			}

			public void Summary_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.ReportSummary);
				InvalidateAtlasModes();
			}

			public void Matrix_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.ReportCrosstab);
				InvalidateAtlasModes();
			}

			public void PivotTable_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.ReportPivot);
				InvalidateAtlasModes();
			}

			public bool PivotTable_GetEnabled(IRibbonControl control)
			{
				return _addIn.HostApplicationType == HostAppType.Excel;
			}

			public void ViewTransaction_OnAction(IRibbonControl control)
			{
				_addIn.ShowDrillDown();
			}

			/// <summary>
			/// Always enabled, whatever the log-on or license state.
			/// </summary>
			public bool DrillDown_GetEnabled(IRibbonControl control)
			{
				return true;
			}
			
			public void SessionDate_OnAction(IRibbonControl control)
			{
				_addIn.ShowSystemDate();
			}

			public void DataConnection_OnAction(IRibbonControl control)
			{
				_addIn.DataConnectionsShow();
			}

			/// <summary>
			/// Only a press changes the setting: automatic when the pressed control is
			/// "automaticCalc", manual otherwise. Both controls are invalidated afterwards so the
			/// pair behaves like radio buttons, even when a press is undone.
			/// </summary>
			public void CalcMode_OnAction(IRibbonControl control, bool isPressed)
			{
				if (isPressed)
				{
					_addIn.SetAutoCalculate(control.Id == "automaticCalc", _addIn.HostApplicationType);
				}
				AtlasRibbon.InvalidateControl("automaticCalc");
				AtlasRibbon.InvalidateControl("manualCalc");
			}

			public bool CalcMode_GetPressed(IRibbonControl control)
			{
				// Example: with automatic calculation on, "automaticCalc" compares true with true
				// and shows pressed, while "manualCalc" compares true with false and does not.
				return _addIn.IsAutoCalculate(_addIn.HostApplicationType) == control.Id.Equals("automaticCalc");
			}

			public void Recalculate_OnAction(IRibbonControl control)
			{
				// Runs only when the add-in reports the application ready, otherwise the click
				// does nothing; the two handlers below use the same guard.
				if (_addIn.IsApplicationReady())
				{
					_addIn.Refresh();
				}
			}

			public void ReportRefresh_OnAction(IRibbonControl control)
			{
				if (_addIn.IsApplicationReady())
				{
					_addIn.ReportRefreshAll();
				}
			}
			public void ReportDataConnectionChange_OnAction(IRibbonControl control)
			{
				if (_addIn.IsApplicationReady())
				{
					_addIn.ReportDataConnectionChange();
				}
			}
			/// <summary>
			/// Upload and append both open the designer for the GL_Upload query type.
			/// </summary>
			public void MainTableUpload_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.GL_Upload);
				InvalidateAtlasModes();
			}

			public void MainTableAppend_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.GL_Upload);
				InvalidateAtlasModes();
			}

			public void MainTableTableColumns_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.GL_TableUpdate);
				InvalidateAtlasModes();
			}

			public void MainTableFindReplace_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.GL_TableReplace);
				InvalidateAtlasModes();
			}

			public void JournalUpload_OnAction(IRibbonControl control)
			{
				_addIn.ShowAtlasQueryDesigner(QueryType.GL_Journal);
				InvalidateAtlasModes();
			}

			/// <summary>
			/// Opens the batch designer in designer mode and the batch runtime in any other mode;
			/// the mode dropdown is invalidated even when _addIn is null.
			/// </summary>
			public void Batch_OnAction(IRibbonControl control)
			{
				if (_addIn != null)
				{
					if (_addIn.Mode == AddInMode.Designer)
					{
						_addIn.ShowBatchDesigner();
					}
					else
					{
						_addIn.ShowBatchRuntime();
					}
				}

				InvalidateAtlasModes();
			}

			/// <summary>
			/// Shared enabled rule: logged in and Control_ExcelClientLic true.
			/// </summary>
			public bool Control_GetEnabled(IRibbonControl control)
			{
				return GetIsLoggedOn() && Control_ExcelClientLic();
			}

			private bool GetIsLoggedOn()
			{
				return _addIn.IsLoggedIn;
			}

			/// <summary>
			/// True only when the capability value is not 1 and Control_GetEnabled holds. For
			/// example, capability 2 while logged in with Control_ExcelClientLic true gives true,
			/// and capability 1 always gives false.
			/// </summary>
			public bool Control_GetEnabled_LicCap(IRibbonControl control)
			{
				var licCapability = false;
				if (Control_RuntimeClientLic() != 1)
				{
					licCapability = true;
				}
				if (Control_GetEnabled(control))
				{
					return licCapability;
				}
				else
				{
					return false;
				}
			}

			/// <summary>
			/// Enabled when the license does not disable upload and Control_GetEnabled_LicCap
			/// holds, so capability 1 keeps it off.
			/// </summary>
			public bool Control_GetEnabled_UploadTemplate(IRibbonControl control)
			{
				var disable = Control_DisableUpload();
				return !disable && Control_GetEnabled_LicCap(control);
			}

			/// <summary>
			/// With upload allowed, capability 1 makes the result depend on containUploadTemplate,
			/// any other capability starts from true, and log-on and Control_ExcelClientLic must
			/// hold either way. Example: capability 1, logged in, with an upload template gives
			/// true; the same without a template gives false; upload disabled gives false
			/// regardless.
			/// </summary>
			public bool Control_GetEnabled_Upload(IRibbonControl control)
			{
				var result = true;
				var uploadDisabled = Control_DisableUpload();

				if (!uploadDisabled)
				{
					if (Control_RuntimeClientLic() == 1)
					{
						result = _addIn.containUploadTemplate();
					}

					//if not logged on disable the button 
					result = Control_GetEnabled(control) && result;
				}
				else
				{
					result = false;
				}

				return result;
			}

			/// <summary>
			/// Same answer as Control_GetEnabled unless the license disables upload, in which case
			/// it is false.
			/// </summary>
			public bool Control_GetEnabled_Batch(IRibbonControl control)
			{
				var result = true;
				var uploadDisabled = Control_DisableUpload();

				if (!uploadDisabled)
				{
					//if not logged on disable the button.eg batch only 
					result = Control_GetEnabled(control);
				}
				else
				{
					result = false;
				}

				return result;
			}

			/// <summary>
			/// Cached. Defaults to true, meaning disabled, when there is no license document;
			/// otherwise the first DisableUpload element is parsed with bool.Parse, which accepts
			/// "true" or "false" in any letter case and throws on other text.
			/// </summary>
			public bool Control_DisableUpload()
			{
				if (_atlasDisableUpload == null)
				{
					var doc = GetLicense();
					var disableUpload = true;
					if (doc != null)
					{
						disableUpload = bool.Parse(doc.GetElementsByTagName("DisableUpload")[0].InnerText);
					}

					_atlasDisableUpload = disableUpload;
				}
				return _atlasDisableUpload.Value;
			}

			/// <summary>
			/// Both icon getters forward the control id to the add-in, which chooses the image.
			/// </summary>
			public IPictureDisp GetAtlasIcon(IRibbonControl control)
			{
				return _addIn.GetAtlasIcon(control.Id);
			}

			public IPictureDisp GetAtlasDesignIcon(IRibbonControl control)
			{
				return _addIn.GetAtlasDesignIcon(control.Id);
			}

			/// <summary>
			/// Each design handler opens a design query or template window for the current host
			/// application type.
			/// </summary>
			public void DesignBalance_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_Balance(_addIn.HostApplicationType);
				}
			}

			public void DesignField_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_Table(_addIn.HostApplicationType);
				}
			}

			public void DesignLookup_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_Lookup(_addIn.HostApplicationType);
				}
			}

			public void DesignList_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_ReportList(_addIn.HostApplicationType);
				}
			}

			public void DesignSummary_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_ReportSummary(_addIn.HostApplicationType);
				}
			}

			public void DesignMatrix_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_ReportCrossTab(_addIn.HostApplicationType);
				}
			}

			public void DesignPivotTable_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignQuery_ReportPivot(_addIn.HostApplicationType);
				}
			}

			public void DesignJournal_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignTemplate_Journals(_addIn.HostApplicationType);
				}
			}

			public void DesignAppend_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignTemplate_TableInsert(_addIn.HostApplicationType);
				}
			}

			public void DesignTableColumns_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignTemplate_TableUpdate(_addIn.HostApplicationType);
				}
			}

			public void DesignFindReplace_OnAction(IRibbonControl control)
			{
				{
					_addIn.ShowDesignTemplate_TableReplace(_addIn.HostApplicationType);
				}
			}

			/// <summary>
			/// Any mode other than designer, including upload, shows as the context item.
			/// </summary>
			public int Control_GetSelectedMode(IRibbonControl control)
			{
				return _addIn.Mode == AddInMode.Designer ? MODE_DESIGNER : MODE_CONTEXT;
			}

			/// <summary>
			/// An index other than 0 or 1 leaves the mode unchanged; the dropdown is refreshed in
			/// every case.
			/// </summary>
			public void Mode_OnAction(IRibbonControl control, string selectedId, int selectedIndex)
			{
				if (selectedIndex == MODE_DESIGNER)
				{
					_addIn.Mode = AddInMode.Designer;
				}
				else if (selectedIndex == MODE_CONTEXT)
				{
					_addIn.Mode = AddInMode.Context;
				}

				InvalidateAtlasModes();
			}

			/// <summary>
			/// Looks up the item's dictionary key by index, so index 0 shows the "designerMode"
			/// caption and index 1 the "contextMode" caption.
			/// </summary>
			public string Mode_ItemLabel(IRibbonControl control, int index)
			{
				return _ribbonLabels[_addinModes[index]];
			}

			/// <summary>
			/// One item per entry of _addinModes, currently two.
			/// </summary>
			public int Mode_ItemCount(IRibbonControl control)
			{
				return _addinModes.Length;
			}

			/// <summary>
			/// Loads and returns the text of a resource contained in
			/// this application.
			/// </summary>
			private static string GetResourceText(string resourceName)
			{
				// Scans the manifest resource names for a case-insensitive match and returns that
				// resource's full text; if none matches, the result is null, which GetCustomUI
				// passes to Office as no custom UI.
				var asm = Assembly.GetExecutingAssembly();
				var manifestResourceNames = asm.GetManifestResourceNames();
				for (var i = 0; i < manifestResourceNames.Length; i++)
				{
					if (string.Compare(resourceName, manifestResourceNames[i],
							StringComparison.OrdinalIgnoreCase) == 0)
					{

						using (var resourceReader = new StreamReader(
							asm.GetManifestResourceStream(manifestResourceNames[i])))
						{

							if (resourceReader != null)
							{
								return resourceReader.ReadToEnd();
							}
						}
					}
				}
				return null;
			}
		#endregion
	}
}
