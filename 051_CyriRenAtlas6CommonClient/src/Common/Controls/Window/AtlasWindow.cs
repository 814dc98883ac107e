/*
 * Base window with its own default style key, so its template comes from a theme style for
 * AtlasWindow. It wires the system close and minimize commands to real actions, and it exposes a
 * minimize-button visibility that starts Collapsed.
 */
using System.Windows;
using System.Windows.Input;

namespace CyriRen.Atlas6.CommonClient.Common.Controls.Window
{
    public class AtlasWindow : System.Windows.Window
    {
        public static readonly DependencyProperty MinimizeButtonVisibilityProperty;

        static AtlasWindow()
        {
            MinimizeButtonVisibilityProperty =
                DependencyProperty.Register("MinimizeButtonVisibility", typeof(Visibility), typeof(AtlasWindow),
                    new PropertyMetadata(Visibility.Collapsed));

            // Without this override the window would keep using the plain Window style instead of
            // the AtlasWindow theme style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AtlasWindow),
                new FrameworkPropertyMetadata(typeof(AtlasWindow)));
        }

        public AtlasWindow()
        {
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
                (a, c) => { Close(); }));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
                (a, c) => { WindowState = WindowState.Minimized; }));
            // The maximize command is only marked handled; the window state is not changed.
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
                (sender, e) => { e.Handled = true; }));
        }

        public Visibility MinimizeButtonVisibility
        {
            get { return (Visibility) GetValue(MinimizeButtonVisibilityProperty); }
            set { SetValue(MinimizeButtonVisibilityProperty, value); }
        }
    }
}
