/*
 * Declares an empty public class with no members.
 */
namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    public class AudioDeviceHelper
    {
    }
}
