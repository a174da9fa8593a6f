/*
 * Holds one antivirus server as an IP string and a port. It is built either by parsing a single
 * Server:<IP>:<PORT> entry or from separate values, and it renders back either as an IP:port label
 * or as a connection-string entry ending in the list delimiter.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Linq;

    // Helper class to keep track of antivirus servers in the Cluster Config UI.
    internal class AntivirusServer
    {
        public const char ListDelimiter = ';';
        public const char StringDelimiter = ':';
        public const int DefaultServerPort = 1344;

        public string Ip;
        public uint Port;

        public AntivirusServer(string theServerString)
        {
            var vFlat = theServerString.Split(StringDelimiter).ToList();
            if (vFlat.Count() != 3)
            {
                throw new Exception("Invalid antivirus server connection string. Expected format is Server:<IP>:<PORT>; Got " + theServerString);
            }
            Ip = vFlat[1];
            Port = vFlat.Count() > 2 ? uint.Parse(vFlat[2]) : DefaultServerPort;
        }

        public AntivirusServer(string theIp, uint thePort)
        {
            if (String.IsNullOrEmpty(theIp))
            {
                throw new Exception("Invalid antivirus server connection string. Expected format is <IP>:<PORT>");
            }
            Ip = theIp;
            Port = thePort;
        }

        public string GetLabel()
        {
            return Ip + StringDelimiter + Port;
        }

        public string GetConnectionString()
        {
            return "Server" + StringDelimiter + Ip + StringDelimiter + Port + ListDelimiter;
        }
    }
}
