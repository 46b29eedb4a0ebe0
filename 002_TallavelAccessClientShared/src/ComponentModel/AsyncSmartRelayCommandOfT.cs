/*
 * Generic async relay command that accepts only a parameter of type T. Enablement needs both the
 * optional predicate and completion of the last started task. Execute re-checks CanExecute, stores
 * the new task, and invalidates requery before and after awaiting it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tallavel.Access.ClientShared.ComponentModel
{
  public class AsyncSmartRelayCommand<T> : ICommand
  {
    private readonly Func<T,Task>  execute_;
    private readonly Func<T,bool>  canExecute_;
    private          Task          task_;

    public AsyncSmartRelayCommand(Func<T,Task> execute, Func<T,bool> canExecute = null)
    {
      execute_      = execute ?? throw new ArgumentNullException(nameof(execute));
      canExecute_   = canExecute;
    }
      
    public event EventHandler CanExecuteChanged
    {
      add    => CommandManager.RequerySuggested    += value;
      remove => CommandManager.RequerySuggested    -= value;
    }

    public bool CanExecute(object parameter)
    {
      // A null parameter fails the type pattern, so a null command parameter disables the command
      // even when T is a reference type.
      if (!(parameter is T value)) { return false; }

      var conditionsMet     = canExecute_ ==  null || canExecute_(value);
      var taskIsCompleted   = task_ == null || task_.IsCompleted;
      
      return conditionsMet && taskIsCompleted;
    }

    public async void Execute(object parameter)
    {
      // Execute re-checks here, so a call while a task is running or with a wrong-typed parameter
      // returns without starting anything.
      if (!CanExecute(parameter)) { return; }
      task_ = execute_((T)parameter);
      CommandManager.InvalidateRequerySuggested();
      await task_;
      CommandManager.InvalidateRequerySuggested();
    }
  }
}
