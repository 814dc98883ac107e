/*
 * Holds a hyperlink's label and URL. Only the shared Empty value has IsEmpty true; default and
 * newly built values leave _isEmpty false.
 */
namespace CyriRen.Atlas6.Common.PCL
{
  public struct HyperlinkData
  {
    private bool _isEmpty;

    public static HyperlinkData Empty = new HyperlinkData { _isEmpty = true };

    public string Label { get; set; }
    public string Url { get; set; }

    public bool IsEmpty
    {
      get { return _isEmpty; }
    }

  }
}
