using System;

namespace Tallavel.Access.BusinessLogic.HeadsetHandling
{
    /// <summary>
    /// <see cref="EventArgs"/> for detected Headset actions.
    /// </summary>
    public class HeadsetActionEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is private, so instances are created only through Create.
        /// </summary>
        private HeadsetActionEventArgs(HeadsetKey key)
        {
            Key = key;
        }

        /// <summary>
        /// Gets the key for the detected action.
        /// </summary>
        public HeadsetKey Key { get; }

        /// <summary>
        /// Factory method to create a new <see cref="HeadsetActionEventArgs"/> instance.
        /// </summary>
        /// <param name="key">Key of the detected action.</param>
        /// <returns>Instance of <see cref="HeadsetActionEventArgs"/>.</returns>
        public static HeadsetActionEventArgs Create(HeadsetKey key)
        {
            // Each call returns a new instance holding only the key.
            return new HeadsetActionEventArgs(key);
        }
    }
}
