/*
 * Typed relay command that runs an Action<T> only when the parameter is a T and the optional
 * predicate accepts it.
 */
using System;
using System.Windows.Input;

namespace Tallavel.Access.ClientShared.ComponentModel
{
  public class SmartRelayCommand<T> : ICommand
  {
    private readonly Action<T>  execute_;
    private readonly Func<T,bool>  canExecute_;

    public SmartRelayCommand(Action<T> execute, Func<T,bool> canExecute = null)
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
      return parameter is T value && (canExecute_ ==  null || canExecute_(value));
    }

    public void Execute(object parameter)
    {
      // Execute repeats the CanExecute test, so a null or wrong-typed parameter is ignored instead
      // of causing an invalid cast.
      if (CanExecute(parameter))
      {
        execute_((T)parameter);
      }
    }
  }
}
