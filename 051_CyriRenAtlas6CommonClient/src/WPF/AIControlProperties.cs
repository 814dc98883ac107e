/*
 * Carries a control's name between AI control publishers and their listeners.
 */
namespace CyriRen.Atlas6.CommonClient.WPF
{
    public class AIControlProperties
    {
	    public string ControlName { get; set; }
    }
}
