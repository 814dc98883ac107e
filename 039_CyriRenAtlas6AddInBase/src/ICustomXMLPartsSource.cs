namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// Object, which can save its data into a CustomXMLParts collection (<see cref="Microsoft.Office.Core.CustomXMLParts"/>) in an Excel worksheet
    /// </summary>
    public interface ICustomXMLPartsSource
    {
        /// <summary>
        /// Converts the object into XML to save in a CustomXMLParts collection (<see cref="Microsoft.Office.Core.CustomXMLParts"/>) in an Excel worksheet
        /// </summary>
        Microsoft.Office.Core.CustomXMLParts GetCustomXMLParts();
    }
}
