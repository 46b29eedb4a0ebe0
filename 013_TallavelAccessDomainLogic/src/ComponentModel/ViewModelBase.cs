/*
 * Provides base classes for view models. LoggingBase holds an injected logger.
 * NotificationLoggingBase adds INotifyPropertyChanged, with SetProperty overloads that can run
 * callbacks around a change. PropertyChangedImplementation offers the same notification without a
 * logger. Each SetProperty compares the old and new values, writes the field and raises
 * PropertyChanged only on a real change, then returns whether it did.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.DomainLogic.ComponentModel
{
    public abstract class LoggingBase
    {
        protected LoggingBase(ILogger logger)
        {
            Logger = logger;
        }

        protected ILogger Logger { get; }
    }

    public abstract class NotificationLoggingBase : LoggingBase, INotifyPropertyChanged
    {
        protected NotificationLoggingBase(ILogger logger) : base(logger)
        {
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// object.Equals treats two nulls as equal and compares boxed value types by value, so
        /// setting 5 over 5 returns false and raises no event. propertyName is filled with the
        /// calling property's name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action<T, T> beforeUpdate, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            // beforeUpdate runs while the old value is still in storage, so changing 3 to 7 calls
            // it with (3, 7) before any listener is told.
            beforeUpdate?.Invoke(storage, value);

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action<T, T> beforeUpdate, Action<T> afterUpdate, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            beforeUpdate?.Invoke(storage, value);

            storage = value;
            OnPropertyChanged(propertyName);

            // afterUpdate runs only after PropertyChanged has been raised, so it and the event
            // handlers both already see the new value.
            afterUpdate?.Invoke(value);
            
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call raises nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
    public abstract class PropertyChangedImplementation : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// propertyName comes before afterUpdateAction, so a caller passing only the action must
        /// use the named argument afterUpdateAction: to keep the caller's name filled in.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null, Action afterUpdateAction = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);

            afterUpdateAction?.Invoke();
            
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
