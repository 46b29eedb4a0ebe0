using Tallavel.Access.ControlLibrary.ViewModels;

namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>
    /// Entry of the status bar: its kind, whether it can be used now (<see cref="IsPossible"/>) and whether the
    /// function it switches is on (<see cref="IsActivated"/>).
    /// </summary>
    public class StatusBarItem : NamedItemViewModel
    {
        private StatusBarItemType itemType_;
        private bool isPossible_ = true;
        private bool isActivated_;

        public StatusBarItem()
        {
        }

        public StatusBarItem(string name, StatusBarItemType itemType)
        {
            Name = name;
            itemType_ = itemType;
        }

        public StatusBarItemType ItemType
        {
            get => itemType_;
            set
            {
                itemType_ = value;
                OnPropertyChanged();
            }
        }

        public bool IsPossible
        {
            get => isPossible_;
            set
            {
                isPossible_ = value;
                OnPropertyChanged();
            }
        }

        public bool IsActivated
        {
            get => isActivated_;
            set
            {
                isActivated_ = value;
                OnPropertyChanged();
            }
        }
    }
}
