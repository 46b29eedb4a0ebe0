/*
 * Holds the settings for one access client: login data set by the caller, details the server
 * reports through Update, and the porter camera list. The login and SIP passwords are kept only as
 * bytes protected with Windows data protection for the current user, using a random salt made per
 * instance, and are read back through GetPassword and GetSipPassword. The other types are event
 * argument types with get-only properties, built through static Create methods, plus base types
 * for state points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using System.Text.Json.Serialization;

#nullable enable

namespace Tallavel.Access.WebSocketModule.Services.Common
{
    public class ClientInfo
    {
        /// <summary>
        /// 32 random bytes passed as extra entropy to every Protect and Unprotect call; never
        /// stored or exposed, so where protection is available, bytes protected by one instance can
        /// only be read back by that same instance.
        /// </summary>
        private readonly byte[] salt_;
        private byte[]? password_;
        private byte[]? sipPassword_;

        public ClientInfo(string id)
        {
            Id = id;
            salt_ = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt_);
            }
        }

        public string Id { get; }
        public string? UserName { get; set; }
        /// <summary>
        /// Write-only. A non-empty value is stored protected; null or empty first replaces any
        /// stored password with an empty array and then throws ArgumentException, so GetPassword
        /// afterwards returns an empty string.
        /// </summary>
        public string? Password
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    password_ = Protect(Encoding.UTF8.GetBytes(value));
                }
                else
                {
                    password_ = Array.Empty<byte>();
                    throw new ArgumentException("Must not be null or empty", nameof(Password));
                }
            }
        }

        public IPAddress? ServerAddress { get; set; }
        public bool UseTls { get; set; }
        public string? SessionId { get; set; }
        public string? ServerId { get; set; }
        public string? EntityId { get; set; }
        public string? Name { get; set; }
        public AccessClientType ClientType { get; set; }
        public ClientPermission ClientPermission { get; set; }
        public bool IsCtiClient { get; set; }
        public string CtiEntityId { get; set; } = string.Empty;
        public string? CallNumber { get; set; }
        public string? SipAccount { get; set; }
        /// <summary>
        /// Same rules as Password: protected storage for non-empty values, an empty array plus
        /// ArgumentException otherwise.
        /// </summary>
        public string? SipPassword
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    sipPassword_ = Protect(Encoding.UTF8.GetBytes(value));
                }
                else
                {
                    sipPassword_ = Array.Empty<byte>();
                    throw new ArgumentException("Must not be null or empty", nameof(SipPassword));
                }
            }
        }
        public string? RedirAddress { get; set; }
        public string? DndAddress { get; set; }
        public string? PresenceAddress { get; set; }
        public int LateVideoTimeout { get; set; } = 5;
        public string DoorFunctionAddress { get; set; }
        public bool ManualImageMemory { get; set; }
        public string Language { get; set; } = "de";

        /// <summary>
        /// False until Update has set the camera list, and false for an empty list.
        /// </summary>
        public bool HasPortersCamera
        {
            get
            {
                var cameraArray = PortersCameraData;
                return cameraArray is not null && cameraArray.Any();
            }
        }

        /// <summary>
        /// Entity id of the first camera in the list, or an empty string when there is none.
        /// </summary>
        public string PrimaryPortersCamera
        {
            get
            {
                return HasPortersCamera
                    ? PortersCameraData.First().EntityId
                    : string.Empty;
            }
        }

        /// <summary>
        /// Null until Update runs; Update replaces a missing list with an empty array.
        /// </summary>
        public VideoCameraBase[] PortersCameraData { get; private set; }

        /// <summary>
        /// Returns an empty string when nothing or an empty array is stored; otherwise unprotects
        /// the stored bytes and decodes them as UTF-8.
        /// </summary>
        public string GetSipPassword()
        {
            return sipPassword_ == null || sipPassword_.Length == 0
                ? string.Empty
                : Encoding.UTF8.GetString(Unprotect(sipPassword_));
        }

        /// <summary>
        /// Same as GetSipPassword, for the login password.
        /// </summary>
        public string GetPassword()
        {
            return password_ == null || password_.Length == 0
                ? string.Empty
                : Encoding.UTF8.GetString(Unprotect(password_));
        }

        /// <summary>
        /// Protects with the instance salt under CurrentUser scope; on a CryptographicException the
        /// error is written to the console and null is returned.
        /// </summary>
        private byte[] Protect(byte[] data)
        {
            try
            {
                return ProtectedData.Protect(data, salt_, DataProtectionScope.CurrentUser);
            }
            catch (PlatformNotSupportedException)
            {
                // No data protection on this system (not Windows): the bytes stay as they are.
                return data;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reverses Protect with the same salt and scope; the unsupported-platform branch matches
        /// Protect, so plain bytes kept there come back unchanged.
        /// </summary>
        private byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, salt_, DataProtectionScope.CurrentUser);
            }
            catch (PlatformNotSupportedException)
            {
                // No data protection on this system (not Windows): the bytes stay as they are.
                return data;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not decrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Copies the server's client description into this object field by field, mapping text
        /// codes to enums on the way. The setters run in order, so an exception from the
        /// SipPassword setter leaves the fields after it, from RedirAddress on, with their old
        /// values.
        /// </summary>
        internal void Update(GetInfoPayload clientInfo)
        {
            ServerId = clientInfo.ServerId;
            EntityId = clientInfo.EntityId;
            Name = clientInfo.Name;
            // Class 'client' maps to Sip, 'asht' to Asht, and any other value, null included, to
            // App.
            ClientType = clientInfo.Class == "client"
                ? AccessClientType.Sip
                : clientInfo.Class == "asht" ? AccessClientType.Asht : AccessClientType.App;

            // Address book rights: 'rw' gives ReadWrite, 'w' gives Write, anything else Read.
            if (clientInfo.AddressBook == "rw")
            {
                ClientPermission = ClientPermission.ReadWrite;
            }
            else if (clientInfo.AddressBook == "w")
            {
                ClientPermission = ClientPermission.Write;
            }
            else
            {
                ClientPermission = ClientPermission.Read;
            }
            // A non-empty CtiPhone marks a CTI client and becomes its entity id; otherwise the id
            // is cleared to an empty string.
            IsCtiClient = !string.IsNullOrEmpty(clientInfo.CtiPhone);
            CtiEntityId = IsCtiClient ? clientInfo.CtiPhone : string.Empty;
            CallNumber = clientInfo.CallNumber;
            SipAccount = clientInfo.SipAccount;
            // When the received SIP password equals this fixed literal, the login password is
            // reused as the SIP password; if no login password was set, GetPassword returns an
            // empty string and the setter throws.
            if (clientInfo.SipPassword.Equals("sss_test_sss_{696174AD-3A34-4E1A-9C00-32266F9BB1BA}_sss_test_sss"))
            {
                SipPassword = GetPassword();
            }
            else
            {
                SipPassword = clientInfo.SipPassword;
            }
            RedirAddress = clientInfo.CallReroutingAddress;
            DndAddress = clientInfo.AwayAddress;
            PresenceAddress = clientInfo.PresenceAddress;
            LateVideoTimeout = clientInfo.LateVideoTimeout;
            ManualImageMemory = clientInfo.ManualPictureGrab;
            DoorFunctionAddress = clientInfo.DoorFunctionAddress;
            // A missing camera list becomes an empty array, so HasPortersCamera is false rather
            // than the list staying null.
            PortersCameraData = clientInfo.PortersCameraInfo ?? Array.Empty<VideoCameraBase>();
        }
    }

    /// <summary>
    /// Reports one finished file download by file id and failure flag; built only through Create.
    /// </summary>
    public class FileDownloadCompletedEventArgs : EventArgs
    {
        private FileDownloadCompletedEventArgs(string fileId, bool hasFailed)
        {
            FileId = fileId;
            HasFailed = hasFailed;
        }

        public string FileId { get; }
        public bool HasFailed { get; }

        public static FileDownloadCompletedEventArgs Create(string fileId, bool hasFailed)
        {
            return new FileDownloadCompletedEventArgs(fileId, hasFailed);
        }
    }

    /// <summary>
    /// A list result for a request. The defaults describe a failure: Create with only a request id
    /// yields HasFailed true and an empty item array, while Create with items sets HasFailed false.
    /// </summary>
    public class ItemListRetrievedEventArgs<T> : EventArgs
               where T : class
    {
        public Guid RequestId { get; } = Guid.Empty;
        public IReadOnlyCollection<T> RetrievedItems { get; } = Array.Empty<T>();
        public bool HasFailed { get; } = true;

        protected ItemListRetrievedEventArgs(Guid requestId)
        {
            RequestId = requestId;
        }

        protected ItemListRetrievedEventArgs(Guid requestId,
                                             IReadOnlyCollection<T> retrievedItems)
        {
            RequestId = requestId;
            HasFailed = false;
            RetrievedItems = retrievedItems;
        }

        public static ItemListRetrievedEventArgs<T> Create(Guid requestId,
                                                           IReadOnlyCollection<T> retrievedItems)
        {
            return new ItemListRetrievedEventArgs<T>(requestId, retrievedItems);
        }

        public static ItemListRetrievedEventArgs<T> Create(Guid requestId)
        {
            return new ItemListRetrievedEventArgs<T>(requestId);
        }
    }

    /// <summary>
    /// Carries a list update with its failure flag. RequestId decides the kind: Create(list) leaves
    /// it Guid.Empty, giving Normal, while Create with a non-empty request id gives Subscription;
    /// passing Guid.Empty there also yields Normal.
    /// </summary>
    public class ListUpdateReceivedEventArgs<T> : EventArgs
    {
        public Guid RequestId { get; } = Guid.Empty;
        public ListUpdateType ListUpdateType
        {
            get
            {
                return RequestId == Guid.Empty
                    ? ListUpdateType.Normal
                    : ListUpdateType.Subscription;
            }
        }
        public bool HasFailed { get; }
        public IReadOnlyCollection<T> List { get; }

        private ListUpdateReceivedEventArgs(IReadOnlyCollection<T> list)
        {
            List = list;
            HasFailed = false;
        }

        private ListUpdateReceivedEventArgs(Guid requestId,
                                            bool hasFailed,
                                            IReadOnlyCollection<T> list)
        {
            RequestId = requestId;
            List = list;
            HasFailed = hasFailed;
        }

        public static ListUpdateReceivedEventArgs<T> Create(IReadOnlyCollection<T> list)
        {
            return new ListUpdateReceivedEventArgs<T>(list);
        }

        public static ListUpdateReceivedEventArgs<T> Create(Guid requestId,
                                                            bool hasFailed,
                                                            IReadOnlyCollection<T> list)
        {
            return new ListUpdateReceivedEventArgs<T>(requestId, hasFailed, list);
        }
    }

    /// <summary>
    /// Answers a request by id; Create assumes success unless hasFailed is passed as true.
    /// </summary>
    public class RequestResponseEventArgs : EventArgs
    {
        private RequestResponseEventArgs(Guid requestId, bool hasFailed)
        {
            RequestId = requestId;
            HasFailed = hasFailed;
        }

        public Guid RequestId { get; }
        public bool HasFailed { get; }

        public static RequestResponseEventArgs Create(Guid requestId, bool hasFailed = false)
        {
            return new RequestResponseEventArgs(requestId, hasFailed);
        }
    }

    /// <summary>
    /// Common part of a state point: its address and label, plus the JSON fields rights, read
    /// through a permission converter, and entityType.
    /// </summary>
    public abstract class StatePointBase
    {
        public string Address { get; set; }
        public string Label { get; set; }

        [JsonPropertyName("rights")]
        [JsonConverter(typeof(Scaffolding.Services.SerializationService.Converter.ClientPermissionJsonConverter))]
        public ClientPermission Permission { get; set; }

        [JsonPropertyName("entityType")]
        public VCardService.VCardType EntityType { get; set; }
    }

    /// <summary>
    /// Adds a value of the state point's own type to the common part.
    /// </summary>
    public abstract class StatePointBase<T> : StatePointBase
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// An address and new value pair, fixed at construction.
    /// </summary>
    public class StatePointUpdate<T>
    {
        public StatePointUpdate(string address,
                                T value)
        {
            Address = address;
            Value = value;
        }

        public string Address { get; }
        public T Value { get; }
    }

    /// <summary>
    /// Event form of a state point change: the address and its new value, built through Create.
    /// </summary>
    public class StatePointUpdateEventArgs<T> : EventArgs
    {
        private StatePointUpdateEventArgs(string address,
                                          T value)
        {
            Address = address;
            Value = value;
        }

        public string Address { get; }
        public T Value { get; }

        public static StatePointUpdateEventArgs<T> Create(string address,
                                                          T value)
        {
            return new StatePointUpdateEventArgs<T>(address, value);
        }
    }

    /// <summary>
    /// Reports one table record together with the kind of change applied to it, built through
    /// Create.
    /// </summary>
    public class TableRecordUpdateReceivedEventArgs<T> : EventArgs
    {
        private TableRecordUpdateReceivedEventArgs(RecordUpdateType updateType,
                                                   T value)
        {
            UpdateType = updateType;
            Value = value;
        }

        public RecordUpdateType UpdateType { get; }
        public T Value { get; }

        public static TableRecordUpdateReceivedEventArgs<T> Create(RecordUpdateType updateType,
                                                                   T value)
        {
            return new TableRecordUpdateReceivedEventArgs<T>(updateType, value);
        }
    }
}
