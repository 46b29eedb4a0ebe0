/*
 * Plays one fixed jingle each for logon, logoff, message, warning and alarm.
 */
namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    public interface ISystemSoundHandler
    {
        void PlayLogonJingle();

        void PlayLogoffJingle();

        void PlayMessageJingle();

        void PlayWarningJingle();

        void PlayAlarmJingle();
    }
}
