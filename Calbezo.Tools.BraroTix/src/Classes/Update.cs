using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// The published updates, read from the vendor's update.xml:
    /// &lt;Update Url="..."&gt;&lt;Management Version="1.2.0.0-100.200" /&gt;&lt;Server Version="..." /&gt;&lt;/Update&gt;
    /// with any number of Management and Server entries; Url is the download page. Versions use
    /// the Version.Parse forms. An entry that cannot be read is skipped.
    /// </summary>
    internal class Update
    {
        private Version myManagementUpdateVersion;
        private Version myServerUpdateVersion;
        private string myDownloadUrl;

        /// <summary>
        /// Keeps the newest management version above theManagementVersion, and the newest server
        /// version above the oldest of theServerVersions. With no server versions, no server
        /// update is offered.
        /// </summary>
        internal Update(XmlDocument theDocument, List<Version> theServerVersions, Version theManagementVersion)
        {
            myManagementUpdateVersion = FindNewest(theDocument, "Management", theManagementVersion);
            XmlAttribute attUrl = theDocument.DocumentElement.Attributes["Url"];
            myDownloadUrl = attUrl != null ? attUrl.Value : null;

            Version oldestServerVersion = null;
            foreach (Version serverVersion in theServerVersions)
            {
                if (oldestServerVersion == null || serverVersion < oldestServerVersion)
                {
                    oldestServerVersion = serverVersion;
                }
            }
            if (oldestServerVersion != null)
            {
                myServerUpdateVersion = FindNewest(theDocument, "Server", oldestServerVersion);
            }
        }

        /// <summary>
        /// The newest management version published above the running one, or null.
        /// </summary>
        internal Version GetManagementUpdateVersion()
        {
            return myManagementUpdateVersion;
        }

        /// <summary>
        /// The newest server version published above the oldest server's, or null.
        /// </summary>
        internal Version GetServerUpdateVersion()
        {
            return myServerUpdateVersion;
        }

        /// <summary>
        /// The download page named by the document, or null.
        /// </summary>
        internal string GetDownloadUrl()
        {
            return myDownloadUrl;
        }

        private static Version FindNewest(XmlDocument theDocument, string theTagName, Version theCurrentVersion)
        {
            Version newest = null;
            foreach (XmlNode node in theDocument.GetElementsByTagName(theTagName))
            {
                XmlAttribute attVersion = node.Attributes["Version"];
                if (attVersion == null)
                {
                    continue;
                }
                try
                {
                    Version version = Version.Parse(attVersion.Value);
                    if (version > theCurrentVersion && (newest == null || version > newest))
                    {
                        newest = version;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[Update::FindNewest] " + ex.Message);
                }
            }
            return newest;
        }
    }
}
