// Stand-in for ActionCommand of Microsoft.Expression.Interactivity (Blend SDK, not served by NuGet), written for
// this project from its callers: a command that always can execute and hands its parameter to an action.
using System;
using System.Windows.Input;

namespace Microsoft.Expression.Interactivity.Core
{
    public sealed class ActionCommand : ICommand
    {
        private readonly Action<object> action_;

        public ActionCommand(Action<object> action)
        {
            action_ = action;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action_?.Invoke(parameter);
    }
}
