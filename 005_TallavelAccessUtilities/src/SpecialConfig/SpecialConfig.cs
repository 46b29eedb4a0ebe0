using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Tallavel.Access.Utilities.SpecialConfig
{
    using System.Collections.Generic;

    /// <summary>
    /// One instance for the whole process. It holds default client and GUI settings until
    /// LoadSpecialConfig replaces them from the file.
    /// </summary>
    public sealed class SpecialConfig
    {
        /// <summary>
        /// Instance standard behavior
        /// </summary>
        private static volatile SpecialConfig instance;

        /// <summary>
        /// Lock object
        /// </summary>
        private static readonly object padLock = new object();

        /// <summary>
        /// Schema file name used to validate the XML file
        /// </summary>
        private readonly string xsdPath = "Tallavel.Access.Utilities.SpecialConfig.SpecialConfig.xsd";

        /// <summary>
        /// Config file name
        /// </summary>
        private readonly string configFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "sconfig.conf");
        
        /// <summary>
        /// Xml conform warnings
        /// </summary>
        private readonly ICollection<string> xmlWarnings = new Collection<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialConfig"/> class.
        /// </summary>
        private SpecialConfig()
        {
            ClientConfig = new SpecialConfigClient();
            GuiConfig = new SpecialConfigGui();
        }

        /// <summary>
        /// Instance standard behavior
        /// </summary>
        public static SpecialConfig Instance
        {
            get
            {
                // Checked twice: the outer check avoids taking the lock once the instance exists,
                // and the inner check stops two threads from each creating one. The field is
                // volatile, so other threads see a fully built object.
                if (instance == null)
                {
                    lock (padLock)
                    {
                        if (instance == null)
                        {
                            instance = new SpecialConfig();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the XML warnings.
        /// </summary>
        /// <value>
        /// The XML warnings.
        /// </value>
        public ICollection<string> XmlWarnings
        {
            get
            {
                return xmlWarnings;
            }
        }
        /// <summary>
        /// Gets the client config.
        /// </summary>
        /// <value>
        /// The client config.
        /// </value>
        public SpecialConfigClient ClientConfig { get; internal set; }


        /// <summary>
        /// Gets the gui config.
        /// </summary>
        /// <value>
        /// The gui config.
        /// </value>
        public SpecialConfigGui GuiConfig { get; internal set; }

        /// <summary>
        /// Loads the special config.
        /// </summary>
        /// <returns></returns>
        public bool LoadSpecialConfig()
        {
            // A missing file leaves the current settings unchanged.
            if (!File.Exists(this.configFolder))
            {
                return false;
            }

            // If the file fails the schema, the current settings are kept and the reason is put in
            // XmlWarnings.
            var configDoc = this.ValidateSpecialConfigFile();
            if (configDoc == null)
            {
                return false;
            }

            var clientNodes = configDoc.SelectNodes("/config/client");
            // A section is replaced only when its element is present, so a section left out of the
            // file keeps its earlier values.
            if (clientNodes != null && clientNodes.Count > 0)
                ClientConfig = new SpecialConfigClient(clientNodes);

             var specialGuiNodes = configDoc.SelectNodes("/config/gui");
            if (specialGuiNodes != null && specialGuiNodes.Count > 0)
                GuiConfig = new SpecialConfigGui(specialGuiNodes);
            return true;
        }

        /// <summary>
        /// Validates the special config file.
        /// </summary>
        /// <returns></returns>
        private XmlDocument ValidateSpecialConfigFile()
        {
            // Cleared so that the warnings describe only this load.
            XmlWarnings.Clear();
            var xmlReaderSettings = new XmlReaderSettings();
            // The schema comes from an embedded resource found by its manifest name. If that name
            // does not match, the stream is null and creating the reader throws.
            xmlReaderSettings.Schemas.Add(null, XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(xsdPath)));
            xmlReaderSettings.ValidationType = ValidationType.Schema;

            // With no resolver, external DTDs and entities are not fetched while loading.
            var output = new XmlDocument { XmlResolver = null };
            string fileContent;

            using (StreamReader streamReader = File.OpenText(configFolder))
            {
                fileContent = streamReader.ReadToEnd();
            }

            var reader = XmlReader.Create(new StringReader(fileContent), new XmlReaderSettings { XmlResolver = null });
            // Malformed XML throws XmlException here. It is not caught below, so it reaches the
            // caller.
            output.Load(reader);

            // The loaded markup is read again with the schema settings. Reading to the end is what
            // runs the validation.
            var readerValidate = XmlReader.Create(new StringReader(output.InnerXml), xmlReaderSettings);

            try
            {
                while (readerValidate.Read())
                {
                }
            }
            catch (XmlSchemaValidationException xmlEx)
            {
                xmlWarnings.Add(xmlEx.Message);
                output = null;
            }

            return output;
        }
    }
}
