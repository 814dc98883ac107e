namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// Versions of the host Office application the add-in distinguishes; new members append at the
    /// end.
    /// </summary>
    public enum OfficeVersion
    {
        Office2007,
        Office2010,
        Office2013,
        // The host-named forms the Excel and Word document factories use.
        Excel2007 = Office2007,
        Excel2010 = Office2010,
        Excel2013 = Office2013,
        Word2007 = Office2007,
        Word2010 = Office2010,
        Word2013 = Office2013,
        // Word's drill-down window owner tells Word 2003 apart.
        Word2003
    }
    
}
