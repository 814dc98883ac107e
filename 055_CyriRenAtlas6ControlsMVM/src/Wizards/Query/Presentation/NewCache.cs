/*
 * Cache presentation type with no settings beyond its base class.
 */
namespace CyriRen.Atlas6.Controls.MVM.Wizards.Query.Presentation
{
    public class NewCache : NewPresentationBase
    {
        public NewCache()
        {
        }
    }
}
