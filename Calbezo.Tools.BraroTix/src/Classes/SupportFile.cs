/*
 * Reads a support zip archive when constructed and sorts its entries by name prefix into
 * storage-traffic, gateway-traffic and bootstrap lists. Each item records the entry path plus an
 * IP address and a date parsed from the entry name. BeginDate and EndDate track the earliest and
 * latest parsed dates. A failure while opening or reading the archive is traced, and the lists
 * keep whatever was added before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using Telerik.Windows.Zip;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class SupportFile
    {
        public string SupportFileName
        {
            get;
            private set;
        }
        public DateTime BeginDate
        {
            get;
            private set;
        }
        public DateTime EndDate
        {
            get;
            private set;
        }
        public List<SupportLogInfo> StorageTrafficLogFiles = new List<SupportLogInfo>();
        public List<SupportLogInfo> GatewayTrafficLogFiles = new List<SupportLogInfo>();
        public List<SupportLogInfo> BootstrapLogFiles = new List<SupportLogInfo>();

        public SupportFile(string theSupportFileName)
        {
            SupportFileName = theSupportFileName;
            // Starting at opposite extremes lets the first parsed date set both bounds; if no date
            // parses, BeginDate stays after EndDate, which signals an empty range.
            BeginDate = DateTime.MaxValue;
            EndDate = DateTime.MinValue;
            ParseSupportFile();
        }

        private void ParseSupportFile()
        {
            try
            {
                // Prefix checks run on each entry's full path, and entries matching no prefix, or
                // whose names do not parse, are ignored.
                using (ZipArchive archive = new ZipArchive(System.IO.File.OpenRead(SupportFileName)))
                {
                    foreach (ZipArchiveEntry zipFileInfo in archive.Entries.ToList())
                    {
                        DateTime dateTime = DateTime.MinValue;
                        IPAddress ipAddress = IPAddress.None;

                        if (zipFileInfo.FullName.StartsWith("StorageTraffic"))
                        {
                            if (ParseFileName(zipFileInfo.FullName, ref dateTime, ref ipAddress))
                            {
                                StorageTrafficLogFiles.Add(new SupportLogInfo(zipFileInfo.FullName, ipAddress, dateTime));
                            }
                        }
                        else if (zipFileInfo.FullName.StartsWith("GatewayTraffic"))
                        {
                            if (ParseFileName(zipFileInfo.FullName, ref dateTime, ref ipAddress))
                            {
                                GatewayTrafficLogFiles.Add(new SupportLogInfo(zipFileInfo.FullName, ipAddress, dateTime));
                            }
                        }
                        else if (zipFileInfo.FullName.StartsWith("Bootstrap"))
                        {
                            if (ParseFileName(zipFileInfo.FullName, ref dateTime, ref ipAddress))
                            {
                                BootstrapLogFiles.Add(new SupportLogInfo(zipFileInfo.FullName, ipAddress, dateTime));
                            }
                        }
                        // dateTime changes only when ParseFileName succeeded, so only entries that
                        // were added to a list widen the date range.
                        if (dateTime != DateTime.MinValue)
                        {
                            if (dateTime < BeginDate)
                            {
                                BeginDate = dateTime;
                            }
                            if (dateTime > EndDate)
                            {
                                EndDate = dateTime;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[SupportFile::ParseSupportFile] " + exception);
            }
        }

        private bool ParseFileName(string theFileName, ref DateTime theDate, ref IPAddress theIpAddress)
        {
            bool success = false;
            int directoryIndex = theFileName.LastIndexOf('/');
            int index = theFileName.IndexOf('-');
            int dateLength = 10;
            // A '-' inside the folder part comes before the last '/', which gives Substring a
            // negative length; that, a short date or a bad value throws, and the catch turns it
            // into false.
            if (index != -1 && directoryIndex != -1)
            {
                try
                {
                    string[] ipAddressParts = theFileName.Substring(directoryIndex + 1, index - directoryIndex - 1).Split(new char[] { '|' });
                    theIpAddress = IPAddress.Parse(ipAddressParts[0]);
                    string dateString = theFileName.Substring(index + 1, dateLength);
                    // theDate is assigned only after both parses succeed, so the caller sees a
                    // changed date only on success.
                    theDate = DateTime.Parse(dateString);
                    success = true;
                }
                catch (Exception)
                {
                    Trace.WriteLine("[SupportFile::ParseFileName] Unable to parse date string: " + theFileName);
                }
            }
            return success;
        }
    }
}
