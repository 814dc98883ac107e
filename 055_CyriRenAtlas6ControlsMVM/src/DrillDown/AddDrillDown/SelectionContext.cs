/*
 * Wraps a selection's ContextInfo and works out which add-drill-down contexts it offers. When a
 * query is present they come from the query; otherwise they are built from the selected names.
 * BuildAvailableContext splits the result into main-menu and sub-menu lists.
 */
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM.DrillDown.AddDrillDown
{
    public class SelectionContext
    {
        public SelectionContext(ContextInfo info)
        {
            Info = info;
        }
        public ContextInfo Info { get; set; }
        ClientQuery Query { get { return Info.Query; } }
        /// <summary>
        /// True with a query or at least one name. Info must be set, since both checks read it.
        /// </summary>
        public bool CanAddDrillDown { get { return Query != null || Info.Names.Any(); } }

        public void BuildAvailableContext(out List<AddDrillDownContext> mainContextList, out List<AddDrillDownContext> subContextList)
        {
            // The query is used only when HasQuery is set and Query is non-null. For example, 3
            // query contexts give 1 main entry and 2 sub entries.
            if (Info.HasQuery && Query != null)
            {
                var queryContexts = AddDrillDownContext.BuildQueryAddContexts(Query).ToArray();
                {
                    // the first context goes to the main menu, the rest to the sub menu
                    mainContextList = queryContexts.Take(1).ToList();
                    subContextList = queryContexts.Skip(1).ToList();
                }
            }
            else if (Info.Names.Any())
            {
                var nameContexts = AddDrillDownContext.BuildNameContexts(Info.Names).ToArray();
                {
                    // all available context for selected numerals
                    mainContextList = nameContexts.ToList();
                    subContextList = new List<AddDrillDownContext>();
                }
            }
            else
            {
                // Every branch assigns both out lists, here empty ones, so callers receive lists
                // and not null.
                mainContextList = new List<AddDrillDownContext>();
                subContextList = new List<AddDrillDownContext>();
            }
        }

        public bool GetIsFormulaDrillDown(IAtlasController atlas)
        {
            // Requires a query presented as FormulaPresentation and the controller state flag.
            // Thanks to short-circuiting, atlas is read only when the first two conditions hold.
            return Query != null && 
                   Query.GetPresentationType() == typeof(FormulaPresentation) &&
                   atlas.State.IsUseFormulaAddDrillDown;
        }
    }
}
