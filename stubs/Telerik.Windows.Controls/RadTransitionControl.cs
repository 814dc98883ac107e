// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): a content control that plays its
// transition whenever its content changes.
using System;
using System.Windows.Controls;
using Telerik.Windows.Controls.TransitionEffects;

namespace Telerik.Windows.Controls
{
    public class RadTransitionControl : ContentControl
    {
        public TransitionProvider Transition { get; set; }

        public TimeSpan Duration { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (Transition != null)
                Transition.Play(this, Duration);
        }
    }
}
