/*
 * Hosts the communication work items and builds the contact list item through the injected view
 * model factory when the base class asks for one. It also carries a favorites flag and a localized
 * header whose text depends on that flag. On each page opening the base opens the current work
 * item first. Then the flag is copied from the shared application settings and a change is raised
 * for the header, because the header is computed and the flag's setter does not notify it.
 */
using System;
using System.Windows.Threading;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.Localization.SupportedLanguages;

namespace Tallavel.Access.ClientShared.ViewModels.Communication
{
    public abstract class CommunicationWorkPageViewModel : WorkPageBaseViewModel<CommunicationWorkPageItem>
    {
        #region Fields

        /// <summary>
        /// Used only by CreateWorkPageBaseViewModel to build the contact list item.
        /// </summary>
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        private bool enableFavorites_;

        #endregion

        #region Constructors

        protected CommunicationWorkPageViewModel(ILogger logger, Dispatcher dispatcher, SharedData sharedData, 
                IClientSharedViewModelFactory clientSharedViewModelFactory, IMessageManager messageManager)
                : base(logger, dispatcher)
        {
            SharedData = sharedData;
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;
        }

        #endregion

        #region Overrides of WorkItemPageBaseViewModel

        /// <inheritdoc />
        public override string DisplayName => nameof(CommunicationWorkPageViewModel);

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter raises a change only for itself, but CommunicationHeaderText reads the same
        /// field, so any code that sets this must also raise the header change, as PageOpening
        /// does.
        /// </summary>
        public bool EnableFavorites
        {
            get => enableFavorites_;
            set
            {
                enableFavorites_ = value;
                OnPropertyChanged(nameof(EnableFavorites));
            }
        }

        public string CommunicationHeaderText
        {
            get
            {
                // Example: with favorites enabled the contacts-and-favorites key is translated,
                // and with them disabled it falls back to the plain contacts key; the culture is
                // read on each get.
                var translationKey = nameof(UIStrings.CommunicationContactsAndFavorites);
                if (!enableFavorites_)
                {
                    translationKey = nameof(UIStrings.Contacts);
                }

                return Translator<UIStrings>.Translate(translationKey, Translator.CurrentCulture);
            }
        }

        protected SharedData SharedData { get; }

        #endregion

        #region Overrides of WorkPageViewModel

        /// <inheritdoc />
        public override void PageOpening()
        {
            // Opens the current work item (the contact list on the first opening).
            base.PageOpening();

            EnableFavorites = SharedData.ApplicationSettings.EnableFavorites;
            OnPropertyChanged(nameof(CommunicationHeaderText));
        }

        #endregion

        #region Overrides of WorkItemViewModel

        /// <summary>
        /// Only ContactList is mapped, and any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(CommunicationWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case CommunicationWorkPageItem.ContactList:
                    return clientSharedViewModelFactory_.CreateContactListPageWorkItemViewModel();
                default:
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }

        #endregion
    }
}
