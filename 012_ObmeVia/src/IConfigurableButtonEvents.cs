using System.Collections.Generic;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the methods of remote mmi
    /// </summary>
    public interface IConfigurableButtonEvents
    {
        /// <summary>
        /// Attempts to get the focus of buttons that supported by the device.
        /// </summary>
        /// <param name="configurableButtons">List of button to be configured and obtain the focus</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus SetConfigurableButtons(List<IConfigurableButton> configurableButtons);

        /// <summary>
        /// Attempts to release the focus of buttons that supported by the device.
        /// </summary>
        /// <param name="configurableButtons">List of button to be configured and release the focus</param>
        /// <returns>DeviceStatus</returns>
        DeviceStatus ResetConfigurableButtons(List<IConfigurableButton> configurableButtons);

        /// <summary>
        /// Check if device supports the configurable buttons or not.
        /// </summary>
        /// <returns>True if supported, false otherwise.</returns>
        bool IsButtonConfigurationSupported { get; }

        /// <summary>
        /// Gets the remote mmi settings supported by device.
        /// </summary>
        List<IConfigurableButton> GetConfigurableButtons();
    }
}
