/*
 * Stores a CommandModel on an element as the attached property "Command". Setting it calls
 * OnCommandInvalidated, which adds a CommandBinding that links the model's command to its execute
 * and can-execute handlers. It then asks WPF to re-check whether commands are enabled.
 */
namespace CyriRen.Atlas40.AtlasCommon.UserInterface
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Exposes a dependency property for binding CommandModel to CommandNodes.    
    /// </summary>
    public static class CreateCommandBinding
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command", typeof(CommandModel), typeof(CreateCommandBinding),
                new PropertyMetadata(OnCommandInvalidated));

        public static CommandModel GetCommand(DependencyObject sender)
        {
            return (CommandModel)sender.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject sender, CommandModel command)
        {
            sender.SetValue(CommandProperty, command);
        }

        private static void OnCommandInvalidated(DependencyObject dependencyObject,
                                                 DependencyPropertyChangedEventArgs e)
        {
            // The property must be set on a UIElement, since any other DependencyObject makes this
            // cast throw.
            var element = (UIElement)dependencyObject;
            var commandModel = e.NewValue as CommandModel;

            // A null or cleared value adds no binding.
            if (commandModel != null)
                element.CommandBindings.Add(new CommandBinding(commandModel.Command, commandModel.OnExecute, commandModel.OnQueryEnabled));

            // Makes WPF re-run CanExecute so the new binding's enabled state shows right away.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
