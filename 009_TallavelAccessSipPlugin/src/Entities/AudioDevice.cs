using Tallavel.Access.Logging;

namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// Holds audio device info.
    /// </summary>
    public class AudioDevice
    {
        /// <summary>
        /// Gets or sets the id of the AudioDevice.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the AudioDevice.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the direction of the AudioDevice.
        /// </summary>
        public DirectionType Direction { get; set; }
    }
}
