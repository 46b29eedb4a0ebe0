/*
 * Drives the rerouting form for one selected entry: the target kind (internal, external or voice
 * mail), the mode (off, permanent or delayed) and the delay. Stored strings of the form
 * target,seconds,flag are parsed into these properties by FillPropertiesFromValue, and
 * TryGetCallReroutingValue builds that form back for the handler to activate. PageOpening
 * subscribes to the handler's update event, fills the target list on the dispatcher and then
 * selects the initial entry. Sending a request sets IsTransitioning, which blocks editing until
 * the handler's update for the selected key clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.Localization.SupportedLanguages;
using Tallavel.Basics;

namespace Tallavel.Access.ClientShared.ViewModels.SystemFunctions;

public sealed class CallReroutingConfigurationViewModel : NotificationLoggingBase
{
    private readonly ICallReroutingHandler callReroutingHandler_;
    private readonly SessionData sessionData_;
    private readonly Dispatcher dispatcher_;

    private CallReroutingViewModel selectedCallReroutingViewModel_;
    private CallReroutingTargetMode targetMode_;
    private VCardViewModel redirectionTarget_;
    /// <summary>
    /// Starts as Delayed before any entry is loaded.
    /// </summary>
    private CallReroutingMode redirectionMode_ = CallReroutingMode.Delayed;
    private TimeSpanType routeCallAfter_;
    private string redirectionControlContent_ = string.Empty;
    private string externalTarget_            = string.Empty;
    /// <summary>
    /// The selected entry's own vCard. While that entry is selected the card is kept out of
    /// TargetList, and parsed targets are compared with its call number to detect voice mail.
    /// </summary>
    private VCardViewModel currentVCard_;
    private bool canVoiceMail_;
    private bool timedOrBusy_;
    private bool isActivated_;
    private bool isVoiceMail_;
    private bool hasPermission_;
    private bool isTransitioning_;

    public ObservableCollection<VCardViewModel> TargetList
    {
        get;
    } = new ObservableCollection<VCardViewModel>();

    /// <summary>
    /// Translated labels for the four delay choices, filled in ascending order by PageOpening.
    /// </summary>
    public ObservableCollection<string> TimespanKeys
    {
        get;
    } = new ObservableCollection<string>();

    public CallReroutingConfigurationViewModel(ILogger logger, Dispatcher dispatcher, SessionData sessionData, ISessionContainer sessionContainer) : base(logger)
    {
        dispatcher_       = dispatcher;
        sessionData_      = sessionData;
        callReroutingHandler_ = sessionContainer.GetCallReroutingHandler();
        TargetModeChangeCommand = new SmartRelayCommand<CallReroutingTargetMode>(ExecuteTargetModeChangeCommand);
        RedirectionConfigChangeCommand =
            new SmartRelayCommand<CallReroutingMode>(ExecuteRedirectionConfigChangeCommand);
        RedirectionControlCommand = new SmartRelayCommand(ExecuteRedirectionControlCommand);
    }

    public ICommand RedirectionControlCommand
    {
        get;
    }

    public ICommand RedirectionConfigChangeCommand
    {
        get;
    }

    public ICommand TargetModeChangeCommand
    {
        get;
    }

    public string DisplayName => "CallReroutingConfigurationViewModel";

    /// <summary>
    /// Each setter that passes a callback to SetProperty re-raises CanChangeConfiguration and
    /// CanToggle, because both are computed from the current form state.
    /// </summary>
    public VCardViewModel RedirectionTarget
    {
        get => redirectionTarget_;
        set => SetProperty(ref redirectionTarget_, value, null,
                           mode =>
                           {
                               OnPropertyChanged(nameof(CanChangeConfiguration));
                               OnPropertyChanged(nameof(CanToggle));
                           });
    }

    /// <summary>
    /// Swaps which vCard is hidden from TargetList. The previous entry's card is put back, then the
    /// card whose RedirectionAddress equals the new key is removed, so an entry is not offered
    /// itself as a target. A null selection just forgets the card.
    /// </summary>
    public CallReroutingViewModel SelectedCallReroutingViewModel
    {
        get => selectedCallReroutingViewModel_;
        set
        {
            SetProperty(ref selectedCallReroutingViewModel_, value);
            if (currentVCard_ != null)
            {
                TargetList.Add(currentVCard_);
            }

            if (value == null)
            {
                currentVCard_ = null;
                return;
            }

            currentVCard_ =
            TargetList.FirstOrDefault(x => x.RedirectionAddress.Equals(value.Key));

            if (currentVCard_ != null)
            {
                TargetList.Remove(currentVCard_);
            }

            // Voice mail is offered for users and groups. On a CTI client this is replaced by
            // whether the session's rerouting address is set and equals the selected key.
            CanVoiceMail = value.EntityType == VCardViewModelType.User ||
                           value.EntityType == VCardViewModelType.Group;

            if (sessionData_.IsCtiClient)
            {
                CanVoiceMail = !string.IsNullOrEmpty(sessionData_.CallReroutingAddress) &&
                               Equals(sessionData_.CallReroutingAddress, value.Key);
            }

            // Runs after currentVCard_ is set, because parsing compares the stored target with
            // that card's call number.
            LoadRedirectionData(value);

            OnPropertyChanged(nameof(CanChangeConfiguration));
            OnPropertyChanged(nameof(CanToggle));
        }
    }

    public CallReroutingTargetMode TargetMode
    {
        get => targetMode_;
        set => SetProperty(ref targetMode_, value, null,
                           mode =>
                           {
                               OnPropertyChanged(nameof(CanChangeConfiguration));
                               OnPropertyChanged(nameof(CanToggle));
                           });
    }

    public CallReroutingMode RedirectionMode
    {
        get => redirectionMode_;
        set => SetProperty(ref redirectionMode_, value, null,
                           mode =>
                           {
                               OnPropertyChanged(nameof(CanChangeConfiguration));
                               OnPropertyChanged(nameof(CanToggle));
                           });
    }

    public TimeSpanType RouteCallAfter
    {
        get => routeCallAfter_;
        set => SetProperty(ref routeCallAfter_, value, null,
                           mode =>
                           {
                               OnPropertyChanged(nameof(CanChangeConfiguration));
                               OnPropertyChanged(nameof(CanToggle));
                           });
    }

    public string RedirectionControlContent
    {
        get => redirectionControlContent_;
        set => SetProperty(ref redirectionControlContent_, value);
    }

    public string ExternalTarget
    {
        get => externalTarget_;
        set => SetProperty(ref externalTarget_, value, null,
                           mode =>
                           {
                               OnPropertyChanged(nameof(CanChangeConfiguration));
                               OnPropertyChanged(nameof(CanToggle));
                           });
    }

    public bool CanVoiceMail
    {
        get => canVoiceMail_;
        set => SetProperty(ref canVoiceMail_, value);
    }

    public bool TimedOrBusy
    {
        get => timedOrBusy_;
        set => SetProperty(ref timedOrBusy_, value);
    }

    public bool IsActivated
    {
        get => isActivated_;
        set
        {
            SetProperty(ref isActivated_, value);
            // Keeps the control button label in step: an active rerouting shows the translated
            // Deactivate text, an inactive one shows Activate.
            RedirectionControlContent = Translator<UIStrings>.Translate(IsActivated ? "Deactivate" : "Activate", Translator.CurrentCulture);
        }
    }

    public bool IsVoiceMail
    {
        get => isVoiceMail_;
        set => SetProperty(ref isVoiceMail_, value);
    }

    public bool HasPermission
    {
        get => hasPermission_;
        set => SetProperty(ref hasPermission_, value);
    }

    /// <summary>
    /// Set when a request is sent and cleared by the update handler. It raises both capability
    /// flags because each of them checks it.
    /// </summary>
    public bool IsTransitioning
    {
        get => isTransitioning_;
        set
        {
            SetProperty(ref isTransitioning_, value);
            OnPropertyChanged(nameof(CanChangeConfiguration));
            OnPropertyChanged(nameof(CanToggle));
        }
    }

    /// <summary>
    /// Form fields are editable only with permission, only while the rerouting is inactive and only
    /// while no request is pending.
    /// </summary>
    public bool CanChangeConfiguration
    {
        get
        {
            if (HasPermission == false)
            {
                return false;
            }

            if (IsActivated)
            {
                return false;
            }
            
            if (IsTransitioning)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Activating or deactivating needs permission, no pending request and a form that passes
    /// CheckConfiguration.
    /// </summary>
    public bool CanToggle
    {
        get
        {
            if (HasPermission == false)
            {
                return false;
            }

            if (IsTransitioning)
            {
                return false;
            }

            if (CheckConfiguration() == false)
            {
                return false;
            }
            
            return true;
        }
    }

    /// <summary>
    /// Subscribes before requesting the list, so an update raised during retrieval already reaches
    /// this view model. The four delay labels are rebuilt on each opening in the current culture.
    /// </summary>
    public void PageOpening(IReadOnlyCollection<VCardViewModel> redirectionTargets,
                            CallReroutingViewModel              initialCallReroutingViewModel)
    {
        callReroutingHandler_.CallReroutingViewModelUpdated += CallReroutingHandler_CallReroutingViewModelUpdated;
        callReroutingHandler_.RetrieveCallReroutingViewModelItemList();

        TimespanKeys.Clear();
        TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.FiveSeconds.ToString(),    Translator.CurrentCulture));
        TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TenSeconds.ToString(),     Translator.CurrentCulture));
        TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.FifteenSeconds.ToString(), Translator.CurrentCulture));
        TimespanKeys.Add(Translator<UIStrings>.Translate(TimeSpanType.TwentySeconds.ToString(),  Translator.CurrentCulture));
        // The target list and the selection are set on the dispatcher in this order, so the
        // selection setter finds and hides the entry's own card in the new list.
        dispatcher_.InvokeAsync(() =>
        {
            TargetList.Clear();
            foreach (var target in redirectionTargets)
            {
                TargetList.Add(target);
            }

            SelectedCallReroutingViewModel = initialCallReroutingViewModel;
            OnPropertyChanged(nameof(CanChangeConfiguration));
            OnPropertyChanged(nameof(CanToggle));
        });
    }

    /// <summary>
    /// Unsubscribes and forgets the hidden card. The list itself is cleared later on the
    /// dispatcher.
    /// </summary>
    public void PageClosing(bool isShutdown = false)
    {
        callReroutingHandler_.CallReroutingViewModelUpdated -= CallReroutingHandler_CallReroutingViewModelUpdated;
        currentVCard_ = null;

        dispatcher_.InvokeAsync(() =>
        {
            TargetList.Clear();
        });

        // The rest runs only on shutdown, detaching again if a handler exists.
        if (isShutdown == false)
        {
            return;
        }

        if (callReroutingHandler_ != null)
        {
            callReroutingHandler_.CallReroutingViewModelUpdated -= CallReroutingHandler_CallReroutingViewModelUpdated;
        }
    }

    /// <summary>
    /// Prefers the live Value over StoredValue. IsActivated then follows whether a live Value
    /// exists, overriding what parsing set, so a stored-only configuration shows as inactive.
    /// Permission is the inverse of IsReadOnly and is left unchanged for a null entry.
    /// </summary>
    private void LoadRedirectionData(CallReroutingViewModel value)
    {
        if (value == null || (string.IsNullOrEmpty(value.Value) && string.IsNullOrEmpty(value.StoredValue)))
        {
            Logger.Debug("No redirection found, clearing all settings.");
            FillPropertiesFromValue(string.Empty);
        }
        else
        {
            var any = !string.IsNullOrEmpty(value.Value);
            var val = any ? value.Value : value.StoredValue;
            FillPropertiesFromValue(val);
            IsActivated = any;
        }

        if (value != null)
        {
            HasPermission = value.IsReadOnly == false;
        }
    }

    /// <summary>
    /// Switching target kind clears the fields the new kind does not use. Internal drops the
    /// external number, external drops the contact, and voice mail drops both.
    /// </summary>
    private void ExecuteTargetModeChangeCommand(CallReroutingTargetMode targetModeParam)
    {
        TargetMode = targetModeParam;
        switch (TargetMode)
        {
            case CallReroutingTargetMode.Internal:
                ExternalTarget = string.Empty;
                break;
            case CallReroutingTargetMode.External:
                RedirectionTarget = null;
                break;
            case CallReroutingTargetMode.VoiceMail:
                RedirectionTarget = null;
                ExternalTarget    = string.Empty;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ExecuteRedirectionConfigChangeCommand(CallReroutingMode callReroutingMode)
    {
        RedirectionMode = callReroutingMode;
    }

    /// <summary>
    /// IsTransitioning stays set until the handler's update event for this key resets it. An active
    /// rerouting is deactivated; otherwise a value is built from the form and sent with the
    /// selected entry.
    /// </summary>
    private void ExecuteRedirectionControlCommand()
    {
        IsTransitioning = true;
        var forward = selectedCallReroutingViewModel_;
        if (IsActivated)
        {
            callReroutingHandler_.DeactivateCallRerouting(selectedCallReroutingViewModel_);
        }
        else
        {
            if (TryGetCallReroutingValue(out var calculatedValue))
            {
                callReroutingHandler_.ActivateCallRerouting(forward, calculatedValue);
            }
        }
    }

    /// <summary>
    /// Parses target,seconds,flag. For example, 1234,10,true gives target 1234, Delayed mode with
    /// TenSeconds, TimedOrBusy true and IsActivated true. A negative seconds field gives Permanent,
    /// and zero gives Off.
    /// </summary>
    public void FillPropertiesFromValue(string redirectionSource)
    {
        Logger.Trace("Filling properties with data from [{0}] ",
                          string.IsNullOrEmpty(redirectionSource) ? string.Empty : redirectionSource);
        // An empty source, or a selected non-room entry whose own card was not found, resets
        // everything to off and inactive.
        if ((currentVCard_ == null && selectedCallReroutingViewModel_ != null 
                                   && selectedCallReroutingViewModel_.EntityType != VCardViewModelType.Room) ||
            string.IsNullOrEmpty(redirectionSource))
        {
            ExternalTarget   = string.Empty;
            RedirectionTarget = null;
            RouteCallAfter   = TimeSpanType.Inactive;
            IsVoiceMail      = false;
            RedirectionMode    = CallReroutingMode.Off;
            IsActivated    = false;
            return;
        }

        var split = redirectionSource.Split(',');
        // A value without exactly three parts falls back to a delayed internal form and leaves
        // IsActivated untouched.
        if (split.Length != 3)
        {
            ExternalTarget   = string.Empty;
            RedirectionTarget = null;
            RouteCallAfter   = TimeSpanType.Inactive;
            RedirectionMode    = CallReroutingMode.Delayed;
            TargetMode       = CallReroutingTargetMode.Internal;
            IsVoiceMail      = false;
            return;
        }

        var target = split[0];
        // A target equal to the entry's own number means rerouting to its own voice mail.
        if (currentVCard_ != null && target == currentVCard_.CallNumber)
        {
            ExternalTarget    = string.Empty;
            RedirectionTarget = null;
            TargetMode        = CallReroutingTargetMode.VoiceMail;
            IsVoiceMail       = true;
        }
        else
        {
            // Targets carrying the server id prefix are internal entities, matched by the id after
            // ServerId/. Other targets are matched by call number. A target that matches nothing
            // is treated as an external number.
            var isLocal = target.StartsWith(sessionData_.ServerId);
            VCardViewModel vc = null;
            if (isLocal)
            {
                var targetEntity = target.Replace(sessionData_.ServerId + "/", "");
                vc               = TargetList.FirstOrDefault(x => x.EntityId == targetEntity);
            }
            else
            {
                vc = TargetList.FirstOrDefault(x => x.CallNumber == target);
            }

            if (vc != null)
            {
                ExternalTarget    = string.Empty;
                RedirectionTarget = vc;
                TargetMode        = CallReroutingTargetMode.Internal;
                IsVoiceMail       = false;
            }
            else
            {
                ExternalTarget    = target;
                RedirectionTarget = null;
                TargetMode        = CallReroutingTargetMode.External;
                IsVoiceMail       = false;
            }
        }

        var time = 0;
        // An unparsable seconds field counts as zero, which means Off.
        if (int.TryParse(split[1], out var timeVal))
        {
            time = timeVal;
        }

        if (time < 0)
        {
            RedirectionMode = CallReroutingMode.Permanent;
            TimedOrBusy      = false;
        }
        else if (time == 0)
        {
            RedirectionMode = CallReroutingMode.Off;
            RouteCallAfter   = TimeSpanType.Inactive;
            TimedOrBusy      = false;
        }
        else
        {
            RedirectionMode = CallReroutingMode.Delayed;
            RouteCallAfter   = GeTimeSpanTypeFromTime(time);
            // An unparsable flag leaves TimedOrBusy as it was.
            if (bool.TryParse(split[2], out var delayedOrBusy))
            {
                TimedOrBusy = delayedOrBusy;
            }
        }

        IsActivated = true;
    }

    /// <summary>
    /// Rounds seconds to the nearest offered delay. Up to 2 gives Inactive, 3 to 7 gives five
    /// seconds, 8 to 12 ten, 13 to 17 fifteen, and anything higher twenty. For example, 10 gives
    /// TenSeconds.
    /// </summary>
    private TimeSpanType GeTimeSpanTypeFromTime(int time)
    {
        if (time < 0)
        {
            return TimeSpanType.Inactive;
        }

        if (time <= 2)
        {
            return TimeSpanType.Inactive;
        }

        if (time <= 7)
        {
            return TimeSpanType.FiveSeconds;
        }

        if (time <= 12)
        {
            return TimeSpanType.TenSeconds;
        }

        if (time <= 17)
        {
            return TimeSpanType.FifteenSeconds;
        }

        return TimeSpanType.TwentySeconds;
    }

    /// <summary>
    /// Voice mail keeps the session's own call number as target. Internal contacts use their call
    /// number, and other entities use ServerId/EntityId, the form FillPropertiesFromValue strips
    /// again. Internal mode assumes RedirectionTarget is set, which CheckConfiguration requires
    /// before CanToggle allows the command.
    /// </summary>
    private bool TryGetCallReroutingValue(out string calculatedValue)
    {
        calculatedValue = string.Empty;

        var target = sessionData_.CallNumber;
        if (TargetMode == CallReroutingTargetMode.External)
        {
            target = ExternalTarget;
        }
        else if (TargetMode == CallReroutingTargetMode.Internal)
        {
            target = RedirectionTarget.EntityType == VCardViewModelType.Contact
                         ? RedirectionTarget.CallNumber
                         : sessionData_.ServerId + "/" + RedirectionTarget.EntityId;
        }

        if (TryGetCallReroutingValue(target, out var result) == false)
        {
            return false;
        }

        calculatedValue = result;
        Logger.Trace("Created value for redirection [{0}]", calculatedValue);
        return true;
    }

    /// <summary>
    /// Fails only for an empty target. Off encodes seconds 0 with flag false, and Permanent encodes
    /// -1 with true. Delayed encodes the numeric RouteCallAfter value with TimedOrBusy in lower
    /// case.
    /// </summary>
    private bool TryGetCallReroutingValue(string target, out string value)
    {
        value = string.Empty;

        if (string.IsNullOrEmpty(target))
        {
            return false;
        }

        if (RedirectionMode == CallReroutingMode.Off)
        {
            value = string.IsNullOrEmpty(target) ? string.Empty : target + ",0,false";
        }
        else if (RedirectionMode == CallReroutingMode.Permanent)
        {
            value = string.IsNullOrEmpty(target) ? string.Empty : target + ",-1,true";
        }
        else
        {
            value = string.IsNullOrEmpty(target)
                        ? string.Empty
                        : $"{target},{(int)RouteCallAfter},{TimedOrBusy.ToString().ToLowerInvariant()}";
        }

        return true;
    }

    private void CallReroutingHandler_CallReroutingViewModelUpdated(
        object sender, ItemEventArgs<CallReroutingViewModel> e)
    {
        dispatcher_.InvokeAsync(() =>
        {
            // Only updates for the selected entry are shown.
            if (selectedCallReroutingViewModel_ == null ||
                !Equals(e.Item.Key, selectedCallReroutingViewModel_.Key))
            {
                return;
            }

            IsActivated = e.Item.IsActive;
            // Without a live Value the stored one fills the form. IsActivated is then forced
            // false, because a successful parse sets it true.
            if (string.IsNullOrEmpty(e.Item.Value))
            {
                FillPropertiesFromValue(e.Item.StoredValue);
                IsActivated = false;
            }
            else
            {
                FillPropertiesFromValue(e.Item.Value);
            }

            // Ends the pending state started by ExecuteRedirectionControlCommand, re-enabling
            // editing and toggling.
            IsTransitioning = false;
            OnPropertyChanged(nameof(CanToggle));
        });
    }

    /// <summary>
    /// Internal mode needs a non-room target, external mode a non-empty number, and voice mail
    /// needs CanVoiceMail. Any other mode throws.
    /// </summary>
    private bool CheckConfiguration()
    {
        switch (targetMode_)
        {
            case CallReroutingTargetMode.Internal:
                if (RedirectionTarget == null
                    || RedirectionTarget.EntityType == VCardViewModelType.Room)
                {
                    return false;
                }

                break;
            case CallReroutingTargetMode.External:
                if (string.IsNullOrEmpty(ExternalTarget))
                {
                    return false;
                }

                break;
            case CallReroutingTargetMode.VoiceMail:
                if (CanVoiceMail == false)
                {
                    return false;
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return true;
    }
}
