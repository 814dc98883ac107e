/*
 * Pairs an action with a predicate that takes the same argument, so a node can build a command
 * bound to itself.
 */
using System;
namespace CyriRen.Atlas6.Controls.MVM.Inspectors.Style
{
    public class CommandAction<T>
    {
        public Action<T> Execute { get; set; }

        public Func<T, bool> CanExecute { get; set; }

        public CommandAction(Action<T> execute, Func<T, bool> canExecute)
        {
            Execute = execute;
            CanExecute = canExecute;
        }
    }
}
