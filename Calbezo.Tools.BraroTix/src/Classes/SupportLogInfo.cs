/*
 * An immutable record of one log entry found in a support archive: its entry path and the IP
 * address and date taken from its name, all set once by the constructor.
 */
using System;
using System.Net;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class SupportLogInfo
    {
        public string FileName
        {
            get;
            private set;
        }
        public IPAddress IpAddress
        {
            get;
            private set;
        }
        public DateTime LogDate
        {
            get;
            private set;
        }
        public SupportLogInfo(string theFileName, IPAddress theIpAddress, DateTime theLogTime)
        {
            FileName = theFileName;
            IpAddress = theIpAddress;
            LogDate = theLogTime;
        }
    }
}
