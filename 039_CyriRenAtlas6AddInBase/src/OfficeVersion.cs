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
        Office2013
    }
    
}
