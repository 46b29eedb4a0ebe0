/*
 * Shows the door functions that the session's door function handler holds, and lets the user
 * switch them, mark favourites and, in the concierge app, open a context menu. DoorFunctionList is
 * the handler's own collection, reloaded by RetrieveDoorFunctionList each time the page opens. The
 * commands only call handler methods; the view models' Value and IsFavorite are never changed here
 * but are left to the handler. Whether favourites are enabled is read from SharedData at
 * construction and again on each opening.
 */
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Concierge.ViewModels.SystemFunctions
{
    public sealed class DoorFunctionsPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<DoorFunctionViewModel>
    {
        #region Private Fields

        private readonly IDoorFunctionHandler doorFunctionHandler_;
        private readonly IContextMenuFactory contextMenuFactory_;
        private readonly SharedData           sharedData_;

        private DoorFunctionViewModel selectedDoorFunctionViewModel_;
        private bool isFavoriteEnabled_;

        #endregion

        #region Construction

        public DoorFunctionsPageWorkItemViewModel(ILogger logger, Dispatcher dispatcher, AppCommons appCommons, SharedData sharedData, ISessionContainer sessionContainer,
                                                  IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            sharedData_         = sharedData;
            // The handler is fetched once from the session container and used for the lifetime of
            // this view model.
            doorFunctionHandler_ = sessionContainer.GetDoorFunctionHandler();
            contextMenuFactory_ = contextMenuFactory;
            // Works as a toggle: a function that is already a favourite is removed, and any other
            // function is added. The view model's IsFavorite is only read here.
            FavoriteChangedCommand = new SmartRelayCommand<DoorFunctionViewModel>(doorFunctionViewModel =>
                                                                                  {
                                                                                      Logger.Debug("Changing 'IsFavorite' of '{0}'", doorFunctionViewModel.Key);

                                                                                      if (doorFunctionViewModel.IsFavorite)
                                                                                      {
                                                                                          doorFunctionHandler_.RemoveFromFavorites(doorFunctionViewModel);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          doorFunctionHandler_.AddToFavorites(doorFunctionViewModel);
                                                                                      }
                                                                                  });
            // Shared by the slider and double-click commands, so both gestures switch a function
            // the same way.
            void ExecuteDoorFunctionStateChange(DoorFunctionViewModel viewModel)
            {
                // No request is sent while a switch is still in progress or for read-only
                // functions, so repeated clicks do not queue extra switches.
                if (viewModel.IsTransitioning || viewModel.IsReadOnly)
                {
                    return;
                }

                // Asks for the inverse of the current value. For example, Value false leads to
                // SwitchDoorFunction(viewModel, true).
                var newValue = !viewModel.Value;
                doorFunctionHandler_.SwitchDoorFunction(viewModel, newValue);
            }
            SliderValueChangedCommand = new SmartRelayCommand<DoorFunctionViewModel>(ExecuteDoorFunctionStateChange);
            RowDoubleClickCommand     = new SmartRelayCommand<DoorFunctionViewModel>(ExecuteDoorFunctionStateChange);
            IsFavoriteEnabled  = sharedData.ApplicationSettings.EnableFavorites;
            // The context menu is enabled only when the app type is ConciergeApp.
            IsContextMenuEnabled = appCommons.AppType == AppType.ConciergeApp;
        }

        #endregion

        #region Public Properties

        public ICommand FavoriteChangedCommand { get; }

        public ICommand SliderValueChangedCommand { get; }

        /// <inheritdoc />
        public override string DisplayName
        {
            get => nameof(DoorFunctionsPageWorkItemViewModel);
        }

        public ObservableCollection<DoorFunctionViewModel> DoorFunctionList
        {
            // Returns the handler's collection itself, so changes the handler makes to the list
            // appear in the view directly.
            get => doorFunctionHandler_.DoorFunctionList;
           
        }

        public DoorFunctionViewModel SelectedDoorFunctionViewModel
        {
            get => selectedDoorFunctionViewModel_;
            set
            {
                selectedDoorFunctionViewModel_ = value;
                OnPropertyChanged(nameof(SelectedDoorFunctionViewModel));
            }
        }

        public bool IsFavoriteEnabled
        {
            get => isFavoriteEnabled_;
            set
            {
                isFavoriteEnabled_ = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
            }
        }

        public override void PageOpening()
        {
            // The list is reloaded before the favourites flag is read, each time the page is
            // opened.
            doorFunctionHandler_.RetrieveDoorFunctionList();
            IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;
        }

        #endregion

        #region Private Methods

        /// <inheritdoc />
        protected override void FillContextActions(DoorFunctionViewModel contextItem)
        {
            // When the menu is disabled, nothing is added to ContextActions.
            if (!IsContextMenuEnabled)
            {
                return;
            }

            // The factory is called with only the item, leaving its other options at their
            // defaults.
            foreach (var item in contextMenuFactory_.CreateContextMenu(contextItem))
            {
                ContextActions.Add(item);
            }
        }

        #endregion
    }
}
