using System;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the software integration services to the client, such as
    /// connecting or disconnecting the client, set softphone readiness, set and get software focus,
    /// set the input and output device names, and set permanent allow software focus.
    /// </summary>
    public interface IIntegrationService
    {
        /// <summary>
        /// This event is raised when focus changed.
        /// </summary>
        event EventHandler FocusChanged;

        /// <summary>
        /// After setting this flag application is ready to answer the 
        /// incoming call.
        /// </summary>
        ClientStateId ClientState { set; }

        /// <summary>
        /// Sets the audio input device name that the softphone is using.
        /// </summary>
        string AudioInputDeviceName { set; }

        /// <summary>
        /// Sets the audio output device name that the softphone is using.
        /// </summary>
        string AudioOutputDeviceName { set; }

        /// <summary>
        /// Sets the call control device name that the softphone is using.
        /// </summary>
        string CallControlDeviceName { set; }

        /// <summary>
        /// Gets whether the softphone is in software focus or not.
        /// </summary>        
        bool IsInFocus { get; }

        /// <summary>
        /// Connect the client to the integration service.
        /// </summary>
        /// <param name="id">Unique client identifier, usually hardcoded in the client.</param>
        /// <param name="clientName">System name, should be all lower case.</param>
        /// <param name="clientVersion">The firmware version currently running.</param>
        /// <returns>Returns true if the connection was successful, false otherwise.</returns>
        bool ConnectClient(Guid id, string clientName, Version clientVersion);

        /// <summary>
        /// Disconnect the client
        /// </summary>
        /// <param name="id">Unique client identifier, usually hardcoded in the client.</param>
        void DisconnectClient(Guid id);
    }
}
