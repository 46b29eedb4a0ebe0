/*
 * Hosts the address book's overview and add/update work items and switches between them. Each
 * child's events go to one shared handler, which picks the direction from the sender's type. Going
 * from overview to add/update, it first loads the requested vCard and mode into the add/update
 * item, then selects that item. PageOpening subscribes and PageClosing unsubscribes, so the two
 * must come in matched pairs.
 */
using System;
using System.Windows.Threading;

using Ninject.Extensions.Logging;

namespace Tallavel.Access.ClientShared.ViewModels.AddressBook
{
    public sealed class AddressBookWorkPageViewModel : WorkPageBaseViewModel<AddressBookWorkPageItem>
    {
        private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;

        public AddressBookWorkPageViewModel(ILogger logger, Dispatcher dispatcher, IClientSharedViewModelFactory clientSharedViewModelFactory)
            : base(logger, dispatcher)
        {
            clientSharedViewModelFactory_ = clientSharedViewModelFactory;

            InitWorkItems(AddressBookWorkPageItem.OverView);
        }

        public override string DisplayName => "AddressBookWorkPageViewModel";

        public override void PageOpening()
        {
            base.PageOpening();

            // Only items already in WorkItems when the page opens are wired up; an item created
            // later gets no handler until the next opening.
            foreach (var workItem in WorkItems)
            {
                if (workItem.Value is AddressBookOverViewWorkItemPageViewModel overViewViewModel)
                {
                    overViewViewModel.AddUpdatePageRequested += AddressBookOverViewWorkItemPageViewModel_AddUpdatePageRequested;
                }
                else if (workItem.Value is AddressBookAddUpdateWorkItemPageViewModel addUpdateViewModel)
                {
                    // The close event shares the open handler, so it must carry
                    // AddUpdatePageRequestedEventArgs; the handler tells the two apart by sender,
                    // not by event.
                    addUpdateViewModel.AddUpdatePageCloseRequested += AddressBookOverViewWorkItemPageViewModel_AddUpdatePageRequested;
                }
            }
        }

        /// <summary>
        /// Removes exactly the handlers PageOpening added. Without this, each reopen would add
        /// another subscription and a single event would switch pages several times.
        /// </summary>
        public override void PageClosing(bool isShutDown = false)
        {
            foreach (var workItem in WorkItems)
            {
                if (workItem.Value is AddressBookOverViewWorkItemPageViewModel overViewViewModel)
                {
                    overViewViewModel.AddUpdatePageRequested -= AddressBookOverViewWorkItemPageViewModel_AddUpdatePageRequested;
                }
                else if (workItem.Value is AddressBookAddUpdateWorkItemPageViewModel addUpdateViewModel)
                {
                    addUpdateViewModel.AddUpdatePageCloseRequested -= AddressBookOverViewWorkItemPageViewModel_AddUpdatePageRequested;
                }
            }


            base.PageClosing(isShutDown);
        }

        protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(AddressBookWorkPageItem requestedViewModel)
        {
            switch (requestedViewModel)
            {
                case AddressBookWorkPageItem.OverView:
                    return clientSharedViewModelFactory_.CreateAddressBookOverViewWorkItemPageViewModel();
                case AddressBookWorkPageItem.AddUpdate:
                    return clientSharedViewModelFactory_.CreateAddressBookAddUpdateWorkItemPageViewModel();
                default:
                    // Any AddressBookWorkPageItem value other than OverView or AddUpdate throws
                    // here instead of yielding a null page.
                    throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
            }
        }

        private void AddressBookOverViewWorkItemPageViewModel_AddUpdatePageRequested(object sender, AddUpdatePageRequestedEventArgs e)
        {
            // An overview sender means add/update was requested; an add/update sender means
            // closing back to the overview. Senders of any other type are ignored.
            if (sender is AddressBookOverViewWorkItemPageViewModel)
            {
                var addUpdateWorkItemViewModel = WorkItems[AddressBookWorkPageItem.AddUpdate] as AddressBookAddUpdateWorkItemPageViewModel;
                // If the AddUpdate entry is not the expected type, no vCard is set but the page
                // still switches.
                if (addUpdateWorkItemViewModel != null)
                {
                    // The vCard must be set before the item is selected, so the add/update page
                    // shows the requested card as soon as it opens.
                    addUpdateWorkItemViewModel.SetActiveVCard(e.RequestedMode, e.VCardViewModel);
                }

                ChangeSelectedWorkItemCommand.Execute(AddressBookWorkPageItem.AddUpdate);
            }
            else if (sender is AddressBookAddUpdateWorkItemPageViewModel)
            {
                _ = WorkItems[AddressBookWorkPageItem.OverView] as AddressBookOverViewWorkItemPageViewModel;

                ChangeSelectedWorkItemCommand.Execute(AddressBookWorkPageItem.OverView);
            }
        }
    }
}
