/*
 * Provides a WPF control that runs a bindable command when it is pressed with the mouse, since a
 * plain Control has no Command property. Command and CommandParameter are dependency properties,
 * so they can be set through bindings or styles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyriRen.Atlas40.UserControlsWPF.Common { 
    public class CommandControl : Control
    {
        public const string CommandPropertyName = "Command";
        public const string CommandParameterPropertyName = "CommandParameter";

        public CommandControl() {
            // Any mouse button triggers this handler. The command runs only when it is set and
            // CanExecute accepts the current parameter. MouseDown bubbles, so a child that marks
            // it handled keeps this handler from running.
            MouseDown += (c, d) =>
            {
                if (Command != null && Command.CanExecute(CommandParameter)) 
                {
                    Command.Execute(CommandParameter);
                }
            };
        }

        /// <summary>
        /// Defaults to null, in which case presses do nothing.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(CommandPropertyName, typeof(ICommand), typeof(CommandControl), new UIPropertyMetadata(null));
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }
        /// <summary>
        /// Passed unchanged to both CanExecute and Execute, and null by default.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(CommandParameterPropertyName, typeof(Object), typeof(CommandControl), new UIPropertyMetadata(null));
        public Object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }
            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        void CommandControl_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
