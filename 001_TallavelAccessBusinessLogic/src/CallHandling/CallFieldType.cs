using Tallavel.Access.DataPlugin.Entities.Video;

namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// The call handling's names for the type of a call field entry.
    /// </summary>
    public static class CallFieldType
    {
        /// <summary>
        /// A call from the door of the flat (storey call), which opens no entrance door.
        /// </summary>
        public const CallFieldCallType StoreyCall = CallFieldCallType.StoreyCall;
    }
}
