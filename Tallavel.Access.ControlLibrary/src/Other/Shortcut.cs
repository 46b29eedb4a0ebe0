using System;
using Tallavel.Access.ControlLibrary.ViewModels;

namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>
    /// Entry of the shortcut bar: a missed call or voice mail (<see cref="NotificationType"/>) of the journal
    /// entry <see cref="Id"/>, shown with its name and date; <see cref="IsChecked"/> follows the entry's toggle.
    /// </summary>
    public class Shortcut : NamedItemViewModel
    {
        private bool isChecked_;

        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public ShortcutType NotificationType { get; set; }

        public bool IsChecked
        {
            get => isChecked_;
            set
            {
                if (isChecked_ == value)
                {
                    return;
                }

                isChecked_ = value;
                OnPropertyChanged();
            }
        }
    }
}
