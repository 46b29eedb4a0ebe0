/*
 * Base for observable objects. OnPropertyChanged raises PropertyChanged, by default with the
 * caller's member name, but only when TypeDescriptor finds a property of that name. The event's
 * backing field is NonSerialized, so subscribers are not serialized with the object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic
{
    [Serializable]
    public class NotificationBase : INotifyPropertyChanged
    {
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        public bool VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When called from a method that is not a property, or with the default empty name, no
        /// property is found and no event is raised.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (!this.VerifyPropertyName(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
