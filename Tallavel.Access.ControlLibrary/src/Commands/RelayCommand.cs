using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Tallavel.Access.ControlLibrary.Commands
{
    /// <summary>
    /// Command that hands its parameter to a delegate. Without a predicate it can always execute;
    /// CanExecuteChanged follows CommandManager.RequerySuggested, so WPF re-queries on its own schedule.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute_;
        private readonly Predicate<object> canExecute_;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            execute_ = execute ?? throw new ArgumentNullException(nameof(execute));
            canExecute_ = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute_ == null || canExecute_(parameter);

        public void Execute(object parameter) => execute_(parameter);
    }

    /// <summary>
    /// Typed variant of <see cref="RelayCommand"/>. The parameter is passed as is when it already is a
    /// <typeparamref name="T"/>, null becomes default(T), and any other value (such as the string "True" or an
    /// enum name given as CommandParameter in XAML) is converted with the type converter of T.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute_;
        private readonly Predicate<T> canExecute_;

        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
        {
            execute_ = execute ?? throw new ArgumentNullException(nameof(execute));
            canExecute_ = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute_ == null || canExecute_(Cast(parameter));

        public void Execute(object parameter) => execute_(Cast(parameter));

        private static T Cast(object parameter)
        {
            if (parameter is T value)
            {
                return value;
            }

            if (parameter == null)
            {
                return default;
            }

            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
        }
    }
}
