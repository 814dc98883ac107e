namespace CyriRen.Atlas40.AtlasCommon.UserInterface
{
    using System.Windows.Input;

    /// <summary>
    /// A command with its display text: the routed command buttons and menu items bind to, and
    /// the handlers that CreateCommandBinding attaches to the element that hosts it.
    /// </summary>
    public abstract class CommandModel
    {
        private readonly RoutedUICommand _routedCommand;

        protected CommandModel(string text)
        {
            _routedCommand = new RoutedUICommand(text, text, typeof(CommandModel));
        }

        protected CommandModel()
        {
            _routedCommand = new RoutedUICommand();
        }

        public RoutedUICommand Command
        {
            get { return _routedCommand; }
        }

        /// <summary>
        /// Enabled unless a command says otherwise.
        /// </summary>
        public virtual void OnQueryEnabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        public abstract void OnExecute(object sender, ExecutedRoutedEventArgs e);
    }
}
