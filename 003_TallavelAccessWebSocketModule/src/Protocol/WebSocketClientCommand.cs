/*
 * Enumerates the protocol commands, each tied to a dotted Description text grouped by area: CLIENT
 * for session, info, subscriptions, video and calls, CONTACT for address-book records, STATEPOINT
 * for state points and TABLE for record tables.
 */
namespace Tallavel.Access.WebSocketModule.Protocol
{
    using System.ComponentModel;

    public enum WebSocketClientCommand
    {
        /// <summary>
        /// None is value 0 and has no description, so an unset command field reads as None.
        /// </summary>
        None,

        [Description("CLIENT.HELLO")]
        ClientHello,
        [Description("CLIENT.LOGIN")]
        ClientLogin,
        [Description("CLIENT.LOGOUT")]
        ClientLogout,
        [Description("CLIENT.GET_INFO")]
        ClientGetInfo,
        [Description("CLIENT.SET_PASSWORD")]
        ClientSetPassword,
        [Description("CLIENT.SUBSCRIBE")]
        ClientSubscribe,
        [Description("CLIENT.UNSUBSCRIBE")]
        ClientUnsubscribe,
        [Description("CLIENT.UPDATED")]
        ClientUpdated,
        [Description("CLIENT.DELETED")]
        ClientDeleted,
        /// <summary>
        /// Video commands come in start and stop pairs: one pair for H264 streams and one for the
        /// porter's view.
        /// </summary>
        [Description("CLIENT.VIDEO_START_H264")]
        ClientVideoStartH264,
        [Description("CLIENT.VIDEO_STOP_H264")]
        ClientVideoStopH264,
        [Description("CLIENT.VIDEO_START_PORTER")]
        ClientVideoStartPorter,
        [Description("CLIENT.VIDEO_STOP_PORTER")]
        ClientVideoStopPorter,
        [Description("CLIENT.GRABPIC")]
        ClientGrabPic,
        [Description("CLIENT.ASSISTANT_CALL")]
        ClientAssistantCall,
        [Description("CLIENT.ANNOUNCEMENT")]
        ClientAnnouncement,
        [Description("CLIENT.CLOSE")]
        ClientClose,
        /// <summary>
        /// CONTACT commands cover listing, adding, updating and deleting single records, plus bulk
        /// deletion by mask.
        /// </summary>
        [Description("CONTACT.LIST")]
        ContactList,
        [Description("CONTACT.ADD_RECORD")]
        ContactAddRecord,
        [Description("CONTACT.UPDATE_RECORD")]
        ContactUpdateRecord,
        [Description("CONTACT.DELETE_RECORD")]
        ContactDeleteRecord,
        [Description("CONTACT.DELETE_RECORDS_BY_MASK")]
        ContactDeleteRecordsByMask,
        [Description("STATEPOINT.LIST")]
        StatePointList,
        [Description("STATEPOINT.GET")]
        StatePointGet,
        [Description("STATEPOINT.SET")]
        StatePointSet,
        /// <summary>
        /// TABLE commands include two update forms, UPDATE and UPDATEBYKEY, besides get, find,
        /// delete, download and attachment fetch.
        /// </summary>
        [Description("TABLE.GET_ATTACHMENT")]
        TableGetAttachment,
        [Description("TABLE.GET")]
        TableGet,
        [Description("TABLE.DELETE_RECORD")]
        TableDeleteRecord,
        [Description("TABLE.UPDATE")]
        TableUpdate,
        [Description("TABLE.UPDATEBYKEY")]
        TableUpdateByKey,
        [Description("TABLE.DOWNLOAD")]
        TableDownload,
        [Description("TABLE.FIND")]
        TableFind
    }
}
