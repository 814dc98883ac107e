/*
 * Plain data item for sample lists, holding selection, enabled state and text.
 */
namespace CyriRen.Atlas6.CommonClient.Common.Sample
{
    public class SampleItem
    {
        public bool IsSelected { get; set; }
        public bool IsEnabled { get; set; }
        public string Content { get; set; }
    }
}
