/*
 * A Telerik RadTransitionControl preset to fade between contents over 0.2 seconds.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;
using System;

namespace CyriRen.Atlas6.Controls.Common.Controls2
{
    public class TransitionContentControl : RadTransitionControl
    {
        public TransitionContentControl()
        {
            Transition = new FadeTransition();
            Duration = TimeSpan.FromSeconds(0.2);
        }
    }
}
