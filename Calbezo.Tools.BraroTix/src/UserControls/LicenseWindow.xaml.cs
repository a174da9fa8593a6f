/*
 * Lets the user paste an encoded license key, shows what the key grants, and then activates and
 * imports it into the system configuration. On each text change the key is cleaned and decoded
 * (Base64, RSA public-key decryption, UTF-8, SystemNode.ParseLicense) and the detail fields are
 * filled in. Import is enabled only for a valid key that matches the expected cluster. The Import
 * button's OnActivate handler sends the cleaned key to LicenseManagement on a background task,
 * checks the returned license and passes it to ImportLicense. That method either replaces the
 * license of a ClusterNode StatusMonitor already knows for the cluster IP, or adds a new
 * ClusterNode with object-store and gateway children; in both cases it saves the configuration.
 */
#region usings
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;

using Trace = System.Diagnostics.Trace;

using Common = Calbezo.Tools.BraroTix.Classes.Common;
using License = Calbezo.Tools.BraroTix.Classes.License;
using RSAEncryption = Calbezo.Tools.BraroTix.Classes.RSAEncryption;
using StatusMonitor = Calbezo.Tools.BraroTix.Classes.StatusMonitor;
using SystemNode = Calbezo.Tools.BraroTix.Classes.SystemNode;
using ClusterNode = Calbezo.Tools.BraroTix.Classes.ClusterNode;
using ObjectStoreClusterNode = Calbezo.Tools.BraroTix.Classes.ObjectStoreClusterNode;
using GatewayClusterNode = Calbezo.Tools.BraroTix.Classes.GatewayClusterNode;
using LicenseManagement = Calbezo.Tools.BraroTix.Classes.LicenseManagement;
#endregion

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class LicenseWindow
    {
        #region internal fields
        /// <summary>
        /// Set to true only once a license has been saved into the system configuration, either by
        /// updating a known cluster or by adding a new one. It stays false when the window is
        /// closed without that.
        /// </summary>
        internal bool LicenseImported = false;
        #endregion


        #region private fields
        /// <summary>
        /// Holds the whitespace-stripped key from the last text change; activation sends this
        /// value, not the raw text box contents. It is stored before decoding, so it may hold text
        /// that failed to parse, but Import is disabled in that case.
        /// </summary>
        private string myEncodedLicense = null;
        /// <summary>
        /// Zero accepts a license for any cluster. Any other value must equal the license's
        /// ClusterIP, as OnTextChanged checks, otherwise the key is rejected with "Cluster ID does
        /// not match".
        /// </summary>
        private long myClusterIP = 0;
        #endregion


        #region c'tors
        public LicenseWindow(long theClusterIP)
        {
            this.myClusterIP = theClusterIP;

            InitializeComponent();
            // Import stays disabled until OnTextChanged has decoded a valid key for the expected
            // cluster.
            myImportButton.IsEnabled = false;
        }
        #endregion


        #region private methods
        /// <summary>
        /// Decodes the encoded license the same way OnTextChanged does, names it from the
        /// description box and wraps it in a new ClusterNode under the system node. Both are then
        /// handed to the overload that merges or adds them. After a parse, valid or not, the Import
        /// button is rewired from OnActivate to OnClose and relabelled, so a second click closes
        /// the window instead of activating again. A decoding exception skips that rewiring and
        /// only shows a warning.
        /// </summary>
        private void ImportLicense(string theEncLicenseString)
        {
            SystemNode theSystemNode = StatusMonitor.SystemNode;

            try
            {
                string theDecodedLicenseString = System.Text.Encoding.UTF8.GetString(RSAEncryption.PublicDecryption(System.Convert.FromBase64String(theEncLicenseString)));

                License theLicense = SystemNode.ParseLicense(theDecodedLicenseString);
                if (theLicense != null)
                {
                    theLicense.Name = myClusterDescription.Text;

                    ClusterNode theClusterNode = new ClusterNode();
                    theClusterNode.ParentNode = theSystemNode;
                    // LicenseStr keeps the encoded form and License the parsed one; both are
                    // copied onto the existing node when the cluster is already known.
                    theClusterNode.LicenseStr = theEncLicenseString;
                    theClusterNode.License = theLicense;

                    ImportLicense(theLicense, theSystemNode, theClusterNode);
                }
                else
                {
                    new InfoWindow("License", "Import license", "Invalid license") { Owner = this }.ShowDialog();
                }

                this.myImportButton.Click -= this.OnActivate;
                this.myImportButton.Click += this.OnClose;
                this.myImportButton.Content = "Close";
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("[LicenseWindow::ImportLicense] " + exc);
                new WarningWindow("Import license", "Invalid license", exc.Message) { Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Looks the cluster up by the license's ClusterIP. A known cluster keeps its node and
        /// child nodes, and only its license string and parsed license are replaced. An unknown
        /// cluster is added with an ObjectStoreClusterNode when the license contains storage and a
        /// GatewayClusterNode when it contains gateway, so a converged license gets both. In either
        /// case the configuration is saved, LicenseImported is set and the window closes after an
        /// info message.
        /// </summary>
        private void ImportLicense(License theLicense, SystemNode theSystemNode, ClusterNode theClusterNode)
        {
            ClusterNode theExistingClusterNode = StatusMonitor.FindClusterNode(theLicense.ClusterIP);
            if (theExistingClusterNode != null)
            {
                theExistingClusterNode.LicenseStr = theClusterNode.LicenseStr;
                theExistingClusterNode.License = theLicense;
                // Copies the install date from the existing object-store config, or the gateway
                // config of a gateway-only cluster, so replacing a license keeps the cluster's
                // original install date.
                theExistingClusterNode.License.InstallDate = theExistingClusterNode.ObjectStoreClusterNode != null ? theExistingClusterNode.ObjectStoreClusterNode.PublishedConfig.InstallDate : theExistingClusterNode.GatewayClusterNode.PublishedConfig.InstallDate;

                theSystemNode.SaveConfig();
                this.LicenseImported = true;

                new InfoWindow(theExistingClusterNode.Name, "Import license", "License is successfully updated") { Owner = this }.ShowDialog();
                this.Close();
            }
            else
            {
                if (theExistingClusterNode == null)
                {
                    if (!string.IsNullOrWhiteSpace(this.myClusterDescription.Text))
                    {
                        theLicense.Name = this.myClusterDescription.Text;
                    }

                    ObjectStoreClusterNode theObjectStoreClusterNode = null;
                    if (theClusterNode.License.ContainsStorage)
                    {
                        // Each child node is built from the license's cluster IP and the new
                        // node's ServerNodeList. It then takes the license name as its current
                        // config name and gets the cluster object StatusMonitor returns for that
                        // IP.
                        theObjectStoreClusterNode = new ObjectStoreClusterNode(theLicense.ClusterIP, theClusterNode.ServerNodeList);
                        theObjectStoreClusterNode.ParentNode = theClusterNode;
                        theClusterNode.ObjectStoreClusterNode = theObjectStoreClusterNode;

                        theClusterNode.ObjectStoreClusterNode.CurrentConfig.Name = theLicense.Name;
                        theClusterNode.ObjectStoreClusterNode.Cluster = StatusMonitor.AddObjectStoreCluster(theClusterNode.License.ClusterIP);
                    }

                    GatewayClusterNode theGatewayClusterNode = null;
                    if (theClusterNode.License.ContainsGateway)
                    {
                        theGatewayClusterNode = new GatewayClusterNode(theLicense.ClusterIP, theClusterNode.ServerNodeList);
                        theGatewayClusterNode.ParentNode = theClusterNode;
                        theClusterNode.GatewayClusterNode = theGatewayClusterNode;

                        theClusterNode.GatewayClusterNode.CurrentConfig.Name = theLicense.Name;
                        theClusterNode.GatewayClusterNode.Cluster = StatusMonitor.AddGatewayCluster(theClusterNode.License.ClusterIP);
                    }

                    // Sort uses ClusterNode's default ordering, so the new cluster takes its
                    // sorted place rather than staying at the end before SaveConfig writes the
                    // list.
                    theSystemNode.ClusterList.Add(theClusterNode);
                    theSystemNode.ClusterList.Sort();
                    theSystemNode.SaveConfig();
                    this.LicenseImported = true;

                    new InfoWindow(theClusterNode.Name, "Import license", "License is successfully imported") { Owner = this }.ShowDialog();
                    this.Close();
                }
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theRoutedEventArgs)
        {
            this.Close();
        }

        /// <summary>
        /// Click handler of the Import button until ImportLicense rewires the button to OnClose.
        /// </summary>
        private void OnActivate(object theSender, RoutedEventArgs theE)
        {
            this.ActivateLicense();
        }

        /// <summary>
        /// Runs on the background task. A null or blank result is treated by the caller as a
        /// failure to reach the license server.
        /// </summary>
        private string ActivateLicense(string theTicket)
        {
            return LicenseManagement.ActivateLicense(theTicket);
        }

        /// <summary>
        /// Shows the overlay while activation runs; the finally block hides it again on every path,
        /// including exceptions.
        /// </summary>
        private void ActivateLicense()
        {
            this.myLicenseWindowOverlay.Visibility = Visibility.Visible;
            try
            {
                // Copied to a local so the lambda captures a fixed value, even if a text change
                // updates myEncodedLicense while the wait loop below keeps calling
                // Common.DoEvents.
                string theTicket = this.myEncodedLicense;

                Task<string> theLicenseTask = new Task<string>(() => this.ActivateLicense(theTicket));
                theLicenseTask.Start();
                // The UI thread keeps calling Common.DoEvents on each pass instead of blocking on
                // the task, until the task completes or faults.
                while (!theLicenseTask.IsCompleted && !theLicenseTask.IsFaulted)
                {
                    Common.DoEvents();
                }
                // If the task faulted, Result throws an AggregateException, which the catch below
                // turns into the "Invalid operation" status.
                string theEncLicenseString = theLicenseTask.Result;
                if (!string.IsNullOrWhiteSpace(theEncLicenseString))
                {
                    // Decoded here only to check that the returned license parses. ImportLicense
                    // decodes the same string again and keeps the encoded form as LicenseStr.
                    string theDecodedLicenseString = System.Text.Encoding.UTF8.GetString(RSAEncryption.PublicDecryption(System.Convert.FromBase64String(theEncLicenseString)));
                    License theLicense = SystemNode.ParseLicense(theDecodedLicenseString);
                    if (theLicense != null)
                    {
                        this.ImportLicense(theEncLicenseString);
                    }
                    else
                    {
                        this.myLicenseStatus.Text = "Invalid license";
                        this.myLicenseType.Text = "";
                        this.myLicenseName.Text = "";
                        this.myLicenseIP.Text = "";
                        this.myLicenseLimit.Text = "";
                        this.myExpiresOn.Text = "";
                    }
                }
                else
                {
                    this.myLicenseStatus.Text = "Failed to contact license server";
                    this.myLicenseType.Text = "";
                    this.myLicenseName.Text = "";
                    this.myLicenseIP.Text = "";
                    this.myLicenseLimit.Text = "";
                    this.myExpiresOn.Text = "";
                }
            }
            catch (System.Exception exc)
            {
                this.myLicenseStatus.Text = "Invalid operation";
                this.myLicenseType.Text = "";
                this.myLicenseName.Text = "";
                this.myLicenseIP.Text = "";
                this.myLicenseLimit.Text = "";
                this.myExpiresOn.Text = "";

                Trace.WriteLine("[LicenseWindow::ActivateLicense] " + exc);
            }
            finally
            {
                this.myLicenseWindowOverlay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the detail fields by license kind. Storage-only shows the terabyte limit,
        /// gateway-only shows the server limit (labelled with Common.ProductName when IsCOS), and
        /// converged shows both. A license with neither flag sets only the status and the
        /// description. An ExpiresOn equal to DateTime.MaxValue shows as "[Never]".
        /// </summary>
        private void UpdateUI(License theLicense)
        {
            this.myLicenseStatus.Text = "OK";

            if (theLicense.ContainsStorage && !theLicense.ContainsGateway)
            {
                this.myLicenseType.Text = "ObjectStore";
                this.myLicenseName.Text = theLicense.Name;
                // IPAddress(long) takes the first octet from the lowest byte, so a ClusterIP of
                // 0x0100A8C0 shows as 192.168.0.1.
                this.myLicenseIP.Text = new IPAddress(theLicense.ClusterIP).ToString();
                this.myLicenseLimit.Text = theLicense.StorageLimit + " TB";
                this.myExpiresOn.Text = theLicense.ExpiresOn == System.DateTime.MaxValue ? "[Never]" : theLicense.ExpiresOn.ToShortDateString();
            }
            else if (theLicense.ContainsGateway && !theLicense.ContainsStorage)
            {
                this.myLicenseType.Text = theLicense.IsCOS ? Common.ProductName : "Gateway";
                this.myLicenseName.Text = theLicense.Name;
                this.myLicenseIP.Text = new IPAddress(theLicense.ClusterIP).ToString();
                this.myLicenseLimit.Text = theLicense.GatewayLimit + " servers";
                this.myExpiresOn.Text = theLicense.ExpiresOn == System.DateTime.MaxValue ? "[Never]" : theLicense.ExpiresOn.ToShortDateString();
            }
            else if (theLicense.ContainsGateway && theLicense.ContainsStorage)
            {
                this.myLicenseType.Text = "Converged";
                this.myLicenseName.Text = theLicense.Name;
                this.myLicenseIP.Text = new IPAddress(theLicense.ClusterIP).ToString();
                this.myLicenseLimit.Text = theLicense.StorageLimit + " TB and " + theLicense.GatewayLimit + " servers";
                this.myExpiresOn.Text = theLicense.ExpiresOn == System.DateTime.MaxValue ? "[Never]" : theLicense.ExpiresOn.ToShortDateString();
            }

            // The description box starts from the license name. The user may edit it before
            // importing, and ImportLicense copies it back onto the license.
            this.myClusterDescription.Text = theLicense.Name;
        }

        /// <summary>
        /// Re-validates the key on every change to the text box. A null parse result is turned into
        /// an exception, so every failure (bad Base64, failed decryption or a parse that yields
        /// nothing) ends in the same catch, which clears the fields and disables Import.
        /// </summary>
        private void OnTextChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Trimming and removing CR, LF, tab and space lets a key pasted over several lines
                // match the single-line form that is stored and later sent for activation.
                var thePureLicense = this.myLicenseKey.Text.Trim();
                thePureLicense = thePureLicense.Replace("\r", "");
                thePureLicense = thePureLicense.Replace("\n", "");
                thePureLicense = thePureLicense.Replace("\t", "");
                thePureLicense = thePureLicense.Replace(" ", "");

                this.myEncodedLicense = thePureLicense;
                var theDecodedLicenseString = System.Text.Encoding.UTF8.GetString(RSAEncryption.PublicDecryption(System.Convert.FromBase64String(this.myEncodedLicense)));
                License theLicense = SystemNode.ParseLicense(theDecodedLicenseString);
                if (theLicense != null)
                {
                    // Example: a window opened with cluster IP 0 accepts a key for any cluster,
                    // while one opened with a nonzero IP enables Import only for a license
                    // carrying that same ClusterIP.
                    if (this.myClusterIP == 0 || this.myClusterIP == theLicense.ClusterIP)
                    {
                        this.UpdateUI(theLicense);
                        this.myImportButton.IsEnabled = true;
                    }
                    else
                    {
                        this.myLicenseStatus.Text = "Cluster ID does not match";
                        this.myLicenseType.Text = "";
                        this.myLicenseName.Text = "";
                        this.myLicenseIP.Text = "";
                        this.myLicenseLimit.Text = "";
                        this.myExpiresOn.Text = "";

                        this.myImportButton.IsEnabled = false;
                    }
                }
                else
                {
                    throw new System.Exception();
                }
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("[LicenseWindow::OnTextChanged] " + exc);
                this.myLicenseStatus.Text = "Invalid license";
                this.myLicenseType.Text = "";
                this.myLicenseName.Text = "";
                this.myLicenseIP.Text = "";
                this.myLicenseLimit.Text = "";
                this.myExpiresOn.Text = "";

                this.myImportButton.IsEnabled = false;
            }
        }
        #endregion
    }
}
