/*
 * Defines small data holders. ControlEntry pairs a document page with an id, carries loose
 * Details, and compares two entries by both strings. InsertFileContent and InsertRtfContent wrap a
 * file or a name as IInsertContent values.
 */
using System;

namespace CyriRen.Atlas6.Controls.MVM
{
    public class ControlEntry
    {
        public String Id { get; set; }

        /* document order of entry */
        public String DocumentPage { get; set; }

        public ControlEntry(String documentPage, String id )
        {            
            this.DocumentPage = documentPage;
            this.Id = id;
        }

        /* compare if same key and document order */
        public bool IsEqual(ControlEntry other)
        {
            // Uses case-sensitive String.Equals on both strings. A null DocumentPage or Id on this
            // instance, or a null other, throws a NullReferenceException; a null string on other
            // just compares unequal.
            return this.DocumentPage.Equals(other.DocumentPage) && this.Id.Equals(other.Id);
        }

        public Object Details { get; set; }
    }

    public class InsertFileContent : IInsertContent
    {
        public System.IO.FileInfo File { get; set; }

        public InsertFileContent(System.IO.FileInfo file)
        {
            this.File = file;
        }
    }

    public class InsertRtfContent : IInsertContent
    {
        public string Name { get; set; }

        public InsertRtfContent(string name)
        {
            this.Name = name;
        }
    }
}
