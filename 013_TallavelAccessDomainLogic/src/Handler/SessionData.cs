/*
 * Exposes the current client's session values, read from a ClientInfo that Update installs.
 * Because the handler module binds it as a singleton, Update changes what every handler sees at
 * once. Until Update has supplied a value, the guarded getters fall back to empty strings, false,
 * IPAddress.None, an empty camera array or a trailing time of 5. The client address and
 * audio-device settings are plain auto-properties stored here, so replacing the ClientInfo leaves
 * them untouched.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.WebSocketModule.Services;
using Tallavel.Access.WebSocketModule.Services.Common;

namespace Tallavel.Access.DomainLogic.Handler
{
    [ExcludeFromCodeCoverage]
    public class SessionData
    {
        /// <summary>
        /// Null until Update is called; every getter that checks for null returns its fallback in
        /// that state.
        /// </summary>
        private ClientInfo clientInfo_;

        /// <inheritdoc />
        public string ServerId => clientInfo_ != null ? clientInfo_.ServerId : string.Empty;

        /// <inheritdoc />
        public string DisplayName => clientInfo_ != null ? clientInfo_.Name : string.Empty;

        /// <inheritdoc />
        public string DoNotDisturbAddress
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return string.Empty;
                }

                // Null and empty both become string.Empty, so callers always get a non-null string
                // whether or not DndAddress is set.
                return string.IsNullOrEmpty(clientInfo_.DndAddress) ? string.Empty : clientInfo_.DndAddress;
            }
        }

        /// <inheritdoc />
        public string CallReroutingAddress
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return string.Empty;
                }

                return string.IsNullOrEmpty(clientInfo_.RedirAddress) ? string.Empty : clientInfo_.RedirAddress;
            }
        }

        /// <inheritdoc />
        public string PresenceAddress
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return string.Empty;
                }

                return string.IsNullOrEmpty(clientInfo_.PresenceAddress) ? string.Empty : clientInfo_.PresenceAddress;
            }
        }

        /// <inheritdoc />
        public string DoorFunctionAddress
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return string.Empty;
                }

                return string.IsNullOrEmpty(clientInfo_.DoorFunctionAddress) ? string.Empty : clientInfo_.DoorFunctionAddress;
            }
        }

        /// <inheritdoc />
        public string CallNumber => clientInfo_ != null ? clientInfo_.CallNumber : string.Empty;

        /// <inheritdoc />
        public string EntityId => clientInfo_ != null ? clientInfo_.EntityId : string.Empty;

        /// <inheritdoc />
        public string CtiEntityId
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return string.Empty;
                }

                // Same handling as the address getters: a null value becomes string.Empty.
                return string.IsNullOrEmpty(clientInfo_.CtiEntityId) ? string.Empty : clientInfo_.CtiEntityId;
            }
        }

        /// <inheritdoc />
        public string AuthId => clientInfo_ != null ? clientInfo_.UserName : string.Empty;

        /// <inheritdoc />
        public string Password => clientInfo_ != null ? clientInfo_.GetPassword() : string.Empty;

        /// <inheritdoc />
        public string SipAuthId => clientInfo_.SipAccount;

        /// <inheritdoc />
        public string SipPassword
        {
            get
            {
                return clientInfo_.GetSipPassword();
            }
        }

        /// <inheritdoc />
        public string PortersDeskCamera
        {
            get
            {
                return clientInfo_.PrimaryPortersCamera;
            }
        }

        /// <inheritdoc />
        public IPAddress ServerIpAddress
        {
            get
            {
                // Falls back to IPAddress.None rather than null when no client info is loaded.
                return clientInfo_ != null
                  ? clientInfo_.ServerAddress
                  : IPAddress.None;
            }
            set => clientInfo_.ServerAddress = value;
        }

        /// <inheritdoc />
        public IPAddress ClientIpAddress { get; set; }

        /// <inheritdoc />
        public bool CanEditAddressBook
        {
            get
            {
                if (clientInfo_ == null)
                {
                    return false;
                }

                // Only the Administrator and ChiefOperator permissions may edit; any other
                // permission, or no client info, yields false.
                return clientInfo_.ClientPermission is ClientPermission.Administrator or ClientPermission.ChiefOperator;
            }
        }

        /// <inheritdoc />
        public bool ImageMemoryEnabled
        {
            get
            {
                return clientInfo_.ManualImageMemory;
            }
        }

        /// <inheritdoc />
        public bool HasConciergeCamera
        {
            get
            {
                return clientInfo_.HasPortersCamera;
            }
        }

        /// <inheritdoc />
        public bool IsCtiClient
        {
            get
            {
                return clientInfo_.IsCtiClient;
            }
        }

        /// <inheritdoc />
        public bool DisableCommunicationDevices { get; set; }

        /// <inheritdoc />
        public int CommunicationCaptureDeviceIndex { get; set; }

        /// <inheritdoc />
        public int CommunicationRenderDeviceIndex { get; set; }

        /// <inheritdoc />
        public int VideoTrailingTime => clientInfo_?.LateVideoTimeout ?? 5;

        /// <summary>
        /// Returns an empty array instead of null when no client info is loaded, so callers can
        /// enumerate it directly.
        /// </summary>
        public VideoCameraBase[] PortersCameras
        {
            get
            {
                return clientInfo_ != null ? clientInfo_.PortersCameraData : Array.Empty<VideoCameraBase>();
            }
        }

        /// <summary>
        /// Replaces the ClientInfo that every getter reads; passing null returns the guarded
        /// getters to their fallbacks.
        /// </summary>
        internal void Update(ClientInfo clientInfoParam)
        {
            clientInfo_ = clientInfoParam;
        }
    }
}
