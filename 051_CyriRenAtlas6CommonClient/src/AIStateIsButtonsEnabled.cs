/*
 * Delegate for callbacks that take one boolean enabled flag.
 */
namespace CyriRen.Atlas6.CommonClient
{
	public delegate void AIStateIsButtonsEnabled(bool isEnabled);
}
