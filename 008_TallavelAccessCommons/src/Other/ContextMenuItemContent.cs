/*
 * Bindable content of one context menu entry: its display text, an action type and the command run
 * for it. Text and action type raise PropertyChanged only on an actual change, while the command
 * is fixed at construction.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Tallavel.Access.ControlLibrary.Commands;

namespace Tallavel.Access.Commons.Other
{
    public class ContextMenuItemContent : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string itemText;

        private ContextActionType actionType;

        public ICommand ContextMenuItemCommand { get; }

        public string ItemText
        {
            get
            {
                return this.itemText;
            }
            set
            {
                // The comparison is ordinal and case-sensitive, so changing "Delete" to "delete"
                // notifies, while null to null does not.
                if (string.Equals(itemText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.itemText = value;
                this.OnPropertyChanged("ItemText");
            }
        }

        public ContextActionType ActionType
        {
            get
            {
                return this.actionType;
            }
            set
            {
                if (this.actionType == value)
                {
                    return;
                }

                this.actionType = value;
                this.OnPropertyChanged("ActionType");
            }
        }

        public ContextMenuItemContent(string itemText, RelayCommand itemCommand)
        {
            // This goes through the setter, but nothing can have subscribed yet, so no
            // notification reaches anyone.
            this.ItemText = itemText;
            this.ContextMenuItemCommand = itemCommand;
        }

        public ContextMenuItemContent(string itemText, RelayCommand itemCommand, ContextActionType actionType) : this(itemText, itemCommand)
        {
            // With the two-argument constructor, ActionType keeps the enum's default value; this
            // overload sets it afterwards.
            this.ActionType = actionType;
        }
    }
}
