/*
 * Declares the shape shared by query output fields: a read-only Name and DisplayLabel, settable
 * custom labels, style properties, a read-only numeric flag, and a settable list of context
 * Dataview queries.
 */
using CyriRen.Atlas6.Common.PCL.PresentationLayer;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using System.Collections.Generic;

namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query
{
    public interface IOutputField
    {
        string Name { get; }
        string DisplayLabel { get; }

        string CustomDisplayLabel { get; set; }
        string CustomLabel { get; set; }

        StyleFieldProperties StyleProperties { get; set; }
        bool IsNumeric { get;  }

        List<Dataview> ContextQueries { get; set; }
    }
}
