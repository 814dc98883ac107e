/*
 * Supplies the WPF resource key that identifies the split button style; each call creates a new
 * key that compares equal to the others.
 */
using System.Windows;

namespace CyriRen.Atlas40.AtlasCommonClient.WPF.SplitButton
{
    public class SplitButtonResources
    {
        public static ComponentResourceKey VistaSplitButtonStyleKey
        {
            get { return new ComponentResourceKey(typeof(SplitButtonResources), "vistaSplitButtonStyle"); }
        } 
    }
}
