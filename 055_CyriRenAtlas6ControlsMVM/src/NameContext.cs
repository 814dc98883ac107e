/*
 * Pairs a name with the dataviews that give it context; the list starts empty, and ToString
 * returns the name, so anything displaying the object shows it.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class NameContext
    {
        public string Name { get; set; }

        public List<Dataview> ContextQueries { get; set; }

        public NameContext(string name)
        {
            Name = name;
            ContextQueries = new List<Dataview>();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
