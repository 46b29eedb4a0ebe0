using System;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the HIS device representation object.
    /// </summary>
    public interface IDevice : IBluetoothAdapter, ISettings, IConfigurableButtonEvents, IDisposable
    {
        /// <summary>
        /// IDevice combines Bluetooth, settings, button focus and IDisposable, so each device a
        /// caller holds should be disposed.
        /// </summary>
        string VariantType { get; }
        string ElectronicSerialNumber { get; }
        /// <summary>
        /// ProductId is an int, while the other identifiers here are strings.
        /// </summary>
        int ProductId { get; }
        string Name { get; }
        string AudioDeviceName { get; }
        string FirmwareVersion { get; }
        string UsbDevicePath { get; }
        string DeviceInstanceId { get; }
        string ParentInstanceId { get; }
        string SerialNumber { get; }

        /// <summary>
        /// Holds one of the ErrorStatus codes, which describe failures while downloading settings
        /// from the cloud. GetErrorMessage returns the text for it.
        /// </summary>
        ErrorStatus ErrorStatus { get; }
        /// <summary>
        /// Gets the error message for ErrorStatus.
        /// </summary>
        /// <returns>Returns Error Message.</returns>
        string GetErrorMessage();

        /// <summary>
        /// Gets whether the device support telephony interface for making or answering calls.
        /// </summary>
        bool HasProprietaryHidTelephonyInterface { get; }

        /// <summary>
        /// Gets whether the device is Lync compliant.
        /// This requires the devices button list to mask the flash/recall buttons.
        /// </summary>
        bool IsLyncCompliant { get; }

        /// <summary>
        /// Gets whether the device supports In-Band ringer or not.
        /// </summary>
        bool IsInBandRingerSupported { get; }

        /// <summary>
        /// Gets whether the device supports out of band ringer or not.
        /// </summary>
        bool IsOutBandRingerSupported { get; }

        /// <summary>
        /// Sets whether the use in-band ringer or not.
        /// </summary>
        bool UseInBandRinger { get; set; }

        /// <summary>
        /// Gets whether the device support off hook state indication or not.
        /// </summary>
        bool IsHookStateSupported { get; }

        /// <summary>
        /// Gets whether the device support mute indication or not.
        /// </summary>
        bool IsMicrophoneMuteSupported { get; }

        /// <summary>
        /// Gets whether the device support call hold indication or not.
        /// </summary>
        bool IsCallOnHoldSupported { get; }

        /// <summary>
        /// Gets whether the device support call id or not.
        /// </summary>
        bool IsCallerIdSupported { get; }

        /// <summary>
        /// Gets whether the device support battery status or not.
        /// </summary>
        bool IsBatteryStatusSupported { get; }

        /// <summary>
        /// Gets whether the device support line busy indication or not.
        /// </summary>
        bool IsLineBusySupported { get; }

        /// <summary>
        /// Gets whether the device support out of range indication or not.
        /// </summary>
        bool IsOutOfRangeSupported { get; }

        /// <summary>
        /// Gets whether the device supports illuminating a busylight or not.
        /// </summary>
        bool IsSetBusylightSupported { get; }

        /// <summary>
        /// Gets whether the device supports notification of new messages on
        /// the VoIP system or not.
        /// </summary>
        bool IsMessageWaitingSupported { get; }

        /// <summary>
        /// Gets whether Device Connectivity checks QD connection or not.
        /// </summary>
        bool IsQdConnectionStateSupported { get; }

        /// <summary>
        /// Gets whether Device Connectivity checks Jack connection or not.
        /// </summary>
        bool IsJackConnectionStateSupported { get; }

        /// <summary>
        /// Gets whether the device support AudioLink.
        /// </summary>
        bool IsAudioLinkSupported { get; }

        /// <summary>
        /// Gets whether the device audio link is open or not.
        /// </summary>
        bool IsAudioLinkOpen { get; }

        /// <summary>
        /// Gets whether the device support communication link.
        /// </summary>
        bool IsCommunicationLinkSupported { get; }

        /// <summary>
        /// Gets whether the device communication link is open or not.
        /// </summary>
        bool IsCommunicationLinkOpen { get; }

        /// <summary>
        /// Gets whether the device is in mute state or not.
        /// </summary>
        bool IsMicrophoneMuted { get; }

        /// <summary>
        /// Gets whether the device is in ring state or not.
        /// </summary>
        bool IsRinging { get; }

        /// <summary>
        /// Gets whether the device is in off hook state or not.
        /// </summary>
        bool IsOffHook { get; }

        /// <summary>
        /// Gets whether the device is in on hold state or not.
        /// </summary>
        bool IsOnHold { get; }

        /// <summary>
        /// Gets whether the device is in line busy state or not.
        /// </summary>
        bool IsLineBusy { get; }

        /// <summary>
        /// Gets whether the headset is in range or not.
        /// </summary>
        bool IsOutOfRange { get; }

        /// <summary>
        /// Gets whether the busy light is on/off.
        /// </summary>
        bool IsBusylightOn { get; }


        /// <summary>
        /// Gets whether the headset is docked.
        /// </summary>
        bool IsHeadsetDocked { get; }

        /// <summary>
        /// Gets whether the headset is connected via QD.
        /// </summary>
        bool IsHeadsetQdConnected { get; }

        /// <summary>
        /// Gets whether the headset is connected via analog jack.
        /// </summary>
        bool IsHeadsetJackConnected { get; }

        /// <summary>
        /// Gets whether the device is locked or not.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Locks the device for exclusive access. User must call 
        /// unlock to release exclusive access.
        /// </summary>
        /// <returns>Returns whether the lock is successful or not.</returns>
        bool Lock();

        /// <summary>
        /// Unlocks the device so that others could access the device.
        /// Device must be locked by calling the lock method.
        /// </summary>
        /// <returns>Returns Unlock status.</returns>
        bool Unlock();

        /// <summary>
        /// Sets the off hook state of the device.
        /// </summary>
        void SetHookState(bool offHook);

        /// <summary>
        /// Sets the audio link state of the device.
        /// </summary>
        void SetAudioLinkState(bool linkOpen);

        /// <summary>
        /// Sets the communication link state of the device.
        /// </summary>
        void SetCommunicationLinkState(bool linkOpen);

        /// <summary>
        /// Mute/Unmute the microphone of the device.
        /// </summary>
        void SetMicrophoneMuted(bool muted);

        /// <summary>
        /// Sets ringer state.
        /// </summary>
        void SetRinger(bool ringing);

        /// <summary>
        /// Sets ringer state.
        /// </summary>
        void SetRinger(bool ringing, string callerId);

        /// <summary>
        /// Sets ringer state.
        /// </summary>
        void SetRinger(bool ringing, bool noRingTone);

        /// <summary>
        /// Sets the caller id number on device.
        /// </summary>
        void SetCallerId(string callerId);

        /// <summary>
        /// Sets the call on hold state of the device.
        /// </summary>
        void SetCallOnHold(bool onHold);

        /// <summary>
        /// Sets the message waiting state.
        /// </summary>
        void SetMessageWaiting(bool msgWaiting);

        /// <summary>
        /// Switch on/off the Busy Light on the headset.
        /// </summary>
        /// <param name="on">Is Busy Light on</param>
        void SetBusylightState(bool on);

        /// <summary>
        /// Gets the battery status of the device.
        /// </summary>
        BatteryStatus GetBatteryStatus();

        /// <summary>
        /// Gets the phone number of the device.
        /// </summary>
        string GetPhoneNumber(PhoneNumberId id);

        /// <summary>
        /// Selects the Proprietary Hid Telephony Interface of the device.
        /// </summary>
        void SelectProprietaryHidTelephonyInterface();

        /// <summary>
        /// Gets path to the headset thumbnail image on the client's machine.
        /// Please call this API again after add/update/remove device fired to get the latest image path. 
        /// </summary>
        string GetDeviceImageThumbnailPath();

        /// <summary>
        /// Gets path to the headset image on the client's machine.
        /// Please call this API again after add/update/remove device fired to get the latest image path. 
        /// </summary>
        string GetDeviceImagePath(); 

        /// <summary>
        /// Checks whether the device support factory reset or not.
        /// The Bluetooth UI bool checks if Bluetooth UI is active and it only valid for 
        /// wireless BT hardware.
        /// </summary>
        bool IsFactoryResetSupported(Boolean isBluetoothUi);

        /// <summary>
        /// Resets operational settings back to factory defaults.
        /// The Bluetooth UI bool checks if Bluetooth UI is active and it only valid for 
        /// wireless BT hardware.
        /// </summary>
        void FactoryReset(Boolean isBluetoothUi);

        /// <summary>
        /// Gets whether the device is FenlarioLink dongle device or not
        /// </summary>
        bool IsDongleDevice { get; }

        /// <summary>
        /// Gets DongleName of FenlarioLink dongle device
        /// </summary>
        string DongleName { get; }

        /// <summary>
        /// Gets a unique identifier for the device
        /// </summary>
        int DeviceId { get; }
    }
}
