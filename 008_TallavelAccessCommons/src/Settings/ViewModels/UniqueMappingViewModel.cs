namespace Tallavel.Access.Commons.Settings.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using BusinessLogic.AudioHandling;
    using BusinessLogic.ContactHandling;

    /// <summary>
    /// ViewModel into a classes that allow mapping of a specific contact to
    /// a ringtone and map a ringtone to multiple contacts.
    /// </summary>
    public class UniqueMappingViewModel : IEquatable<UniqueMappingViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Set while Text is being applied. It blocks re-entrant writes that the filter refresh or
        /// change notification can push back through the binding.
        /// </summary>
        private bool isUpdating;
        private ContactViewModel selectedContactViewModel;
        private ICollectionView contactSourceView;
        private bool isDefault;
        private string text = string.Empty;

        /// <summary>
        /// Creates a default mapping with a new Id and empty Owner. IsDefault is set last, so the
        /// first differing SelectedContactViewModel assignment afterwards only clears the flag and
        /// is not stored.
        /// </summary>
        public UniqueMappingViewModel(ContactViewModel[] contacts)
        {
            this.RingtoneViewModel = new RingtoneMappingViewModel
            {
                Mapping = Mapping.DEFAULT,
                Id = Guid.NewGuid(),
                Owner = string.Empty
            };

            this.SetContactViewSource(contacts);

            this.RingtoneViewModel.PropertyChanged += this.RingtoneViewModel_PropertyChanged;
            WeakEventManager<RingtoneMappingViewModel, PropertyChangedEventArgs>.AddHandler(
                source: this.RingtoneViewModel,
                eventName: nameof(this.RingtoneViewModel.PropertyChanged),
                handler: this.RingtoneViewModel_PropertyChanged);

            this.IsDefault = true;
        }

        /// <summary>
        /// Create a new instance of this class.
        /// </summary>
        /// <param name="contacts">The list of available contacts.</param>
        /// <param name="contactViewModel">The targeted contact view model.</param>
        /// <param name="viewModel">The ringtone settings for this targeted contact.</param>
        public UniqueMappingViewModel(
            ContactViewModel[] contacts,
            ContactViewModel contactViewModel,
            RingtoneMappingViewModel viewModel)
        {
            if (contactViewModel == null)
            {
                throw new ArgumentNullException(nameof(contactViewModel));
            }

            // The contact is selected before Text is set. IsDefault is false here, so the
            // selection is kept and copies the contact's CallNumber into the mapping. Setting Text
            // then filters the view to names containing it.
            this.RingtoneViewModel = viewModel;

            this.SetContactViewSource(contacts);
            this.SelectedContactViewModel = contactViewModel;
            this.Text = contactViewModel.DisplayName;

            WeakEventManager<RingtoneMappingViewModel, PropertyChangedEventArgs>.AddHandler(
                source: this.RingtoneViewModel,
                eventName: nameof(this.RingtoneViewModel.PropertyChanged),
                handler: this.RingtoneViewModel_PropertyChanged);
        }

        /// <summary>
        /// Represents a event to notify that a property has change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets a view of the available contact list.
        /// </summary>
        public ICollectionView ContactSourceView
        {
            get => this.contactSourceView;
            private set
            {
                if (Equals(this.contactSourceView, value))
                {
                    return;
                }

                this.contactSourceView = value;
                this.OnPropertyChanged(nameof(this.ContactSourceView));
            }
        }

        /// <summary>
        /// Gets or sets the current contact viewmodel.
        /// </summary>
        public ContactViewModel SelectedContactViewModel
        {
            get => this.selectedContactViewModel;
            set
            {
                if (Equals(this.selectedContactViewModel, value))
                {
                    return;
                }

                // On a default instance the first change is swallowed, as described at the
                // constructor. Later assignments are stored normally.
                if (this.IsDefault)
                {
                    this.IsDefault = false;
                    return;
                }

                this.selectedContactViewModel = value;
                if (value != null)
                {
                    // Selecting a contact copies its call number into the ringtone mapping.
                    // Clearing the selection leaves the last number in place.
                    this.RingtoneViewModel.Number = this.SelectedContactViewModel.CallNumber;
                }

                this.OnPropertyChanged(nameof(this.SelectedContactViewModel));
                this.OnPropertyChanged(nameof(this.DisplayName));
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Gets the displayname of the targeted contact viewmodel.
        /// </summary>
        [DependsOn("SelectedContactViewModel")]
        public string DisplayName => this.SelectedContactViewModel == null
                                     ? string.Empty
                                     : this.SelectedContactViewModel.DisplayName;

        /// <summary>
        /// Gets the name of the targeted contact.
        /// </summary>
        [DependsOn("SelectedContactViewModel")]
        public string Name => this.DisplayName;

        public string KeyName
        {
            get => this.RingtoneViewModel.KeyName;
            set
            {
                if (string.Equals(this.KeyName, value))
                {
                    return;
                }

                this.RingtoneViewModel.KeyName = value;
                this.OnPropertyChanged(nameof(this.KeyName));
            }
        }

        /// <summary>
        /// Gets or sets the owner of the ringtone settings.
        /// </summary>
        public string Owner
        {
            get => this.RingtoneViewModel.Owner;
            set
            {
                if (string.Equals(this.Owner, value))
                {
                    return;
                }

                this.RingtoneViewModel.Owner = value;
                this.OnPropertyChanged(nameof(this.Owner));
            }
        }

        /// <summary>
        /// Gets or sets the id of the internal used ringtone settings.
        /// </summary>
        public Guid Id
        {
            get => this.RingtoneViewModel.Id;
            set
            {
                if (this.Id == value)
                {
                    return;
                }

                this.RingtoneViewModel.Id = value;
                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        /// <summary>
        /// Gets or sets values whether this instance is active or not.
        /// </summary>
        public bool IsPlaying
        {
            get => this.RingtoneViewModel.IsPlaying;
            set
            {
                if (this.IsPlaying == value)
                {
                    return;
                }

                this.RingtoneViewModel.IsPlaying = value;
                this.OnPropertyChanged(nameof(this.IsPlaying));
            }
        }

        /// <summary>
        /// Gets or sets the text that should be used for filter the
        /// available contact list.
        /// </summary>
        public string Text
        {
            get => this.text;
            set
            {
                if (string.Equals(this.text, value))
                {
                    return;
                }

                // The object's default ToString yields its full type name. Text equal to the
                // ContactViewModel type name is therefore treated as a binding echo of a selected
                // item, not typed filter text.
                if (typeof(ContactViewModel).ToString().Equals(value, StringComparison.OrdinalIgnoreCase)
                    || this.isUpdating)
                {
                    // ignore wpf updates (!)
                    return;
                }

                this.isUpdating = true;
                this.text = value;
                // Refreshing re-runs FilterDisplayName against the new text.
                this.ContactSourceView?.Refresh();
                this.OnPropertyChanged(nameof(this.Text));
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Gets the ringtone based mapping model.
        /// </summary>
        public RingtoneMappingViewModel RingtoneViewModel { get; }

        /// <summary>
        /// Gets or sets the action to an updated the contact related ring tone mappings.
        /// </summary>
        public Action<RingtoneMappingViewModel> UpdateRingtoneAssignment
        {
            get => this.RingtoneViewModel.UpdateRingtoneAssignment;
            set
            {
                if (Equals(this.UpdateRingtoneAssignment, value))
                {
                    return;
                }

                this.RingtoneViewModel.UpdateRingtoneAssignment = value;
                this.OnPropertyChanged(nameof(this.UpdateRingtoneAssignment));
            }
        }

        private bool IsDefault
        {
            get => this.isDefault;
            set
            {
                if (this.isDefault == value)
                {
                    return;
                }

                this.isDefault = value;
                this.OnPropertyChanged(nameof(this.IsDefault));
            }
        }

        /// <summary>
        /// Update the current available contact view source.
        /// </summary>
        /// <param name="contacts">The list of current available contacts.</param>
        public void SetContactViewSource(ContactViewModel[] contacts)
        {
            // A new source is built on every call, so sorting and filtering are applied afresh.
            // The sort uses the property name "DisplayName", which must stay in step with
            // ContactViewModel.
            var viewSource = new CollectionViewSource { Source = contacts };

            this.ContactSourceView = viewSource.View;
            this.ContactSourceView.SortDescriptions.Add(
                new SortDescription("DisplayName", ListSortDirection.Ascending));
            this.ContactSourceView.Filter = this.FilterDisplayName;
        }

        public bool Equals(UniqueMappingViewModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality is by display name only. Two instances without a selected contact both have
            // an empty name and compare equal.
            return this.DisplayName.Equals(other.DisplayName, StringComparison.InvariantCulture);
        }

        public override string ToString()
        {
            if (this.SelectedContactViewModel == null)
            {
                return string.Empty;
            }

            return this.SelectedContactViewModel.DisplayName;
        }

        public override bool Equals(object obj) => this.Equals(obj as UniqueMappingViewModel);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Empty text shows every contact. Otherwise this is an ordinal, case-sensitive substring
        /// match on DisplayName, and items that are not ContactViewModel are hidden.
        /// </summary>
        private bool FilterDisplayName(object item)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                return true;
            }

            var viewModel = item as ContactViewModel;
            return viewModel != null
                   && viewModel.DisplayName.Contains(this.Text);
        }

        private void RingtoneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsPlaying is forwarded, matched without regard to case. Other changes on the
            // mapping are not re-raised by this instance.
            if (e.PropertyName.Equals(nameof(this.IsPlaying), StringComparison.InvariantCultureIgnoreCase))
            {
                this.OnPropertyChanged(nameof(this.IsPlaying));
            }
        }
    }
}
