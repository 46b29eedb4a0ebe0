using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.ControlLibrary
{
    /// <summary>
    /// Base of bindable objects: raises <see cref="PropertyChanged"/> for the named property, by default the
    /// calling member.
    /// </summary>
    public abstract class NotificationBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
