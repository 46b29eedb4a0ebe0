using System;
using System.Collections.Generic;

namespace ObmeVia
{
    /// <summary>
    /// This interface provides the properties of remote mmi settings information.
    /// </summary>
    public interface IConfigurableButton
    {
        /// <summary>
        /// List of available actions name and value pair
        /// </summary>
        Dictionary<int, String> Actions { get; set; }
        /// <summary>
        /// Record Type of the button
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Id of the button
        /// </summary>
        int Id { get; set; }
    }
}
