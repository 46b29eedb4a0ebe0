/*
 * Kinds of alarm: six named hazards, two custom slots and an update.
 */
namespace Tallavel.Access.BusinessLogic.MessagingHandling.Entities
{
    public enum AlarmType
    {
        Fire,

        Gas,

        Bomb,

        Avalanche,

        Blizzard,

        Earthquake,

        Custom1,

        Custom2,

        Update,
    }
}
