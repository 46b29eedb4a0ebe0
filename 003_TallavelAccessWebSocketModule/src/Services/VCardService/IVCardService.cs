/*
 * Declares the VCard service contract and the two enums its data uses. Callers subscribe to or
 * unsubscribe from the VCard list and presence state points, and create, modify or delete VCards.
 * Each of these calls returns a Guid, while replies, list contents and status changes come back
 * through the four events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.WebSocketModule.Services.VCardService
{
    /// <summary>
    /// VCards = directories, users, doors
    /// </summary>
    public interface IVCardService : ICommonService
    {
        event EventHandler<RequestResponseEventArgs> VCardOperationCompleted;
        event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;
        event EventHandler<ItemListRetrievedEventArgs<VCard>> VCardListUpdatedReceived;
        /// <summary>
        /// Carries state point updates whose value type is the VCardStatus enum declared below.
        /// </summary>
        event EventHandler<ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>>> StatePointUpdatesReceived;
        Guid SubscribeVCardList();
        Guid UnsubscribeVCardList();
        Guid SubscribePresenceStatus(IReadOnlyCollection<string> statePointAddresses);
        Guid UnsubscribePresenceStatus(IReadOnlyCollection<string> statePointAddresses);
        Guid CreateVCard(VCard vCard);
        Guid ModifyVCard(VCard vCard);
        Guid DeleteVCard(VCard vCard);
    }

    /// <summary>
    /// Unlike VCardType, this enum has no Description attributes, so its JSON form is set entirely
    /// by VCardStatusJsonConverter; values run explicitly from 0 to 5.
    /// </summary>
    [JsonConverter(typeof(VCardStatusJsonConverter))]
    public enum VCardStatus
    {
        Idle = 0,
        Offline = 1,
        Ring = 2,
        Call = 3,
        Busy = 4,
        DND = 5,
}

    [JsonConverter(typeof(DescribedEnumConverter<VCardType>))]
    public enum VCardType
    {
        [Description("intern")]
        Intern = 0,
        /// <summary>
        /// The wire text need not match the member name: Door is described as "entrance", and
        /// Intern and Extern as "intern" and "extern".
        /// </summary>
        [Description("entrance")]
        Door = 1,
        [Description("extern")]
        Extern = 2,
        [Description("asc")]
        ASC = 3,
        [Description("asht")]
        ASHT = 4,
        [Description("group")]
        Group = 5,
        [Description("light")]
        Light = 6,
        [Description("access")]
        Access = 7,
        [Description("mobile")]
        Mobile = 8,
    }
}
