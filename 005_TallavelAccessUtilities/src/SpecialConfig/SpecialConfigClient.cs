/*
 * Reads one flag, UseNA, which defaults to false. It is set from the usena attribute of
 * redirection elements under the first client node.
 */
using System;
using System.Xml;

namespace Tallavel.Access.Utilities.SpecialConfig
{
    public class SpecialConfigClient
    {
        public SpecialConfigClient()
        {
            UseNA = false;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialConfigClient"/> class.
        /// </summary>
        /// <param name="configNodes">The config nodes.</param>
        /// <exception cref="System.ArgumentNullException">configNodes</exception>
        public SpecialConfigClient(XmlNodeList configNodes)
        {
            if (configNodes == null)
                throw new ArgumentNullException("configNodes");

            // Only the first node in the list is read. SpecialConfig creates this object only when
            // the list is non-empty; an empty list would give null here.
            if (configNodes[0].HasChildNodes)
            {
                foreach (XmlNode node in configNodes[0].ChildNodes)
                {
                    // If several redirection elements carry usena, the last one wins. Redirection
                    // elements without the attribute leave the value unchanged.
                    if (node.Name == "redirection")
                    {
                        XmlAttribute usenaAttribute = node.Attributes["usena"];
                        if (usenaAttribute != null)
                        {
                            bool naenabled;
                            // Text that is not "true" or "false" in any casing turns UseNA off.
                            if (!bool.TryParse(usenaAttribute.Value, out naenabled))
                                naenabled = false;

                            UseNA = naenabled;
                        }
                    }
                }
            }
            else
            {
                UseNA = false;
            }
        }

        public bool UseNA
        {
            get;
            protected set;
        }
    }
}
