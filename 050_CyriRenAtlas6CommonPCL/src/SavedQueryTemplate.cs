/*
 * A saved query template, holding an id, display name, path and an untyped Reference object, all
 * of them settable.
 */
namespace CyriRen.Atlas6.Common.PCL
{
    public class SavedQueryTemplate
    {
        public string Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Path
        {
            get;
            set;
        }

        public object Reference
        {
            get;
            set;
        }

        /// <summary>
        /// Returns Name, so the template shows as its name wherever it is turned into text; a null
        /// Name gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
