/*
 * Wraps an async delegate as a WPF ICommand that reports itself disabled while the last task it
 * started is still running. CanExecuteChanged is forwarded to CommandManager.RequerySuggested.
 * Execute forces a requery right after starting the task and again after it finishes, so bound
 * controls disable and then re-enable.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Tallavel.Access.ClientShared.ComponentModel
{
  public class AsyncSmartRelayCommand : ICommand
  {
    private readonly Func<Task>   execute_;
    private readonly Func<bool>   canExecute_;
    private          Task         task_;

    public AsyncSmartRelayCommand(Func<Task> execute, Func<bool> canExecute = null)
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
      // A command that has never run, or whose last task has ended (including faulted or
      // cancelled), counts as completed.
      var taskCompleted = task_ == null || task_.IsCompleted;
      return (canExecute_ ==  null || canExecute_()) && taskCompleted;
    }

    public async void Execute(object parameter)
    {
      task_ =  execute_();
      CommandManager.InvalidateRequerySuggested();
      await task_;
      CommandManager.InvalidateRequerySuggested();
    }
  }
}
