using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.IO;

namespace CyriRen.Atlas6.Atlas5Upgrade.MVM
{
    /// <summary>
    /// Base class for wordprocessingDocument and spreadsheetDocument
    /// to deal with custom xml manipulation
    /// 
    /// For whatever reason, the library didn't provide consistent way to treat
    /// common interface. So, this class is doing that.
    /// </summary>
    public abstract class DocPartBase
    {
        /// <summary>
        /// Returns a list snapshot, so callers can delete parts while iterating the result.
        /// </summary>
        public abstract List<CustomXmlPart> GetCustomXmlParts();

        protected abstract CustomXmlPart AddNewCustomXmlPart();
        public abstract void DeleteCustomXmlPart(CustomXmlPart part5);

        /// <summary>
        /// Common function for document to add custom xml part
        /// As the implementation is similar, thus it's in single
        /// function rather than overriden by the derived class
        /// </summary>
        /// <param name="xml"></param>
        public void AddCustomXmlPart(string xml)
        {
            // Each call adds a new part; existing parts with the same content are not replaced.
            var part6 = AddNewCustomXmlPart();
            using (StreamWriter ts = new StreamWriter(part6.GetStream()))
            {
                // there is '<?xml version="1.0" encoding="utf-16"?>' on generated custom xml
                // I'm not sure where the hell is it coming from, since there is no such thing
                // written on the listing of custom xml. If CustomXmlPart doesn't contain 
                // <?xml> tag then it doesn't work on excel. This is my hack for that
                ts.Write(xml.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty));
                // Close flushes the writer before the part stream is released; the using block
                // would also do this.
                ts.Close();
            }
        }

        /// <summary>
        /// Only Excel documents support pivot lookups; other derived types throw
        /// NotSupportedException.
        /// </summary>
        public virtual string GetPivotObjectName(string pivotTitle)
        {
            throw new System.NotSupportedException();
        }

        public virtual void UnhidePivotObjectPage(string pivotTitle)
        {
            throw new System.NotSupportedException();
        }
    }
}
