// Stand-in for Telerik UI for WPF transitions (Telerik.Windows.Controls.TransitionEffects): a
// transition fades the control in over the given time.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Telerik.Windows.Controls.TransitionEffects
{
    public abstract class TransitionProvider
    {
        public abstract void Play(UIElement target, TimeSpan duration);
    }

    public class FadeTransition : TransitionProvider
    {
        public override void Play(UIElement target, TimeSpan duration)
        {
            target.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, 1.0, new Duration(duration)));
        }
    }
}
