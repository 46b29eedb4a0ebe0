namespace ObmeVia
{
    /// <summary>
    /// This enum holds the possible sources of the button event; speaker buttons
    /// or buttons in the OS accessible via a headset.
    /// </summary>
    public enum ButtonId
    {
        /// <summary>
        /// Every member has an explicit value, consecutive from 0x0000 to 0x002A, so reordering
        /// members leaves their numbers unchanged.
        /// </summary>
        Undefined           = 0x0000,
        OffHook             = 0x0001,
        Mute                = 0x0002,
        Flash               = 0x0003,
        Redial              = 0x0004,
        Key0                = 0x0005,
        Key1                = 0x0006,
        Key2                = 0x0007,
        Key3                = 0x0008,
        Key4                = 0x0009,
        Key5                = 0x000A,
        Key6                = 0x000B,
        Key7                = 0x000C,
        Key8                = 0x000D,
        Key9                = 0x000E,
        KeyStar             = 0x000F,
        KeyPound            = 0x0010,
        KeyClear            = 0x0011,
        Online              = 0x0012,
        SpeedDial           = 0x0013,
        VoiceMail           = 0x0014,
        LineBusy            = 0x0015,
        RejectCall          = 0x0016,
        OutOfRange          = 0x0017,
        PseudoOffHook       = 0x0018,
        Button1             = 0x0019,
        Button2             = 0x001A,
        Button3             = 0x001B,
        VolumeUp            = 0x001C,
        VolumeDown          = 0x001D,
        FireAlarm           = 0x001E,
        JackConnection      = 0x001F,
        QdConnection        = 0x0020,
        HeadsetConnection   = 0x0021,
        Ringer              = 0x0022,    //Device requested to ring state 
        OnHold              = 0x0023,    //Device requested to hold state
        BusyLight           = 0x0024,    //Busy light state changed 
        AudioLink           = 0x0025,    //PCaudio Connection state changed
        CommunicationLink   = 0x0026,    //Communication Link state changed
        IdleBusy            = 0x0027,
        HeadsetDocked       = 0x0028,
        HeadsetQdConnected  = 0x0029,
        HeadsetJackConnected= 0x002A
    }

    /// <summary>
    /// This enum defines the possible client states.
    /// </summary>
    public enum ClientStateId
    {
        /// <summary>The client is not ready for telephony</summary>
        NotReadyForTelephony = 0,

        /// <summary>The client is ready for telephony</summary>
        ReadyForTelephony = 1,
    }

    /// <summary>
    /// This enum defines the possible control types of the settings.
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// Radio Button.
        /// </summary>
        RadioButton = 0,
        /// <summary>
        /// Toggle Button.
        /// </summary>
        ToggleButton = 1,
        /// <summary>
        /// Combo Box.
        /// </summary>
        ComboBox = 2,
        /// <summary>
        /// Drop Down.
        /// </summary>
        DropDown = 3,
        /// <summary>
        /// Label.
        /// </summary>
        Label = 4,
        /// <summary>
        /// TextBox.
        /// </summary>
        TextBox = 5,
        /// <summary>
        /// Button.
        /// </summary>
        Button = 6,
        /// <summary>
        /// ControlType unknown.
        /// </summary>
        Unknown = 7
    }

    /// <summary>
    /// Only Byte and String exist. DeviceSettings reads and writes current values only for these
    /// two types.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Byte.
        /// </summary>
        Byte = 0,
        /// <summary>
        /// String.
        /// </summary>
        String = 1,
    }

    /// <summary>
    /// This enum defines the possible device list type.
    /// </summary>
    public enum DeviceListtype
    {
        /// <summary>
        /// Search List.
        /// </summary>
        SearchResult = 0,
        /// <summary>
        /// Paired List.
        /// </summary>
        PairedDevices = 1,
    }

    /// <summary>
    /// This enum holds the possible errors return from various API's.
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Return OK
        /// </summary>
        ReturnOk = 0x00,
        /// <summary>
        /// Device state is unknown.
        /// </summary>
        DeviceUnknown = 0x01,
        /// <summary>
        /// Device did not accept input.
        /// </summary>
        DeviceInvalid = 0x02,
        /// <summary>
        /// Requested operation is not supported, example not MSOC device.
        /// </summary>
        NotSupported = 0x03,
        /// <summary>
        /// One of the parameter is failed.
        /// </summary>
        ReturnParameterFail = 0x04,
        /// <summary>
        /// No information gathered.
        /// </summary>
        NoInformation = 0x05,
        /// <summary>
        /// It is network error.
        /// </summary>
        NetworkRequestFail = 0x06,
        /// <summary>
        /// It is device write fail.
        /// </summary>
        DeviceWriteFail = 0x07,
        /// <summary>
        /// Factory reset not support by hardware, only support software toggling.
        /// </summary>
        NoFactoryResetSupported = 0x08,
        /// <summary>
        /// Device has accepted input
        /// </summary>
        DeviceLock = 0x09,
        /// <summary>
        /// Device has not accepted input
        /// </summary>
        DeviceNotLock = 0x0A,
        /// <summary>
        /// It is system error.
        /// </summary>
        SystemError = 0x0B,
        /// <summary>
        /// It is device bad state.
        /// </summary>
        DeviceBadState = 0x0C,
        /// <summary>
        /// Device removed before/while locking the device. 
        /// </summary>
        DeviceRemoved = 0x0D,
    }

    /// <summary>
    /// This enum holds the possible errors return while downloading settings from the cloud.
    /// </summary>
    public enum ErrorStatus
    {
        /// <summary>
        /// No error.
        /// </summary>
        NoError = 0x00,
        /// <summary>
        /// SSL error.
        /// </summary>
        SslError = 0x01,
        /// <summary>
        /// Certificate error.
        /// </summary>
        CertError = 0x02,
        /// <summary>
        /// Network error.
        /// </summary>
        NetworkError = 0x03,
        /// <summary>
        /// Download error.
        /// </summary>
        DownloadError = 0x04,
        /// <summary>
        /// XML parse error.
        /// </summary>
        ParseError = 0x05,
        /// <summary>
        /// Some other error.
        /// </summary>
        OtherError = 0x06,
    }
}
