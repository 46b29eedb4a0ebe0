/*
 * Lists the commands a message's meta can carry, grouped by prefix into client, contact, state
 * point and table requests.
 */
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.AccessMessages
{
    public enum MetaCommand
    {
        Default = 0,

        /// <summary>
        /// UsedImplicitly tells JetBrains tools these members are reached without direct
        /// references, so they are not flagged as unused.
        /// </summary>
        [UsedImplicitly]Client__Hello,

        [UsedImplicitly]Client__Login,

        [UsedImplicitly]Client__Get_Info,

        [UsedImplicitly]Client__Set_Password,

        [UsedImplicitly]Client__Subscribe,

        [UsedImplicitly]Client__Unsubscribe,

        [UsedImplicitly]Client__Updated,

        [UsedImplicitly]Client__Video_Start_H264,

        [UsedImplicitly]Client__Video_Stop_H264,

        [UsedImplicitly]Client__GrabPic,

        [UsedImplicitly]Client__Assistant_Call,

        [UsedImplicitly]Client__Announcement,

        [UsedImplicitly]Client__Close,

        [UsedImplicitly]Contact__List,

        [UsedImplicitly]Contact__Add_Record,

        [UsedImplicitly]Contact__Update_Record,

        [UsedImplicitly]Contact__Delete_Record,

        [UsedImplicitly]Contact__Delete_Records_By_Mask,

        [UsedImplicitly]StatePoint__List,

        [UsedImplicitly]StatePoint__Get,

        [UsedImplicitly]StatePoint__Set,

        [UsedImplicitly]Table__Get_Attachment,

        [UsedImplicitly]Table__Get,

        [UsedImplicitly]Table__Delete_Record,

        [UsedImplicitly]Table__Update,

        [UsedImplicitly]Table__UpdateByKey,

        [UsedImplicitly]Table__Download,

        [UsedImplicitly]Table__Find,

        /// <summary>
        /// Members take numbers from declaration order after Default = 0, so this one is 29; adding
        /// members anywhere but the end shifts the numbers of those after it, which changes any
        /// command stored or sent as an integer.
        /// </summary>
        [UsedImplicitly]Contact__Get_Records,
    }
}
