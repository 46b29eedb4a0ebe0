/*
 * Keys and states reported as button input. The connector casts the device service's numeric
 * button id straight to this enum, so each member's value must match that id.
 */
namespace Tallavel.Access.FenlarioPlugin
{
    public enum FenlarioKey
    {
        Undefined = 0,
        OffHook = 1,
        /// <summary>
        /// Members after OffHook count up by one implicitly, so Mute is 2, Flash 3, Redial 4 and
        /// Key0 5.
        /// </summary>
        Mute,
        Flash,
        Redial,
        Key0,
        Key1,
        Key2,
        Key3,
        Key4,
        Key5,
        Key6,
        Key7,
        Key8,
        Key9,
        KeyStar,
        KeyPound,
        KeyClear,
        Online,
        SpeedDial,
        VoiceMail,
        LineBusy,
        RejectCall,
        OutOfRange,
        PseudoOffHook,
        Button1,
        Button2,
        Button3,
        VolumeUp,
        VolumeDown,
        FireAlarm,
        JackConnection,
        QdConnection,
        HeadsetConnection,
        Ringer,
        OnHold,
        BusyLight,
        AudioLink,
        CommunicationLink,
        IdleBusy,
        HeadsetDocked,
        HeadsetQdConnected,
        HeadsetJackConnected
    }
}
