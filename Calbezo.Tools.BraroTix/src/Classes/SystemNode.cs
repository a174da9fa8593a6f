/*
 * Holds the top-level configuration, read from and written to config.xml under the folder passed
 * to the constructor. LoadConfig fills the cluster list, selected local interface, EULA date, IP
 * filter ranges and update settings. SaveConfig writes these back in the form ParseConfig reads.
 * Each License element is base64 text, decrypted with RSAEncryption and parsed by ParseLicense
 * into a ClusterNode with optional object-store and gateway children. Filter addresses are held as
 * byte-reversed uints, converted by GetServerNameFromLong and GetIPAddressFromServerName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
	internal class SystemNode : BaseNode
    {
        internal List<ClusterNode> ClusterList { get { return myClusterList; } }
        private List<ClusterNode> myClusterList = new List<ClusterNode>();
        internal long SelectedLocalIP { get { return mySelectedLocalIP; } set { mySelectedLocalIP = value; } }
        /// <summary>
        /// Raw value of the NetworkInterface element; 0 means none selected, and SaveConfig then
        /// writes no element.
        /// </summary>
        private long mySelectedLocalIP;
        internal List<NetworkInfo> AvailableNetworkInterfaces  { get { return myAvailableNetworkInterfaces; } }
		private List<NetworkInfo> myAvailableNetworkInterfaces = new List<NetworkInfo>();
		internal List<LogItem> LogItems { get { return myLogItems; } }
        private List<LogItem> myLogItems = new List<LogItem>();
		/// <summary>
		/// DateTime.MinValue marks no recorded EULA date; IsValidEula and SaveConfig both test for
		/// it.
		/// </summary>
		private DateTime myEULADate;
	    internal bool HasCollectedLogs { get { return myHasCollectedLogs; } set { myHasCollectedLogs = value; } }
		/// <summary>
		/// volatile, so a read on one thread sees the latest write from another without a lock.
		/// </summary>
		private volatile bool myHasCollectedLogs;
		private long myLogChecksum;
	    internal long LogChecksum { get { return myLogChecksum; } set { myLogChecksum = value; } }
		internal uint[] IPFilterStart { get { return myIPFilterStart;} }
		/// <summary>
		/// Start and end arrays run in parallel, one entry per filter range; the defaults 0 and
		/// 0xffffffff form one range covering every address.
		/// </summary>
		private uint[] myIPFilterStart = new [] { 0U };
		internal uint[] IPFilterEnd { get { return myIPFilterEnd; } }
		private uint[] myIPFilterEnd = new[] { 0xffffffff };
		internal bool UpdateEnable { get { return myUpdateEnable; } set { myUpdateEnable = value; } }
        private bool myUpdateEnable;
		private string myConfigPath;
		internal DateTime UpdateLastCheck { get { return myUpdateLastCheck; } set { myUpdateLastCheck = value; } }
		DateTime myUpdateLastCheck = DateTime.MinValue;

		internal SystemNode(string theConfigPath)
		{
			Name = Common.ProductName;
			myConfigPath = theConfigPath;

		    // Interfaces are gathered once here; Refresh does not gather them again.
		    Management.GetNetworkInterfaces(myAvailableNetworkInterfaces);
		}

        internal bool IsNonProduction
        {
            get
            {
                // True as soon as any cluster is non-production; false for an empty list.
                foreach (var cn in ClusterList)
                {
                    if (cn.IsNonProduction)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool IsValidEula { get { return !myEULADate.Equals(DateTime.MinValue); } }

		internal void SetEulaDate(DateTime theDateTime)
		{
			myEULADate = theDateTime;
		}


		internal void LoadConfig()
		{
			// A missing config file is ignored and the defaults stay in place; any other load
			// error is traced.
			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external entities or DTDs.
				doc.XmlResolver = null;
				// The path is joined by plain concatenation, so myConfigPath must end with a
				// separator.
				doc.Load(myConfigPath + "config.xml");
				ParseConfig(doc);
			}
			catch (FileNotFoundException)
			{
			}
			catch (Exception e)
			{
				Trace.WriteLine("[SystemNode::LoadConfig] Unhandled System Configuration Error: " + e);
			}
		}

        public void Refresh()
        {
            // The list must be cleared first because ParseConfig only appends, so reloading
            // without it would duplicate every cluster.
            UpdateChecksum = 0;
            RebuildChecksum = 0;
            myClusterList.Clear();
            LoadConfig();
        }

        internal void ParseConfig(XmlNode theXmlNode)
        {
            try
            {
                XmlNode scNode = Calbezo.Tools.BraroTix.Classes.Common.GetElementXml("SystemConfig", theXmlNode);
                if (scNode == null)
                {
                    // Goes to the outer catch, which traces it; nothing is loaded.
                    throw new Exception("No systemConfig element found in configuration");
                }
                foreach (XmlNode node in scNode.ChildNodes)
                {
                    if (node.Name == "License")
                    {
                        string lic64 = node.InnerXml;
                        // Name falls back to the Description attribute, then to an empty string;
                        // ForceShowLog counts by its presence alone, whatever its value.
                        XmlAttribute attName = node.Attributes["Name"] ?? node.Attributes["Description"];
                        string name = attName != null ? attName.Value : "";
                        XmlAttribute attForceShowLog = node.Attributes["ForceShowLog"];
                        // Base64 text, then the RSA operation, then UTF-8 gives the license XML; a
                        // failure here goes to the outer catch, so the remaining elements and the
                        // sort are skipped.
                        string licstr = System.Text.Encoding.UTF8.GetString(RSAEncryption.PublicDecryption(Convert.FromBase64String(lic64)));
                        License license = ParseLicense(licstr);
                        if (license != null)
                        {
                            // The element's name replaces the N value ParseLicense read.
                            license.Name = name;
                            ClusterNode cn = new ClusterNode();
                            cn.ParentNode = this;
                            cn.LicenseStr = lic64;
                            cn.License = license;
                            ObjectStoreClusterNode onode = null;
                            // Object-store and gateway children share the cluster's ServerNodeList
                            // and cluster IP; each is left null when the license lacks that part.
                            if (cn.License.ContainsStorage)
                            {
                                onode = new ObjectStoreClusterNode(license.ClusterIP, cn.ServerNodeList);
                                onode.ParentNode = cn;
                            }
                            GatewayClusterNode snode = null;
                            if (cn.License.ContainsGateway)
                            {
                                snode = new GatewayClusterNode(license.ClusterIP, cn.ServerNodeList);
                                snode.ParentNode = cn;
                            }
                            cn.ObjectStoreClusterNode = onode;
                            cn.GatewayClusterNode = snode;
                            cn.ForceShowLog = attForceShowLog != null;
                            myClusterList.Add(cn);
                        }
                        else
                        {
                            Trace.WriteLine("Invalid license!");
                        }
                    }
                    else if (node.Name == "NetworkInterface")
                    {
                        if (!string.IsNullOrWhiteSpace(node.InnerXml))
                        {
                            try
                            {
                                // A value that does not parse is ignored, keeping the previous
                                // selection.
                                mySelectedLocalIP = long.Parse(node.InnerXml);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else if (node.Name == "EULA")
                    {
                        if (!string.IsNullOrWhiteSpace(node.InnerXml))
                        {
                            try
                            {
                                // Uses the same sv-SE short date format that SaveConfig writes, so
                                // the value round-trips whatever the machine's culture.
                                myEULADate = DateTime.ParseExact(node.InnerXml, "d", new CultureInfo("sv-SE"));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else if (node.Name == "IPFilter")
                    {
                        try
                        {
                            XmlAttribute attRange = node.Attributes["Range"];
                            XmlAttribute attStart = node.Attributes["Start"];
                            XmlAttribute attEnd = node.Attributes["End"];
                            if (attRange != null)
                            {
                                string[] ranges = attRange.Value.Split(',');
                                uint[] start = new uint[ranges.Length];
                                uint[] end = new uint[ranges.Length];
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    string[] range = ranges[i].Split('-');
                                    start[i] = GetServerNameFromLong(IPAddress.Parse(range[0]).Address);
                                    end[i] = GetServerNameFromLong(IPAddress.Parse(range[1]).Address);
                                }
                                myIPFilterStart = start;
                                myIPFilterEnd = end;
                            }
                            else if (attStart != null && attEnd != null)
                            {
                                // Start and End replace only the first range, and the arrays keep
                                // their lengths.
                                myIPFilterStart[0] = GetServerNameFromLong(IPAddress.Parse(attStart.Value).Address);
                                myIPFilterEnd[0] = GetServerNameFromLong(IPAddress.Parse(attEnd.Value).Address);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (node.Name == "Update")
                    {
                        try
                        {
                            var attInterval = node.Attributes["Interval"];
                            var attLastCheck = node.Attributes["LastCheck"];
                            if (attInterval != null)
                            {
                                int value;
                                // A number enables updates when positive; otherwise the text true
                                // in any letter case enables them, which is how the True or False
                                // written by SaveConfig reads back.
                                if (int.TryParse(attInterval.Value, out value))
                                {
                                    myUpdateEnable = value > 0;
                                }
                                else
                                {
                                    myUpdateEnable = string.Compare(attInterval.Value, "true", StringComparison.CurrentCultureIgnoreCase) == 0;
                                }
                            }
                            else
                            {
                                myUpdateEnable = false;
                            }
                            if (attLastCheck != null)
                            {
                                // A bad date throws to the catch after myUpdateEnable is already
                                // set, leaving myUpdateLastCheck unchanged.
                                myUpdateLastCheck = DateTime.ParseExact(attLastCheck.Value, "d", new CultureInfo("sv-SE"));
                            }
                            else
                            {
                                myUpdateLastCheck = DateTime.MinValue;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Orders by ClusterNode's own comparison; an exception earlier in the loop skips
                // the sort.
                myClusterList.Sort();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[SystemNode::ParseConfig] Unhandled System Configuration Error: " + e);
            }
        }

        internal void SaveConfig()
        {
            try
            {
                // A new document is built on each save, so only the values held here are written.
                XmlDocument m_oXml = new XmlDocument();
                m_oXml.AppendChild(m_oXml.CreateXmlDeclaration("1.0", "UTF-8", "yes"));
                var xmlnodeSys = m_oXml.CreateElement("SystemConfig");
                m_oXml.AppendChild(xmlnodeSys);

                if (mySelectedLocalIP != 0)
                {
                    var xmlnodeIF = m_oXml.CreateElement("NetworkInterface");
                    xmlnodeIF.InnerXml = mySelectedLocalIP.ToString();
                    xmlnodeSys.AppendChild(xmlnodeIF);
                }

                if (!myEULADate.Equals(DateTime.MinValue))
                {
                    var xmlnodeEULA = m_oXml.CreateElement("EULA");
                    xmlnodeEULA.InnerXml = myEULADate.ToString("d", new CultureInfo("sv-SE"));
                    xmlnodeSys.AppendChild(xmlnodeEULA);
                }


                var xmlnodeIPFilter = m_oXml.CreateElement("IPFilter");
                string ranges = "";
                for (int i = 0; i < myIPFilterStart.Length; i++)
                {
                    string rangeStart = GetIPAddressFromServerName(myIPFilterStart[i]).ToString();
                    string rangeEnd = GetIPAddressFromServerName(myIPFilterEnd[i]).ToString();
                    if (i > 0)
                    {
                        ranges = ranges + ",";
                    }
                    ranges = ranges + rangeStart + "-" + rangeEnd;
                }
                xmlnodeIPFilter.SetAttribute("Range", ranges);
                xmlnodeSys.AppendChild(xmlnodeIPFilter);

                foreach (ClusterNode cn in myClusterList)
                {
                    var xmlnodeLic = m_oXml.CreateElement("License");
                    // ForceShowLog is written only together with a non-blank name.
                    if (!string.IsNullOrWhiteSpace(cn.License.Name))
                    {
                        xmlnodeLic.SetAttribute("Name", cn.License.Name);
                        if (cn.ForceShowLog)
                        {
                            xmlnodeLic.SetAttribute("ForceShowLog", "");
                        }
                    }
                    // The base64 text read at load is written back unchanged.
                    xmlnodeLic.InnerXml = cn.LicenseStr;
                    xmlnodeSys.AppendChild(xmlnodeLic);
                }

                var xmlnodeUpdate = m_oXml.CreateElement("Update");
                xmlnodeUpdate.SetAttribute("Interval", myUpdateEnable.ToString());
                // LastCheck is written even when unset, as the sv-SE text of DateTime.MinValue.
                xmlnodeUpdate.SetAttribute("LastCheck", myUpdateLastCheck.ToString("d", new CultureInfo("sv-SE")));
                xmlnodeSys.AppendChild(xmlnodeUpdate);

                m_oXml.Save(myConfigPath + "config.xml");
            }
            catch (Exception e)
            {
                Trace.WriteLine("[SystemNode::SaveConfig] Unhandled System Configuration Error: " + e);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "CA2202: Do not dispose objects multiple times")]
        internal static License ParseLicense(string theLicenseStr)
        {
            License license = new License();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(theLicenseStr);

                XmlNode licNode = Common.GetElementXml("Lic", doc);
                if (licNode == null)
                {
                    return null;
                }
                var atts = licNode.Attributes;
                license.Name = atts["N"].Value;
                // D has three forms: empty means no expiry (ExpireDate MaxValue), an sv-SE short
                // date sets ExpireDate, and anything else must be a whole number of days, with
                // ExpireDate left at MinValue.
                if (atts["D"].Value.Length == 0)
                {
                    license.Days = 0;
                    license.ExpireDate = DateTime.MaxValue;
                }
                else if (DateTime.TryParseExact(atts["D"].Value, "d", new CultureInfo("sv-SE"), DateTimeStyles.None, out license.ExpireDate))
                {
                    license.Days = 0;
                }
                else
                {
                    license.Days = Int32.Parse(atts["D"].Value);
                    license.ExpireDate = DateTime.MinValue;
                }

                license.GatewayLimit = Int32.Parse(string.IsNullOrEmpty(atts["GL"].Value) ? "0" : atts["GL"].Value, CultureInfo.InvariantCulture);
                // Without this attribute the license is rejected: the exception is traced and null
                // returned.
                if (atts["IBM"] == null)
                {
                    throw new Exception("Non IBM license");
                }
                license.StorageLimit = Int32.Parse(string.IsNullOrEmpty(atts["SL"].Value) ? "0" : atts["SL"].Value, CultureInfo.InvariantCulture);
                license.ClusterIP = IPAddress.Parse(atts["I"].Value).Address;
                // F is hexadecimal, e.g. 1F becomes the flags value 31.
                license.Features = (Features)UInt64.Parse(atts["F"].Value, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Storage when only SL is non-zero, Gateway when only GL is non-zero, Converged
                // when both or neither are; a COS attribute then overrides all three.
                if (license.StorageLimit != 0 && license.GatewayLimit == 0)
                {
                    license.ClusterType = ClusterType.Storage; // Storage
                }
                else if (license.StorageLimit == 0 && license.GatewayLimit != 0)
                {
                    license.ClusterType = ClusterType.Gateway; // Gateway
                }
                else
                {
                    license.ClusterType = ClusterType.Converged; // Converged
                }
                if (atts["COS"] != null)
                {
                    license.ClusterType = ClusterType.COS; // COS
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[SystemNode::ParseLicense] " + e);
                return null;
            }
            return license;
        }

		internal static uint GetServerNameFromLong(long theIPAddress)
		{
			return (	((uint)(((theIPAddress << 24) & (long)0xff000000)) >> 0) |
						((uint)(((theIPAddress <<  8) & (long)0x00ff0000)) >> 0) |
						((uint)(((theIPAddress >>  8) & (long)0x0000ff00)) >> 0) |
						((uint)(((theIPAddress >> 24) & (long)0x000000ff)) >> 0));
		}

		internal static IPAddress GetIPAddressFromServerName(uint theServerName)
		{
			// Reverses the bytes again, undoing GetServerNameFromLong: 0x0A000001 gives back
			// 10.0.0.1.
			return new IPAddress(	((((long)theServerName) << 24) & 0xff000000) |
									((((long)theServerName) <<  8) & 0x00ff0000) |
									((((long)theServerName) & 0x00ff0000) >> 8)  |
									((((long)theServerName) & 0xff000000) >> 24));
		}

    }
}
