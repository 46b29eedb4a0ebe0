/*
 * Wraps a telephony CallFieldEntry as a bindable call view model. Number, name, state and video
 * flags are computed from the wrapped entry on every read. Update swaps in a new entry and raises
 * PropertyChanged for the derived properties, so bindings read fresh values. Selection, mute,
 * hiding, video trailing and transfer target are held locally and survive updates. The porters
 * extension receives two callbacks so it can refresh these properties or signal camera
 * availability.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.VideoReceiverModule.Controls;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;

#pragma warning disable CS1591

namespace Tallavel.Access.DomainLogic.Handler.CallHandler;

public sealed class CallViewModel : PropertyChangedImplementation
{
    private IReadOnlyCollection<byte> image_;
    private VideoDisplayControl videoDisplayControl_;
    private bool isSelected_;
    private bool isForwardSource_;
    private bool isVideoTrailingActive_;
    private bool isHidden_;
    private bool isMuted_;

    private string unattendedTransferTarget_;

    public CallViewModel(CallFieldEntry callFieldEntry)
    {
        // The extension gets RefreshProperties and RefreshIsVideoDisplayAvailable as callbacks. It
        // is created before the entry is set.
        PortersExtension = new CallViewModelPortersExtension(RefreshProperties, RefreshIsVideoDisplayAvailable);
        WrappedCallFieldEntry = callFieldEntry;
        // Local creation time of the view model, not a time taken from the call entry.
        TimeStamp = DateTime.Now;
        // Computed once here and again in Update only when CallNumber changes.
        CleanPhoneNumber = CallNumber.ToCleanPhoneNumber();
    }

    public event EventHandler ImageControlChanged;
    public event EventHandler PortersCameraAvailabilityChanged;

    #region Properties

    public String Id
    {
        get
        {
            // SipCallId wins when present. Otherwise the entry Id is used, and "" when that is
            // null.
            if (!string.IsNullOrEmpty(WrappedCallFieldEntry.SipCallId))
            {
                return WrappedCallFieldEntry.SipCallId;
            }
            return WrappedCallFieldEntry.Id ?? "";
        }
    }

    public String CallNumber => WrappedCallFieldEntry != null
        ? PurgeCodingArtifacts(WrappedCallFieldEntry.RemotePhoneNumber)
        : string.Empty;

    public string CleanPhoneNumber { get; set; }

    /// <summary>
    /// The fallback uses the raw RemotePhoneNumber, without the %20 cleanup done for CallNumber.
    /// </summary>
    public String DisplayName => WrappedCallFieldEntry == null
        ? string.Empty
        : string.IsNullOrEmpty(WrappedCallFieldEntry.RemoteName)
            ? WrappedCallFieldEntry.RemotePhoneNumber
            : WrappedCallFieldEntry.RemoteName;

    public CallType CallType
    {
        get
        {
            var callType = CallType.DefaultCall;

            if (WrappedCallFieldEntry != null)
            {
                // The entry's call type is cast by numeric value. A null entry gives DefaultCall.
                callType = (CallType)WrappedCallFieldEntry.CallType;
            }

            return callType;
        }
    }

    public bool IsVideoTrailingActive
    {
        get => isVideoTrailingActive_;
        // State depends on this flag, so its change is raised as well.
        set => SetProperty(ref isVideoTrailingActive_, value, null, () => OnPropertyChanged(nameof(State)));
    }

    public bool IsIncoming => WrappedCallFieldEntry != null && WrappedCallFieldEntry.Incoming;

    public bool IsSelected { get => isSelected_; set => SetProperty(ref isSelected_, value); }

    /// <summary>
    /// Only a ringing incoming call maps to Second. Every other state maps to First.
    /// </summary>
    public CallListState CallListState => this.State == CallViewModelState.Ring
        ? CallListState.Second
        : CallListState.First;

    public CallViewModelState State
    {
        get
        {
            // Rings maps by direction: incoming gives Ring, outgoing gives Invite. Any status
            // outside these five throws.
            CallViewModelState result = WrappedCallFieldEntry.Status switch
            {
                CallFieldStatus.Initiated => CallViewModelState.Invite,
                CallFieldStatus.Rings => IsIncoming ? CallViewModelState.Ring : CallViewModelState.Invite,
                CallFieldStatus.Active => CallViewModelState.Online,
                CallFieldStatus.OnHold => CallViewModelState.OnHold,
                CallFieldStatus.Closed => CallViewModelState.Disconnecting,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // Video trailing overrides whatever the call status gives.
            if (isVideoTrailingActive_)
            {
                result = CallViewModelState.VideoWakeTime;
            }

            return result;
        }
    }

    public String OpenerAddress => WrappedCallFieldEntry == null
        ? string.Empty
        : WrappedCallFieldEntry.ReleaseAddress;

    public string LightAddress => WrappedCallFieldEntry == null
        ? string.Empty
        : WrappedCallFieldEntry.LightAddress;

    public IReadOnlyCollection<byte> Image { get => image_; set => SetProperty(ref image_, value); }

    public String VideoSourceEntity => WrappedCallFieldEntry == null
        ? string.Empty
        : string.IsNullOrEmpty(WrappedCallFieldEntry.VideoSource)
            ? string.Empty
            : WrappedCallFieldEntry.VideoSource;

    public String VideoSinkEntity => WrappedCallFieldEntry == null
        ? string.Empty
        : string.IsNullOrEmpty(WrappedCallFieldEntry.VideoSink)
            ? string.Empty
            : WrappedCallFieldEntry.VideoSink;

    public VideoDisplayControl VideoDisplayControl
    {
        get => videoDisplayControl_;
        set
        {
            SetProperty(ref videoDisplayControl_, value);
            // Raised after every assignment, whether or not the value changed.
            OnImageControlChanged();
        }
    }

    public bool IsForwardSource { get => isForwardSource_; set => SetProperty(ref isForwardSource_, value); }

    public Int32 CallVolume { get; set; }

    public bool IsMuted
    {
        get => isMuted_;
        set
        {
            isMuted_ = value;
            // Raises the change even when the value is the same.
            OnPropertyChanged(nameof(IsMuted));
        }
    }

    public bool IsVideoSource => WrappedCallFieldEntry != null && !string.IsNullOrEmpty(WrappedCallFieldEntry.VideoSource);

    public Boolean IsVideoSink
    {
        get
        {
            if (WrappedCallFieldEntry == null)
            {
                return false;
            }

            // Mailbox users and telephones are never video sinks, even when VideoSink is set.
            if (WrappedCallFieldEntry.RemoteEntityType is RemoteType.MailboxUser or RemoteType.Telephone)
            {
                return false;
            }

            return !string.IsNullOrEmpty(WrappedCallFieldEntry.VideoSink);
        }
    }

    /// <summary>
    /// A video source is enough on its own. A sink counts only while the porters camera is active.
    /// </summary>
    public bool IsVideoDisplayAvailable => IsVideoSource || (IsVideoSink && PortersExtension.IsPortersCameraActive);

    public DateTime TimeStamp { get; }

    public bool IsHidden
    {
        // Reads true for disconnecting or trailing calls whatever isHidden_ holds. The setter
        // changes only the stored flag.
        get => State is CallViewModelState.Disconnecting || IsVideoTrailingActive || isHidden_;
        set => SetProperty(ref isHidden_, value);
    }

    public bool HasVideoUpdates { get; set; }

    public CallViewModelPortersExtension PortersExtension { get; }

    public string UnattendedTransferTarget
    {
        get => unattendedTransferTarget_;
        set
        {
            unattendedTransferTarget_ = value;
            // Only the derived IsUnattendedSource is announced, not the target itself.
            OnPropertyChanged(nameof(IsUnattendedSource));
        }
    }

    public bool IsUnattendedSource => !string.IsNullOrEmpty(unattendedTransferTarget_);

    #endregion

    /// <summary>
    /// Replaced only through Update after construction.
    /// </summary>
    internal CallFieldEntry WrappedCallFieldEntry { get; private set; }

    internal int SipCallSessionId { get; set; }

    public override string ToString()
    {
        return string.Format("[CVM: Id '{0}', Incoming '{1}', Number '{2}', State '{3}', Type '{4}', IsSink '{5}', IsSource '{6}']", Id, IsIncoming, CallNumber, State, CallType, IsVideoSink, IsVideoSource);
    }

    private void OnImageControlChanged()
    {
        ImageControlChanged?.Invoke(this, EventArgs.Empty);
    }

    internal void Update(CallFieldEntry wrappedCallFieldEntry)
    {
        // Old values are kept so they can be compared once the new entry is in place.
        var numberBackup = CallNumber;
        var wasVideoSource = IsVideoSource;
        var oldVideoSource = VideoSourceEntity;

        WrappedCallFieldEntry = wrappedCallFieldEntry;

        if (numberBackup != CallNumber)
        {
            CleanPhoneNumber = CallNumber.ToCleanPhoneNumber();
        }

        RefreshProperties();

        // Example: a video source changing from "cam1" to "cam2" sets true. Staying empty on both
        // sides sets false.
        HasVideoUpdates = wasVideoSource != IsVideoSource || oldVideoSource != VideoSourceEntity;

        OnPropertyChanged(nameof(IsVideoSink));
        OnPropertyChanged(nameof(IsVideoSource));
        OnPropertyChanged(nameof(IsVideoDisplayAvailable));
    }

    internal void RefreshProperties()
    {
        OnPropertyChanged(nameof(CallNumber));
        OnPropertyChanged(nameof(DisplayName));
        OnPropertyChanged(nameof(CallType));
        OnPropertyChanged(nameof(State));
        OnPropertyChanged(nameof(IsHidden));
        OnPropertyChanged(nameof(CallListState));
        OnPropertyChanged(nameof(IsVideoSink));
        OnPropertyChanged(nameof(IsVideoSource));
        OnPropertyChanged(nameof(IsVideoDisplayAvailable));
        OnPropertyChanged(nameof(CleanPhoneNumber));
    }

    internal void RefreshIsVideoDisplayAvailable()
    {
        // Raises only this event, not PropertyChanged, so listeners must re-read
        // IsVideoDisplayAvailable themselves.
        PortersCameraAvailabilityChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Replaces each "%20" with a space, so "12%2034" becomes "12 34". Other percent sequences are
    /// left as they are, and null or empty input gives an empty string.
    /// </summary>
    private static string PurgeCodingArtifacts(string eCallCallNumber)
    {
        if (string.IsNullOrEmpty(eCallCallNumber))
        {
            return string.Empty;
        }

        if (eCallCallNumber.Contains("%20"))
        {
            return eCallCallNumber.Replace("%20", " ");
        }

        return eCallCallNumber;
    }
}
