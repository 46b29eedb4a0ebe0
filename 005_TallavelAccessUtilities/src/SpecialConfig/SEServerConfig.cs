using System;
using System.Net;
using System.Text;

namespace Tallavel.Access.Utilities.SpecialConfig
{
    using System.Xml;

    public class SEServerConfig
    {
        public SEServerConfig()
        {
            // A new IPEndPoint is created for each instance, so the Address and Port changes made
            // below affect only this configuration.
            Server = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 1756);
            Local = "*";
            Encoding = "ASCII";
        }

        public SEServerConfig(XmlNode serverNode) 
            :this()
        {
            if (serverNode?.Attributes == null) return;
            
            foreach (XmlAttribute attribute in serverNode.Attributes)
            {                
                // Inside this switch, continue moves straight to the next attribute, which has the
                // same effect as break here.
                switch (attribute.Name)
                {
                    case "serveraddress":
                        {
                            if (string.IsNullOrEmpty(attribute.Value))
                                continue;

                            string[] tData = attribute.Value.Split(':');
                            if (tData.Length != 2)
                                continue;

                            IPAddress ip;
                            // The address and port are applied independently. For "bad:2000", the
                            // address is not changed, but the port still becomes 2000.
                            if (IPAddress.TryParse(tData[0], out ip))
                            {
                                Server.Address = ip;
                            }

                            int port;
                            // The parsed number goes straight to IPEndPoint.Port, which throws
                            // ArgumentOutOfRangeException for values outside 0 to 65535.
                            if (!int.TryParse(tData[1], out port))
                                continue;

                            Server.Port = port;
                            break;
                        }
                    case "localaddress":
                        {
                            if (string.IsNullOrEmpty(attribute.Value))
                                continue;

                            // Stored as text without parsing, so "*" or any other string is kept
                            // exactly as given.
                            Local = attribute.Value;
                            break;
                        }
                    case "encoding":
                        {
                            if (string.IsNullOrEmpty(attribute.Value))
                                continue;

                            Encoding = attribute.Value;
                            break;
                        }
                }
            }
        }

        public IPEndPoint Server
        {
            get;
            protected set;
        }

        public string Local
        {
            get;
            protected set;
        }

        public string Encoding
        {
            get;
            protected set;
        }
    }
}
