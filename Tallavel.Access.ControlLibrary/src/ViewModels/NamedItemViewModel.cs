namespace Tallavel.Access.ControlLibrary.ViewModels
{
    /// <summary>Bindable item with a display name; base of the shortcut and status bar entries.</summary>
    public abstract class NamedItemViewModel : NotificationBase
    {
        private string name_;

        public string Name
        {
            get => name_;
            set
            {
                name_ = value;
                OnPropertyChanged();
            }
        }
    }
}
