using System;

namespace ObmeVia
{
    /// <summary>
    /// This class provides software integration services to the client, such as
    /// connecting or disconnecting the client, set softphone readiness, set and get software focus,
    /// set the input and output device names, and set permanent allow software focus.
    /// </summary>
    internal class IntegrationService : IIntegrationService
    {
        /// <summary>
        /// Guid.Empty means no connected client. DisconnectClient ignores any id that differs from
        /// this one.
        /// </summary>
        private Guid myId;
        private bool connected;
        /// <summary>
        /// Each flag turns true at most once and only while connected. Nothing here clears them,
        /// not even DisconnectClient.
        /// </summary>
        private bool hasAudioInputDeviceNameBeenSet;
        private bool hasAudioOutputDeviceNameBeenSet;
        private bool hasCallControlDeviceNameBeenSet;

        /// <summary>
        /// FocusChanged event is raised whenever the focus is changed.
        /// </summary>
        public event EventHandler FocusChanged;

        /// <summary>
        ///  Updates the softphone readiness state based on the supplied value.
        /// </summary>
        public ClientStateId ClientState
        {
            set
            {
                try
                {
                    // Any exception from the native call is swallowed, so this setter never
                    // reports a failure.
                    Native.Fenlario_SetSoftphoneReady(value == ClientStateId.ReadyForTelephony);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Updates the audio input device name that the softphone is using.
        /// </summary>
        public string AudioInputDeviceName
        {
            set
            {
                // Values assigned before ConnectClient succeeds are ignored.
                if (connected)
                {
                    try
                    {
                        if (!hasAudioInputDeviceNameBeenSet)
                        {
                            hasAudioInputDeviceNameBeenSet = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Updates the audio output device name that the softphone is using.
        /// </summary>
        public string AudioOutputDeviceName
        {
            set
            {
                if (connected)
                {
                    try
                    {
                        if (!hasAudioOutputDeviceNameBeenSet)
                        {
                            hasAudioOutputDeviceNameBeenSet = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        ///  Updates the call control device name that the softphone is using.
        /// </summary>
        public string CallControlDeviceName
        {
            set
            {
                if (connected)
                {
                    try
                    {
                        if (!hasCallControlDeviceNameBeenSet)
                        {
                            hasCallControlDeviceNameBeenSet = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Gets whether the softphone is in focus.
        /// </summary>
        public bool IsInFocus
        {
            // Asks the native layer on every read. Nothing is cached.
            get { return Native.Fenlario_IsSoftphoneInFocus(); }
        }

        /// <summary>
        /// Constructor to initialize the variables.
        /// </summary>
        internal IntegrationService()
        {
            // ensure that our id doesn't point to any client
            myId = Guid.Empty;
        }

        /// <summary>
        /// This method connects the client. Connect client must be called before
        /// using any other API for integration service.
        /// </summary>
        /// <param name="id">Unique client identifier, usually hardcoded in the client.</param>
        /// <param name="clientName">System name, should be all lower case.</param>
        /// <param name="clientVersion">The firmware version currently running.</param>
        /// <returns>Returns true, if connection was successful and false otherwise.</returns>
        public bool ConnectClient(Guid id, string clientName, Version clientVersion)
        {
            // Argument checks run before the connected test, so bad arguments throw even when a
            // client is already connected.
            if (id.Equals(Guid.Empty))
            {
                throw new ArgumentException("Invalid GUID", "id");
            }

            if (string.IsNullOrEmpty(clientName))
            {
                throw new ArgumentException("Client name must be specified", "clientName");
            }
            if (clientVersion == null)
            {
                throw new ArgumentNullException("clientVersion", "Client version cannot be null");
            }

            // check for already connected to integration service
            if (connected)
            {
                throw new InvalidOperationException("Client is already connected");
            }

            // try connecting to the integration service
            connected = Native.Fenlario_ConnectToFenlarioApplication(id.ToString(), clientName);
            // The id is stored only on success. A failed connect leaves myId at Guid.Empty and
            // reports the client as not ready.
            if (connected)
            {
                myId = id;
                ClientState = ClientStateId.ReadyForTelephony;
            }
            else
            {
                ClientState = ClientStateId.NotReadyForTelephony;
            }

            return connected;
        }

        /// <summary>
        /// Disconnect the client.
        /// </summary>
        /// <param name="id">Unique client identifier, usually hardcoded in the client.</param>
        public void DisconnectClient(Guid id)
        {
            // return silently if unknown client
            if (id != myId)
            {
                // While disconnected, myId is Guid.Empty, so passing Guid.Empty skips this return
                // and still runs the native disconnect.
                return;
            }

            // disconnect and update our status
            Native.Fenlario_DisconnectFromFenlarioApplication();
            ClientState = ClientStateId.NotReadyForTelephony;
            connected = false;
            myId = Guid.Empty;
            // Unlike the ClientState setter above, an exception here reaches the caller, after the
            // local state is already reset.
            Native.Fenlario_SetSoftphoneReady(false);
        }
    }
}
