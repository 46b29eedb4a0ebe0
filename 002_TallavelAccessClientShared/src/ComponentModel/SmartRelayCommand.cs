/*
 * Synchronous relay command that adapts an Action and an optional bool predicate to WPF's ICommand
 * and ignores the command parameter. Without a predicate it is always enabled. Enablement is
 * refreshed only when WPF requeries or CommandManager.InvalidateRequerySuggested is called.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;


namespace Tallavel.Access.ClientShared.ComponentModel
{
  public class SmartRelayCommand : ICommand
  {
    private readonly Action           execute_;
    private readonly Func<bool>       canExecute_;

    public SmartRelayCommand(Action execute, Func<bool> canExecute = null)
    {
      execute_      = execute ?? throw new ArgumentNullException(nameof(execute));
      canExecute_   = canExecute;
    }
      
    public event EventHandler CanExecuteChanged
    {
      add    => CommandManager.RequerySuggested    += value;
      remove => CommandManager.RequerySuggested    -= value;
    }

    [DebuggerStepThrough]
    public bool CanExecute(object parameter)
    {
      return canExecute_ ==  null ||  canExecute_();
    }

    public void Execute(object parameter)
    {
      execute_();
    }
  }
}
