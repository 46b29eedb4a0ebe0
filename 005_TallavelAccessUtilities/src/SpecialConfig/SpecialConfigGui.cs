using System;
using System.Xml;

namespace Tallavel.Access.Utilities.SpecialConfig
{
    /// <summary>
    /// Groups the GUI sections. Each section starts from its defaults and is replaced only when its
    /// element appears in the file.
    /// </summary>
    public class SpecialConfigGui
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialConfigGui"/> class.
        /// </summary>
        public SpecialConfigGui()
        {
            // Every property gets a default here, so none is null. IsSpecialGuiConfigEnabled
            // depends on this when it reads all three templates.
            PortersVideo = new CommandTemplateConfig();
            DoorVideoConfig = new CommandTemplateConfig();
            ConnectionNotificationConfig = new CommandTemplateConfig();
            ServerConfig = new SEServerConfig();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialConfigGui"/> class.
        /// </summary>
        /// <param name="configNodes">The config nodes.</param>
        public SpecialConfigGui(XmlNodeList configNodes)
            : this()
        {
            if (configNodes == null)
                throw new ArgumentNullException("configNodes");

            // Only the first gui element is read, and the list must not be empty. An empty gui
            // element keeps all defaults.
            if (!configNodes[0].HasChildNodes)
                return;

            // Element names must match exactly, case included. Unknown elements, comments and text
            // are ignored. A repeated element replaces the earlier one, so the last one wins.
            foreach (XmlNode node in configNodes[0].ChildNodes)
            {
                switch (node.Name)
                {
                    case "portersvideo":
                        PortersVideo = new CommandTemplateConfig(node);
                        break;

                    case "connectionnotification":
                        ConnectionNotificationConfig = new CommandTemplateConfig(node);
                        break;

                    // The element name "doorswitchvideo" fills DoorVideoConfig.
                    case "doorswitchvideo":
                        DoorVideoConfig = new CommandTemplateConfig(node);
                        break;

                    case "seserver":
                        ServerConfig = new SEServerConfig(node);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is special gui config enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is special gui config enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSpecialGuiConfigEnabled
        {
            get
            {
                // True when any of the three command templates is enabled. ServerConfig has no
                // effect on this value.
                return (DoorVideoConfig.IsEnabled || ConnectionNotificationConfig.IsEnabled || PortersVideo.IsEnabled);
            }
        }

        /// <summary>
        /// Gets the config of the server
        /// </summary>
        /// <value>
        /// The server config.
        /// </value>
        public SEServerConfig ServerConfig
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the door video config.
        /// </summary>
        /// <value>
        /// The door video config.
        /// </value>
        public CommandTemplateConfig DoorVideoConfig
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the connection notification config.
        /// </summary>
        /// <value>
        /// The connection notification config.
        /// </value>
        public CommandTemplateConfig ConnectionNotificationConfig
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the porters video.
        /// </summary>
        /// <value>
        /// The porters video.
        /// </value>
        public CommandTemplateConfig PortersVideo
        {
            get;
            protected set;
        }
    }
}
