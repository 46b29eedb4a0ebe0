/*
 * Names the keys and status signals a headset can report, from hook and dial pad keys to volume,
 * connection and link states.
 */
namespace Tallavel.Access.BusinessLogic.HeadsetHandling
{
    public enum HeadsetKey
    {
        /// <summary>
        /// Value zero, so an unset HeadsetKey reads as Undefined.
        /// </summary>
        Undefined,

        OffHook,

        Mute,

        Flash,

        Redial,

        /// <summary>
        /// Key0 to Key9 are consecutive, so digit d maps to Key0 + d; Key7 is Key0 + 7.
        /// </summary>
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

        HeadsetJackConnected,

        OnHook,

        // The hook button of a Fenlario headset: pressed takes the line, released hangs up.
        HookPressed = OffHook,

        HookReleased = OnHook,
    }
}
