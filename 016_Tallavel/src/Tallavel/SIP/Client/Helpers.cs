/*
 * Static helpers for the SIP client: one finds a local port that no active TCP connection, TCP
 * listener or UDP listener uses, the other takes the user part out of a SIP address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Tallavel.SIP.Client
{
    public class Helpers
    {
        public static int GetAvailablePort(int startingPort)
        {
            List<int> portArray = new List<int>();

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

            TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
            // Only ports at or above startingPort are collected, since lower ones can never be
            // returned.
            portArray.AddRange(from n in connections where n.LocalEndPoint.Port >= startingPort select n.LocalEndPoint.Port);
            System.Net.IPEndPoint[] endPoints = properties.GetActiveTcpListeners();

            portArray.AddRange(from n in endPoints where n.Port >= startingPort select n.Port);
            endPoints = properties.GetActiveUdpListeners();

            portArray.AddRange(from n in endPoints where n.Port >= startingPort select n.Port);
            portArray.Sort();

            // Starting at 5060 with 5060 and 5061 in use gives 5062. The loop stops below
            // ushort.MaxValue, so 65535 is never returned, and 0 means nothing was free.
            for (int i = startingPort; i < ushort.MaxValue; i++)
            {
                if (!portArray.Contains(i))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// The user part of a SIP address: "sip:201@host" gives "201". Anything without ':' before
        /// '@' gives an empty string.
        /// </summary>
        public static string GetSipNumberFromString(string baseString)
        {
            // Null input gives -1 for both positions and so an empty result. "201@host:5060" also
            // gives an empty string, because its first ':' comes after the '@'.
            int numberStarts = baseString?.IndexOf(':') ?? -1;
            int numberEnds = baseString?.IndexOf('@') ?? -1;
            string result = string.Empty;

            if (!string.IsNullOrWhiteSpace(baseString) && numberStarts >= 0 && numberEnds > numberStarts)
            {
                result = baseString.Substring(numberStarts + 1, numberEnds - numberStarts - 1);
            }

            return result;
        }
    }
}
