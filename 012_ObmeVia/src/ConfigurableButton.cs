namespace ObmeVia 
{
    using System.Collections.Generic;

    /// <summary>
    /// To set/update a user configurable button details
    /// </summary>
    public class ConfigurableButton : IConfigurableButton
    {
        /// <summary>
        /// Collection of key/value pair containing the type of action required for This configurable button
        /// </summary>
        public Dictionary<int, string> Actions { get; set; }

        /// <summary>
        /// Name of the button as it will appear in the headset's settings.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identification number of the button. This number must match the value given to the configurable button in the headset's ACM file. 
        /// </summary>
        public int Id { get; set; }
    }
}
