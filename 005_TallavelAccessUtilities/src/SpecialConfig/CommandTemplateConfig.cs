/*
 * Holds an enabled flag and start and stop command templates. The parameterless constructor sets
 * the defaults, and the XmlNode constructor chains to it, then overwrites values from the node's
 * attributes. Any attribute that is missing leaves its default in place.
 */
using System;
using System.Xml;

namespace Tallavel.Access.Utilities.SpecialConfig
{
    public class CommandTemplateConfig
    {
        public CommandTemplateConfig()
        {
            IsEnabled = false;
            StartTemplate = "CMD#MENTITY";
            StopTemplate = "CMD#MENTITY";
        }

        public CommandTemplateConfig(XmlNode node) : this()
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Attribute names are matched case-sensitively, and unknown attributes are ignored.
            // When an attribute appears more than once, the last one wins.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                switch (attribute.Name)
                {
                    case "start":
                        {
                            // An empty value keeps the template that was already set, rather than
                            // clearing it.
                            if (string.IsNullOrEmpty(attribute.Value))
                                break;

                            StartTemplate = attribute.Value;
                            break;
                        }
                    case "stop":
                        {
                            if (string.IsNullOrEmpty(attribute.Value))
                                break;

                            StopTemplate = attribute.Value;
                            break;
                        }
                    case "isenabled":
                        {
                            bool enabled;
                            // bool.TryParse accepts "true" or "false" in any casing. Any other
                            // text, such as "yes", sets IsEnabled to false rather than keeping the
                            // previous value.
                            if (!bool.TryParse(attribute.Value, out enabled))
                                enabled = false;

                            IsEnabled = enabled;
                            break;
                        }
                }
            }            
        }

        public bool IsEnabled
        {
            get;
            protected set;
        }

        public string StartTemplate
        {
            get;
            protected set;
        }

        public string StopTemplate
        {
            get;
            protected set;
        }

    }
}
