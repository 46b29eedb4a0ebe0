/*
 * Drives the page where a user views and changes the call redirection of a selected subscription.
 * Selecting a redirection takes its own address out of TargetList and puts back the contact taken
 * out before. It then loads the settings from the redirection handler and copies them into
 * bindable properties. The Can* properties derive from those values and are re-raised whenever an
 * input changes. The control command either clears the redirection with an empty value or sends a
 * value built from the current settings. State events from the subscription handler update
 * IsActivated on the dispatcher thread. Opening fills TargetList and subscribes to those events,
 * and closing undoes both.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Input;

using Gu.Localization;

using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Access.Logging;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;

namespace Tallavel.Access.Commons.SystemFunctions.ViewModels
{
    /// <summary>
    /// The view model to control the redirections to users
    /// </summary>
    public class SystemFunctionsRedirectionViewModel : PageViewModelBase
    {
        #region fields

        /// <summary>
        /// Used both to read a redirection (GetRedirection) and to apply or clear one
        /// (HandleRedirection).
        /// </summary>
        private readonly IRedirectionHandler redirectionHandler;
        private readonly ISessionHandler sessionHandler;

        #endregion //fields

        protected ILog Logger { get; } = LogProvider.GetCurrentClassLogger();

        #region runtime

        /// <summary>
        /// Each handler is created once here and kept for the view model's lifetime. appCommons is
        /// stored as given.
        /// </summary>
        public SystemFunctionsRedirectionViewModel(AppCommons appCommons, IBusinessHandlerFactory businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException("businessHandlerFactory");
            }

            ContactHandler = businessHandlerFactory.CreateContactHandler();
            SubscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            redirectionHandler = businessHandlerFactory.CreateRedirectionHandler();
            sessionHandler = businessHandlerFactory.CreateSessionHandler();

            AppCommons = appCommons;

            RedirectionControlCommand = new RelayCommand(RedirectionControl);
            // The two typed commands only assign the chosen mode. Which mode buttons exist is
            // decided by the view binding the parameter.
            RedirectionConfigChangeCommand = new RelayCommand<RedirectionMode>(OnRedirectionConfigChange);
            TargetModeChangeCommand = new RelayCommand<RedirectionTargetMode>(OnTargetModeChange);
        }

        #endregion //runtime

        #region properties

        public override string DisplayName { get { return "SystemFunctionsRedirectionViewModel"; } }

        public bool ContextMenuEnabled { get; }

        /// <summary>
        /// The redirection that is selected the update the redirection's
        /// </summary>
        public RedirectionViewModel SelectedRedirection
        {
            get
            {
                return _selectedRedirection;
            }
            set
            {
                if (Equals(_selectedRedirection, value))
                {
                    return;
                }

                // Notification order matters: the Can* values are raised first, then
                // OnSelectedRedirectionChanged updates TargetList and starts the load.
                // SelectedRedirection itself is raised last.
                _selectedRedirection = value;

                OnPropertyChanged("CanActivate");
                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanDeactivate");
                OnSelectedRedirectionChanged();
                OnPropertyChanged("SelectedRedirection");
            }
        } RedirectionViewModel _selectedRedirection;

        /// <summary>
        /// The target of the redirection as a TallavelContact object
        /// </summary>
        public ContactViewModel RedirectionTarget
        {
            get
            {
                return _redirectionTarget;
            }
            set
            {
                if (Equals(_redirectionTarget, value))
                {
                    return;
                }

                // Internal mode needs a non-null target, so both CanActivate and CanChange are
                // re-raised.
                _redirectionTarget = value;

                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanActivate");
                OnPropertyChanged("RedirectionTarget");
            }
        } ContactViewModel _redirectionTarget;

        /// <summary>
        /// The target list for redirections
        /// </summary>
        public ObservableCollection<ContactViewModel> TargetList
        {
            get
            {
                return _targetList;
            }
            set
            {
                // Compares by reference, so assigning the same collection raises nothing.
                if (Equals(TargetList, value))
                {
                    return;
                }

                _targetList = value;

                OnPropertyChanged("TargetList");
            }
        } ObservableCollection<ContactViewModel> _targetList = new ObservableCollection<ContactViewModel>();
        /// <summary>
        /// Filled on each open with translated labels in the order 5, 10, 15 and 20 seconds.
        /// </summary>
        public ObservableCollection<string> TimespanKeys { get; } = new ObservableCollection<string>();

        /// <inheritdoc />
        public ICommand RedirectionControlCommand { get; }

        public ICommand RedirectionConfigChangeCommand { get; }

        public ICommand TargetModeChangeCommand { get; }

        /// <summary>
        /// True if the user has the permission to redirect his calls, false otherwise
        /// </summary>
        public bool HasPermission
        {
            get { return _hasPermission; }
            set
            {
                if (_hasPermission == value)
                {
                    return;
                }

                // Every Can* property depends on permission, so all of them are re-raised
                // together.
                _hasPermission = value;
                OnPropertyChanged("CanActivate");
                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanDeactivate");
                OnPropertyChanged("CanChangeRedirection");
                OnPropertyChanged("HasPermission");
            }
        } bool _hasPermission;

        public RedirectionTargetMode TargetMode
        {
            get { return _targetMode; }
            set
            {
                if (_targetMode == value)
                {
                    return;
                }

                _targetMode = value;
                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanActivate");
                OnPropertyChanged("TargetMode");
            }
        } RedirectionTargetMode _targetMode;

        public string ExternalTarget
        {
            get { return _externalTarget; }
            set
            {
                // The comparison is ordinal, so null and "" count as different values. CanActivate
                // treats both as an empty target.
                if (string.Equals(_externalTarget, value, StringComparison.Ordinal))
                {
                    return;
                }

                _externalTarget = value;
                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanActivate");
                OnPropertyChanged("ExternalTarget");
            }
        } string _externalTarget;

        public bool CanVoicemail
        {
            get { return _canVoicemail; }
            set
            {
                if (_canVoicemail == value)
                {
                    return;
                }

                _canVoicemail = value;
                OnPropertyChanged("CanVoicemail");
            }
        } bool _canVoicemail;

        public RedirectionMode RedirectionMode
        {
            get { return _redirectionMode; }
            set
            {
                if (_redirectionMode == value)
                {
                    return;
                }

                _redirectionMode = value;
                OnPropertyChanged("RedirectionMode");
            }
        } RedirectionMode _redirectionMode = RedirectionMode.Time;

        /// <summary>
        /// Cast to int as the Time field of a new redirection. It is overwritten by a load only
        /// when the loaded mode is Time.
        /// </summary>
        public TimeSpanType RouteCallAfter
        {
            get { return _routeCallAfter; }
            set
            {
                if (_routeCallAfter == value)
                {
                    return;
                }

                _routeCallAfter = value;
                OnPropertyChanged("RouteCallAfter");
            }
        } TimeSpanType _routeCallAfter;

        public bool TimedOrBusy
        {
            get { return _timedOrBusy; }
            set
            {
                if (_timedOrBusy == value)
                {
                    return;
                }

                _timedOrBusy = value;
                OnPropertyChanged("TimedOrBusy");
            }
        } bool _timedOrBusy;

        public bool IsActivated
        {
            get { return _activated; }
            set
            {
                if (_activated == value)
                {
                    return;
                }

                // RedirectionControlContent is raised because the button label switches between
                // Activate and Deactivate with this flag.
                _activated = value;
                OnPropertyChanged("CanDeactivate");
                OnPropertyChanged("CanChange");
                OnPropertyChanged("CanChangeRedirection");
                OnPropertyChanged("RedirectionControlContent");
                OnPropertyChanged("IsActivated");
            }
        } bool _activated;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        } bool _isBusy;

        #region observable

        /// <summary>
        /// Gets a value indicating whether the user can activate the currently selected redirection.
        /// </summary>
        public bool CanActivate
        {
            get
            {
                // Example: with permission and a selection, VoiceMail mode is enough, regardless
                // of CanVoicemail. External mode with ExternalTarget "" gives false. Internal mode
                // needs a chosen RedirectionTarget.
                if (!HasPermission || SelectedRedirection == null)
                {
                    return false;
                }

                if (TargetMode == RedirectionTargetMode.VoiceMail)
                {
                    return true;
                }

                if (TargetMode == RedirectionTargetMode.External && !string.IsNullOrEmpty(ExternalTarget))
                {
                    return true;
                }

                if (TargetMode == RedirectionTargetMode.Internal && RedirectionTarget != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user can deactivate the currently selected redirection.
        /// </summary>
        public bool CanDeactivate
        {
            get
            {
                if (!HasPermission || SelectedRedirection == null)
                {
                    return false;
                }

                // Deactivation needs no target data, only an active redirection.
                return IsActivated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a redirection change can be requested using the user control.
        /// </summary>
        public bool CanChange
        {
            get
            {
                // The same button serves both directions. An active redirection is checked against
                // the deactivate rules, and an inactive one against the activate rules.
                if (IsActivated)
                {
                    return CanDeactivate;
                }

                return CanActivate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the redirection target can be changed using the user control.
        /// </summary>
        public bool CanChangeRedirection
        {
            get
            {
                if (!HasPermission)
                {
                    return false;
                }

                // The target fields stay locked while a redirection is active, so the user must
                // deactivate before editing.
                return !IsActivated;
            }
        }

        public string RedirectionControlContent
        {
            get
            {
                // Translated on each read, so raising RedirectionControlContent is enough to
                // refresh the label.
                return Translator<UIStrings>.Translate(IsActivated ? nameof(UIStrings.Deactivate) : nameof(UIStrings.Activate), Translator.CurrentCulture);
            }
        }

        #endregion //observable

        #endregion //properties

        #region rootmodel

        protected IContactHandler ContactHandler { get; }

        protected ISubscriptionHandler SubscriptionHandler { get; }

        protected IRedirectionHandler RedirectionHandler { get { return redirectionHandler; } }

        protected AppCommons AppCommons { get; }

        /// <summary>
        /// Set to false while a selection is being processed. It becomes true again once the
        /// synchronous part of the load has run, even if the awaited response is still pending.
        /// </summary>
        protected bool IsReady
        {
            get { return _isReady; }
            set
            {
                if (_isReady == value)
                {
                    return;
                }

                _isReady = value;
                OnPropertyChanged("IsReady");
            }
        } bool _isReady;

        public override bool IsValid()
        {
            return true;
        }

        #region events

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            // Cleared first so that repeated opens do not add duplicate labels.
            TimespanKeys.Clear();
            TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TimeSpanAfter5Seconds.ToString(), Translator.CurrentCulture));
            TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TimeSpanAfter10Seconds.ToString(), Translator.CurrentCulture));
            TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TimeSpanAfter15Seconds.ToString(), Translator.CurrentCulture));
            TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TimeSpanAfter20Seconds.ToString(), Translator.CurrentCulture));

            // Removing the handler before adding it keeps exactly one subscription across repeated
            // opens.
            SubscriptionHandler.RedirectionStateChanged -= SubscriptionHandler_RedirectionStateChanged;
            SubscriptionHandler.RedirectionStateChanged += SubscriptionHandler_RedirectionStateChanged;

            // Runs synchronously on the UI thread at Render priority. The list gets the current
            // contacts except StaticInternal ones, with the master session converted to a contact
            // appended last.
            Dispatcher.Invoke(() =>
                              {
                                  TargetList.Clear();
                                  foreach (var rt in ContactHandler.CurrentContacts.Where(cvm => cvm.ContactType != ContactType.StaticInternal))
                                  {
                                      TargetList.Add(rt);
                                  }

                                  TargetList.Add(sessionHandler.MasterSession.Convert());
                              }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <inheritdoc />
        public override void PageWillBeClosed()
        {
            base.PageWillBeClosed();

            // Clearing the selection runs OnSelectedRedirectionChanged. That resets the editing
            // fields through UpdateRedirection(null) and skips the target-list swap.
            SelectedRedirection = null;
            RedirectionTarget = null;
            // Dropped so the next open does not append a contact from the previous session to the
            // fresh list.
            removedTarget = null;

            // Unsubscribed so no state events reach a closed page.
            SubscriptionHandler.RedirectionStateChanged -= SubscriptionHandler_RedirectionStateChanged;

            Dispatcher.Invoke(() =>
                              {
                                  TargetList.Clear();
                              }, System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Called when the redirection state changes for any subscription.
        /// </summary>
        /// <param name="sender">The subscription handler.</param>
        /// <param name="e">Defines the subscription address and the new state.</param>
        protected virtual void SubscriptionHandler_RedirectionStateChanged(object sender, SubscriptionChangedEventArgs<bool> e)
        {
            // Events for other subscriptions, or those arriving with no selection, are ignored.
            if (SelectedRedirection == null || e == null || SelectedRedirection.Address != e.SubscriptionAddress)
            {
                return;
            }

            // Events can arrive off the UI thread. In that case the handler re-posts itself
            // through BeginInvoke and checks the selection again when it runs.
            if (Dispatcher.CheckAccess())
            {
                IsActivated = e.Value;
                // The setter raises nothing when the value is unchanged. These explicit
                // notifications refresh the bindings anyway and also cover CanActivate, which the
                // setter does not raise.
                OnPropertyChanged("IsActivated");
                OnPropertyChanged("CanActivate");
                OnPropertyChanged("CanDeactivate");
                OnPropertyChanged("RedirectionControlContent");
                OnPropertyChanged("CanChange");
            }
            else
            {
                Dispatcher.BeginInvoke(new Action<object, SubscriptionChangedEventArgs<bool>>(SubscriptionHandler_RedirectionStateChanged), sender, e);
                return;
            }
        }

        protected virtual void OnSelectedRedirectionChanged()
        {
            IsReady = false;

            // The target list is adjusted before the load, so UpdateRedirection matches the loaded
            // target against a list that excludes the selected subscription itself.
            UpdateRedirectionTargetList();

            LoadSelectedRedirection();

            IsReady = true;
        }

        #endregion //events

        #endregion //rootmodel

        #region private

        /// <summary>
        /// Removes out the currently selected redirection from the list of possible targets.
        /// </summary>
        private void UpdateRedirectionTargetList()
        {
            if (SelectedRedirection == null)
            {
                return;
            }

            // Example: selecting A removes contact A. Selecting B then removes B and appends A
            // back at the end of the list, so the list order can change.
            var toRemove = TargetList.FirstOrDefault(cvm => cvm.RedirAddress.Equals(SelectedRedirection.Address, StringComparison.OrdinalIgnoreCase));
            if (toRemove != null)
            {
                TargetList.Remove(toRemove);
            }

            // The contact taken out for the previous selection is put back unless it is the same
            // one just removed.
            if (removedTarget != null && !removedTarget.Equals(toRemove))
            {
                TargetList.Add(removedTarget);
            }

            removedTarget = toRemove;
        }

        private ContactViewModel removedTarget;

        /// <summary>
        /// Loads the currently selected redirection.
        /// </summary>
        private async void LoadSelectedRedirection()
        {
            if (SelectedRedirection == null)
            {
                // With no selection, the fields are reset to their defaults.
                UpdateRedirection(null);
                return;
            }

            // Captured before the await so the response can be checked against the selection that
            // requested it.
            var selected = SelectedRedirection;
            // ConfigureAwait(true) resumes on the captured context, so the property updates below
            // run where the UI bindings expect them.
            var response = await redirectionHandler.GetRedirection(selected.SystemId, selected.Address).ConfigureAwait(true);

            // The selection may have changed or been cleared while the response was pending.
            if (!ReferenceEquals(selected, SelectedRedirection))
            {
                return;
            }

            if (response != null)
            {
                // FillPropertiesFromValue is called before UpdateRedirection reads the response's
                // properties. CanVoicemail is then overwritten: it is true for CallMonitor
                // contacts or when the selected redirection allows voicemail.
                response.FillPropertiesFromValue();
                response.CanVoicemail =
                    SelectedRedirection.ContactType == ContactType.CallMonitor || SelectedRedirection.CanVoicemail;
            }

            // A null response resets the fields the same way as having no selection.
            UpdateRedirection(response);
        }

        private void OnRedirectionConfigChange(RedirectionMode mode)
        {
            RedirectionMode = mode;
        }

        private void OnTargetModeChange(RedirectionTargetMode targetMode)
        {
            TargetMode = targetMode;
            // The setter already raises CanActivate when the mode changes. This call raises it
            // even when the same mode is chosen again.
            OnPropertyChanged("CanActivate");
        }

        /// <summary>
        /// Triggers a redirection state change.
        /// </summary>
        private void RedirectionControl(object obj)
        {
            if (IsActivated)
            {
                if (!CanDeactivate)
                {
                    Logger.Debug("Unable to deactivate the current redirection.");
                    return;
                }

                // Deactivation sends an empty value for the selected subscription.
                redirectionHandler.HandleRedirection(SelectedRedirection.SystemId, SelectedRedirection.Address, string.Empty);
            }
            else
            {
                if (!CanActivate)
                {
                    Logger.Debug("Current redirection configuration is invalid.");
                    return;
                }

                // The settings come from the current UI fields, not from the loaded redirection.
                var newRVM = new RedirectionViewModel()
                {
                    Address = SelectedRedirection.Address,
                    SystemId = SelectedRedirection.SystemId,
                    IsVoicemail = (TargetMode == RedirectionTargetMode.VoiceMail),
                    Time = (int) RouteCallAfter,
                    RedirectionMode = RedirectionMode,
                    TimedOrBusy = TimedOrBusy
                };

                // The target depends on the mode: External uses the typed text, and Internal uses
                // the contact's BaseAddress. VoiceMail uses the subscription's own Number.
                // CanActivate has already ensured that RedirectionTarget is not null in Internal
                // mode.
                if (TargetMode == RedirectionTargetMode.External)
                {
                    newRVM.Target = ExternalTarget;
                }
                else if (TargetMode == RedirectionTargetMode.Internal)
                {
                    newRVM.Target = RedirectionTarget.BaseAddress;
                }
                else
                {
                    newRVM.Target = SelectedRedirection.Number;
                }

                // FillValueFromProperties runs before Value is read and sent. IsActivated is not
                // set here; it changes when the subscription handler reports the new state or when
                // a redirection is loaded.
                newRVM.FillValueFromProperties();

                redirectionHandler.HandleRedirection(newRVM.SystemId, newRVM.Address, newRVM.Value);
            }
        }

        /// <summary>
        /// Updates the UI to represent the changed redirection.
        /// </summary>
        /// <param name="rvm">The new redirection.</param>
        private void UpdateRedirection(RedirectionViewModel rvm)
        {
            if (rvm == null)
            {
                // Resets to the defaults: no permission, Internal mode without a target, Time mode
                // after 5 seconds, and inactive.
                HasPermission = false;
                TargetMode = RedirectionTargetMode.Internal;
                CanVoicemail = false;
                RedirectionMode = RedirectionMode.Time;
                RouteCallAfter = TimeSpanType.TimeSpanAfter5Seconds;
                TimedOrBusy = false;
                RedirectionTarget = null;
                IsActivated = false;
                return;
            }

            // Permission is the inverse of the loaded redirection's read-only flag.
            HasPermission = !rvm.IsReadOnly;
            CanVoicemail = rvm.CanVoicemail;

            if (rvm.IsVoicemail)
            {
                TargetMode = RedirectionTargetMode.VoiceMail;
                ExternalTarget = string.Empty;
                RedirectionTarget = null;
            }
            else if (rvm.HasExternalTarget)
            {
                TargetMode = RedirectionTargetMode.External;
                ExternalTarget = rvm.Target;
                RedirectionTarget = null;
            }
            else
            {
                // An internal target is matched case-insensitively by BaseAddress or CallNumber.
                // With no match, Internal mode has a null target, so CanActivate stays false until
                // the user picks a contact.
                var contact = TargetList.FirstOrDefault(cvm => cvm.BaseAddress.Equals(rvm.Target, StringComparison.OrdinalIgnoreCase) || cvm.CallNumber.Equals(rvm.Target, StringComparison.OrdinalIgnoreCase));
                if (contact != null)
                {
                    TargetMode = RedirectionTargetMode.Internal;
                    ExternalTarget = string.Empty;
                    RedirectionTarget = contact;
                }
                else
                {
                    TargetMode = RedirectionTargetMode.Internal;
                    ExternalTarget = string.Empty;
                    RedirectionTarget = null;
                }
            }

            TimedOrBusy = rvm.TimedOrBusy;

            RedirectionMode = rvm.RedirectionMode;

            // In other modes RouteCallAfter keeps its previous value.
            if (RedirectionMode == RedirectionMode.Time)
            {
                RouteCallAfter = rvm.GeTimeSpanTypeFromTime();
            }

            IsActivated = rvm.IsActive;

            // Copies the loaded read-only and active flags onto the selected list item.
            SelectedRedirection.IsReadOnly = rvm.IsReadOnly;
            SelectedRedirection.IsActive = rvm.IsActive;

            // Raised even when the values are unchanged, so every dependent binding refreshes
            // after a load.
            OnPropertyChanged("RedirectionTarget");
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("IsActivated");
            OnPropertyChanged("CanActivate");
            OnPropertyChanged("CanDeactivate");
            OnPropertyChanged("RedirectionControlContent");
            OnPropertyChanged("CanChange");
        }

        #endregion //private
    }
}
