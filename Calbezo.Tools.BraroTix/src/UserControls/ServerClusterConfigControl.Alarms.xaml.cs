/*
 * Keeps the alarm and logging section of the cluster configuration control in step with the
 * object-store and gateway parts of the bound cluster node. UpdateAlarmLogConfigFields copies node
 * settings into the SMTP, e-mail, SNMP, syslog, alert-filter and gateway log-level controls. The
 * change handlers go the other way: each validates one edit and writes an accepted value into the
 * CurrentConfig of every node part that is present. Each field has a background colour: white when
 * CurrentConfig equals PublishedConfig, light yellow when they differ, and light pink when the
 * input fails its check and is not stored. When both node parts exist they receive the same value,
 * and the colour reflects whichever part is compared last.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using GatewayLogLevel = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayLogLevel;
using System.Diagnostics;


namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for ServerClusterConfigControl.xaml
	/// </summary>
	public partial class ServerClusterConfigControl : UserControl
	{
		/// <summary>
		/// Fills the alarm fields first from the object-store part when the license contains
		/// storage, then from the gateway part when it contains gateway. With both licensed, the
		/// gateway pass runs second, so its text and colours overwrite the storage ones. Each part
		/// is dereferenced only inside its own license branch, so a part that is absent for an
		/// unlicensed role is never touched.
		/// </summary>
		internal void UpdateAlarmLogConfigFields(ClusterNode theClusterNode)
		{
			ObjectStoreClusterNode theStorage = theClusterNode.ObjectStoreClusterNode;
			// The SMTP server, port, user name, password and recipient address take their text
			// from CurrentConfig. The sender address and every field below take theirs from
			// PublishedConfig. Every background still compares CurrentConfig with PublishedConfig.
			if (theClusterNode.License.ContainsStorage) {
				mySmtpServer.Text = theStorage.CurrentConfig.SmtpServer;
				mySmtpServer.Background = theStorage.CurrentConfig.SmtpServer == theStorage.PublishedConfig.SmtpServer ? Brushes.White : Brushes.LightYellow;
				mySmtpPort.Text = theStorage.CurrentConfig.SmtpPort.ToString();
				mySmtpPort.Background = theStorage.CurrentConfig.SmtpPort == theStorage.PublishedConfig.SmtpPort ? Brushes.White : Brushes.LightYellow;
				mySmtpUsername.Text = theStorage.CurrentConfig.SmtpUsername;
				mySmtpUsername.Background = theStorage.CurrentConfig.SmtpUsername == theStorage.PublishedConfig.SmtpUsername ? Brushes.White : Brushes.LightYellow;
				// The password box is filled through Password rather than Text, and its colour
				// uses the same plain string comparison as the other fields.
				mySmtpPassword.Password = theStorage.CurrentConfig.SmtpPassword;
				mySmtpPassword.Background = theStorage.CurrentConfig.SmtpPassword == theStorage.PublishedConfig.SmtpPassword ? Brushes.White : Brushes.LightYellow;
				myEmailAddress.Text = theStorage.CurrentConfig.EmailAddress;
				myEmailAddress.Background = theStorage.CurrentConfig.EmailAddress == theStorage.PublishedConfig.EmailAddress ? Brushes.White : Brushes.LightYellow;
				myFromEmailAddress.Text = theStorage.PublishedConfig.FromEmailAddress;
				myFromEmailAddress.Background = theStorage.CurrentConfig.FromEmailAddress == theStorage.PublishedConfig.FromEmailAddress ? Brushes.White : Brushes.LightYellow;

				mySnmpServer.Text = theStorage.PublishedConfig.SnmpServer;
				mySnmpServer.Background = theStorage.CurrentConfig.SnmpServer == theStorage.PublishedConfig.SnmpServer ? Brushes.White : Brushes.LightYellow;
				mySnmpPort.Text = theStorage.PublishedConfig.SnmpPort.ToString();
				mySnmpPort.Background = theStorage.CurrentConfig.SnmpPort == theStorage.PublishedConfig.SnmpPort ? Brushes.White : Brushes.LightYellow;
				mySnmpCommunity.Text = theStorage.PublishedConfig.SnmpCommunity;
				mySnmpCommunity.Background = theStorage.CurrentConfig.SnmpCommunity == theStorage.PublishedConfig.SnmpCommunity ? Brushes.White : Brushes.LightYellow;
				// These are three independent checks. A mode other than None, TCP or UDP selects
				// no item, so whichever item was selected before stays selected.
				if (theStorage.PublishedConfig.SyslogMode == SyslogType.None)
					mySyslogModeNone.IsSelected = true;
				if (theStorage.PublishedConfig.SyslogMode == SyslogType.TCP)
					mySyslogModeTcp.IsSelected = true;
				if (theStorage.PublishedConfig.SyslogMode == SyslogType.UDP)
					mySyslogModeUdp.IsSelected = true;
				// The mode colour is set on mySyslogMode as a whole, not on the item that was
				// selected.
				mySyslogMode.Background = theStorage.CurrentConfig.SyslogMode == theStorage.PublishedConfig.SyslogMode ? Brushes.White : Brushes.LightYellow;
				mySyslogServer.Text = theStorage.PublishedConfig.SyslogServer;
				mySyslogServer.Background = theStorage.CurrentConfig.SyslogServer == theStorage.PublishedConfig.SyslogServer ? Brushes.White : Brushes.LightYellow;
				mySyslogPort.Text = theStorage.PublishedConfig.SyslogPort.ToString();
				mySyslogPort.Background = theStorage.CurrentConfig.SyslogPort == theStorage.PublishedConfig.SyslogPort ? Brushes.White : Brushes.LightYellow;
				mySyslogFacility.Text = theStorage.PublishedConfig.SyslogFacility;
				mySyslogFacility.Background = theStorage.CurrentConfig.SyslogFacility == theStorage.PublishedConfig.SyslogFacility ? Brushes.White : Brushes.LightYellow;

				myFilterIgmpQuerier.IsChecked = theStorage.PublishedConfig.FilterIgmpAlerts;
				myFilterIgmpQuerier.Background = theStorage.CurrentConfig.FilterIgmpAlerts == theStorage.PublishedConfig.FilterIgmpAlerts ? Brushes.White : Brushes.LightYellow;
				myFilterSshAccess.IsChecked = theStorage.PublishedConfig.FilterSshAlerts;
				myFilterSshAccess.Background = theStorage.CurrentConfig.FilterSshAlerts == theStorage.PublishedConfig.FilterSshAlerts ? Brushes.White : Brushes.LightYellow;
			}

			// This pass runs after the storage pass. With both licenses, the gateway values are
			// the ones left on screen.
			GatewayClusterNode theGateway = theClusterNode.GatewayClusterNode;
			if (theClusterNode.License.ContainsGateway) {
				mySmtpServer.Text = theGateway.CurrentConfig.SmtpServer;
				mySmtpServer.Background = theGateway.CurrentConfig.SmtpServer == theGateway.PublishedConfig.SmtpServer ? Brushes.White : Brushes.LightYellow;
				mySmtpPort.Text = theGateway.CurrentConfig.SmtpPort.ToString();
				mySmtpPort.Background = theGateway.CurrentConfig.SmtpPort == theGateway.PublishedConfig.SmtpPort ? Brushes.White : Brushes.LightYellow;
				mySmtpUsername.Text = theGateway.CurrentConfig.SmtpUsername;
				mySmtpUsername.Background = theGateway.CurrentConfig.SmtpUsername == theGateway.PublishedConfig.SmtpUsername ? Brushes.White : Brushes.LightYellow;
				mySmtpPassword.Password = theGateway.CurrentConfig.SmtpPassword;
				mySmtpPassword.Background = theGateway.CurrentConfig.SmtpPassword == theGateway.PublishedConfig.SmtpPassword ? Brushes.White : Brushes.LightYellow;
				myEmailAddress.Text = theGateway.CurrentConfig.EmailAddress;
				myEmailAddress.Background = theGateway.CurrentConfig.EmailAddress == theGateway.PublishedConfig.EmailAddress ? Brushes.White : Brushes.LightYellow;
				myFromEmailAddress.Text = theGateway.PublishedConfig.FromEmailAddress;
				myFromEmailAddress.Background = theGateway.CurrentConfig.FromEmailAddress == theGateway.PublishedConfig.FromEmailAddress ? Brushes.White : Brushes.LightYellow;

				mySnmpServer.Text = theGateway.PublishedConfig.SnmpServer;
				mySnmpServer.Background = theGateway.CurrentConfig.SnmpServer == theGateway.PublishedConfig.SnmpServer ? Brushes.White : Brushes.LightYellow;
				mySnmpPort.Text = theGateway.PublishedConfig.SnmpPort.ToString();
				mySnmpPort.Background = theGateway.CurrentConfig.SnmpPort == theGateway.PublishedConfig.SnmpPort ? Brushes.White : Brushes.LightYellow;
				mySnmpCommunity.Text = theGateway.PublishedConfig.SnmpCommunity;
				mySnmpCommunity.Background = theGateway.CurrentConfig.SnmpCommunity == theGateway.PublishedConfig.SnmpCommunity ? Brushes.White : Brushes.LightYellow;
				if (theGateway.PublishedConfig.SyslogMode == SyslogType.None)
					mySyslogModeNone.IsSelected = true;
				if (theGateway.PublishedConfig.SyslogMode == SyslogType.TCP)
					mySyslogModeTcp.IsSelected = true;
				if (theGateway.PublishedConfig.SyslogMode == SyslogType.UDP)
					mySyslogModeUdp.IsSelected = true;

				mySyslogMode.Background = theGateway.CurrentConfig.SyslogMode == theGateway.PublishedConfig.SyslogMode ? Brushes.White : Brushes.LightYellow;
				mySyslogServer.Text = theGateway.PublishedConfig.SyslogServer;
				mySyslogServer.Background = theGateway.CurrentConfig.SyslogServer == theGateway.PublishedConfig.SyslogServer ? Brushes.White : Brushes.LightYellow;
				mySyslogPort.Text = theGateway.PublishedConfig.SyslogPort.ToString();
				mySyslogPort.Background = theGateway.CurrentConfig.SyslogPort == theGateway.PublishedConfig.SyslogPort ? Brushes.White : Brushes.LightYellow;
				mySyslogFacility.Text = theGateway.PublishedConfig.SyslogFacility;
				mySyslogFacility.Background = theGateway.CurrentConfig.SyslogFacility == theGateway.PublishedConfig.SyslogFacility ? Brushes.White : Brushes.LightYellow;

				myFilterIgmpQuerier.IsChecked = theGateway.PublishedConfig.FilterIgmpAlerts;
				myFilterIgmpQuerier.Background = theGateway.CurrentConfig.FilterIgmpAlerts == theGateway.PublishedConfig.FilterIgmpAlerts ? Brushes.White : Brushes.LightYellow;
				myFilterSshAccess.IsChecked = theGateway.PublishedConfig.FilterSshAlerts;
				myFilterSshAccess.Background = theGateway.CurrentConfig.FilterSshAlerts == theGateway.PublishedConfig.FilterSshAlerts ? Brushes.White : Brushes.LightYellow;

				// Each box is checked only when every bit of its flag is set in the published
				// LogLevel; other bits are ignored by the mask. These boxes get no yellow marking,
				// and they are filled only under a gateway license.
				myLogSmbCmd.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.CIFS_Command) == GatewayLogLevel.CIFS_Command;
				myLogSmbStorage.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.CIFS_Storage) == GatewayLogLevel.CIFS_Storage;
				myLogSmbOthers.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.CIFS_Others) == GatewayLogLevel.CIFS_Others;
				myLogCacheOperation.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.Cache_Operation) == GatewayLogLevel.Cache_Operation;
				myLogCacheRedirect.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.Cache_Redirect) == GatewayLogLevel.Cache_Redirect;
				myLogCacheBlock.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.Cache_Block) == GatewayLogLevel.Cache_Block;
				myLogCacheDisk.IsChecked = (theGateway.PublishedConfig.LogLevel & GatewayLogLevel.Cache_Disk) == GatewayLogLevel.Cache_Disk;
			}
		}

		/// <summary>
		/// Handles a change to either alert-filter box. It writes the states of both boxes, not
		/// just the sender's, into the CurrentConfig of each present node part and recolours both
		/// boxes. IsChecked.Value throws if a box is in the null, indeterminate state. The gateway
		/// block runs last, so its comparison sets the colours when both parts exist.
		/// </summary>
		private void OnFliterAlertsChanged(object theSender, RoutedEventArgs theE)
		{
			if (myClusterNode.ObjectStoreClusterNode != null) {
				myClusterNode.ObjectStoreClusterNode.CurrentConfig.FilterIgmpAlerts = myFilterIgmpQuerier.IsChecked.Value;
				myFilterIgmpQuerier.Background = myClusterNode.ObjectStoreClusterNode.CurrentConfig.FilterIgmpAlerts == myClusterNode.ObjectStoreClusterNode.PublishedConfig.FilterIgmpAlerts ? Brushes.White : Brushes.LightYellow;
				myClusterNode.ObjectStoreClusterNode.CurrentConfig.FilterSshAlerts = myFilterSshAccess.IsChecked.Value;
				myFilterSshAccess.Background = myClusterNode.ObjectStoreClusterNode.CurrentConfig.FilterSshAlerts == myClusterNode.ObjectStoreClusterNode.PublishedConfig.FilterSshAlerts ? Brushes.White : Brushes.LightYellow;
			}

			if (myClusterNode.GatewayClusterNode != null) {
				myClusterNode.GatewayClusterNode.CurrentConfig.FilterIgmpAlerts = myFilterIgmpQuerier.IsChecked.Value;
				myFilterIgmpQuerier.Background = myClusterNode.GatewayClusterNode.CurrentConfig.FilterIgmpAlerts == myClusterNode.GatewayClusterNode.PublishedConfig.FilterIgmpAlerts ? Brushes.White : Brushes.LightYellow;
				myClusterNode.GatewayClusterNode.CurrentConfig.FilterSshAlerts = myFilterSshAccess.IsChecked.Value;
				myFilterSshAccess.Background = myClusterNode.GatewayClusterNode.CurrentConfig.FilterSshAlerts == myClusterNode.GatewayClusterNode.PublishedConfig.FilterSshAlerts ? Brushes.White : Brushes.LightYellow;
			}
		}

		/// <summary>
		/// Stores the typed SMTP server in each present node part when the text passes the prefix
		/// test or is empty; otherwise the box turns pink and nothing is stored. Any exception is
		/// only written to Trace, and the box keeps the colour it had.
		/// </summary>
		private void OnSmtpServerChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				// Only the start of the text is tested and there is no IgnoreCase. The text needs
				// a leading lowercase letter or digit, so "smtp.local" passes on "smtp" and
				// "1.2.3.4" on "1", while "Mail" turns pink.
				var aRegex = new Regex(@"^([a-z0-9](?:[a-z0-9-]*[a-z0-9])?)");
				if (aRegex.Match(mySmtpServer.Text).Success || string.IsNullOrEmpty(mySmtpServer.Text)) {
					// With no bound cluster node, accepted text is stored nowhere and the colour
					// is left unchanged.
					if (myClusterNode == null)
						return;

					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SmtpServer = mySmtpServer.Text;
						mySmtpServer.Background = aGateway.CurrentConfig.SmtpServer == aGateway.PublishedConfig.SmtpServer ? Brushes.White : Brushes.LightYellow;
					}

					// Here storage is handled after the gateway, the reverse of
					// UpdateAlarmLogConfigFields, so with both parts present the storage
					// comparison decides the colour.
					if (aStorage != null) {
						aStorage.CurrentConfig.SmtpServer = mySmtpServer.Text;
						mySmtpServer.Background = aStorage.CurrentConfig.SmtpServer == aStorage.PublishedConfig.SmtpServer ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					mySmtpServer.Background = Brushes.LightPink;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnSmtpServerChanged] " + e);
			}
		}

		/// <summary>
		/// Accepts digits only and parses them as Int16, so 25 or 587 is stored. Text such as
		/// "70000" matches the pattern, but Convert.ToInt16 throws OverflowException for anything
		/// above 32767. The catch only traces it, so the config keeps its old port and the colour
		/// does not change.
		/// </summary>
		private void OnSmtpPortChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				var aRegex = new Regex(@"^[0-9]+$");
				var aMatch = aRegex.Match(mySmtpPort.Text);
				// Empty text passes this test, but Convert.ToInt16 throws FormatException on an
				// empty string. Clearing the box therefore ends in the catch with nothing stored.
				if (aMatch.Success || string.IsNullOrEmpty(mySmtpPort.Text)) {
					if (myClusterNode == null)
						return;

					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SmtpPort = Convert.ToInt16(mySmtpPort.Text, CultureInfo.InvariantCulture);
						mySmtpPort.Background = aGateway.CurrentConfig.SmtpPort == aGateway.PublishedConfig.SmtpPort ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						// The text is converted again for the storage part. If the gateway
						// conversion throws first, neither part is updated.
						aStorage.CurrentConfig.SmtpPort = Convert.ToInt16(mySmtpPort.Text, CultureInfo.InvariantCulture);
						mySmtpPort.Background = aStorage.CurrentConfig.SmtpPort == aStorage.PublishedConfig.SmtpPort ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					// Non-digit input such as "25a" turns the box pink and is not stored.
					if (!String.IsNullOrEmpty(mySmtpPort.Text))
						mySmtpPort.Background = Brushes.LightPink;
					else
						mySmtpPort.Background = Brushes.White;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnSmtpPortChanged] " + e);
			}
		}

		private void OnSmtpUsernameChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				var aRegex = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
				var aMatch = aRegex.Match(mySmtpUsername.Text);
				// Empty text is stored as an empty user name.
				if (aMatch.Success || mySmtpUsername.Text.Length == 0) {
					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SmtpUsername = mySmtpUsername.Text;
						mySmtpUsername.Background = aGateway.CurrentConfig.SmtpUsername == aGateway.PublishedConfig.SmtpUsername ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.SmtpUsername = mySmtpUsername.Text;
						mySmtpUsername.Background = aStorage.CurrentConfig.SmtpUsername == aStorage.PublishedConfig.SmtpUsername ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					mySmtpUsername.Background = Brushes.LightPink;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnSmtpUsernameChanged] " + e);
			}
		}

		/// <summary>
		/// Stores any password that has no space character; a password containing a space turns the
		/// box pink and is not stored. Only the plain space is tested, so a tab is accepted. This
		/// handler takes RoutedEventArgs because it follows the password box's change event rather
		/// than a text change.
		/// </summary>
		private void OnSmtpPasswordChanged(object theSender, RoutedEventArgs theE)
		{
			try {
				if (mySmtpPassword.Password.Contains(' ') == false || mySmtpPassword.Password.Length == 0) {
					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SmtpPassword = mySmtpPassword.Password;
						mySmtpPassword.Background = aGateway.CurrentConfig.SmtpPassword == aGateway.PublishedConfig.SmtpPassword ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.SmtpPassword = mySmtpPassword.Password;
						mySmtpPassword.Background = aStorage.CurrentConfig.SmtpPassword == aStorage.PublishedConfig.SmtpPassword ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					mySmtpPassword.Background = Brushes.LightPink;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnSmtpPasswordChanged] " + e);
			}
		}

		private void OnEmailAddressChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				if (Regex.IsMatch(myEmailAddress.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase) || String.IsNullOrEmpty(myEmailAddress.Text)) {
					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.EmailAddress = myEmailAddress.Text;
						myEmailAddress.Background = aGateway.CurrentConfig.EmailAddress == aGateway.PublishedConfig.EmailAddress ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.EmailAddress = myEmailAddress.Text;
						myEmailAddress.Background = aStorage.CurrentConfig.EmailAddress == aStorage.PublishedConfig.EmailAddress ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					myEmailAddress.Background = Brushes.LightPink;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnEmailAddressChanged] " + e);
			}
		}

		private void OnFromEmailAddressChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				// Applies the same pattern and the same flow as the recipient address, this time
				// to the sender address.
				if (Regex.IsMatch(myFromEmailAddress.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase) || String.IsNullOrEmpty(myFromEmailAddress.Text)) {
					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.FromEmailAddress = myFromEmailAddress.Text;
						myFromEmailAddress.Background = aGateway.CurrentConfig.FromEmailAddress == aGateway.PublishedConfig.FromEmailAddress ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.FromEmailAddress = myFromEmailAddress.Text;
						myFromEmailAddress.Background = aStorage.CurrentConfig.FromEmailAddress == aStorage.PublishedConfig.FromEmailAddress ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					myFromEmailAddress.Background = Brushes.LightPink;
				}
			}
			catch (Exception e) {
				Trace.WriteLine("[ServerClusterConfigControl::OnFromEmailAddressChanged] " + e);
			}
		}

		private void OnSnmpServerChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				// Same prefix rule as the SMTP server, which needs a leading lowercase letter or
				// digit.
				var aRegex = new Regex(@"^([a-z0-9](?:[a-z0-9-]*[a-z0-9])?)");
				var aMatch = aRegex.Match(mySnmpServer.Text);
				if (aMatch.Success || string.IsNullOrEmpty(mySnmpServer.Text)) {
					if (myClusterNode == null)
						return;

					// Empty text skips the parse and is stored as an empty server. The parsed
					// address is discarded, because the call serves only as a check that throws on
					// text that is not an address.
					if (aMatch.Success) {
						IPAddress.Parse(mySnmpServer.Text);
					}

					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SnmpServer = mySnmpServer.Text;
						mySnmpServer.Background = aGateway.CurrentConfig.SnmpServer == aGateway.PublishedConfig.SnmpServer ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.SnmpServer = mySnmpServer.Text;
						mySnmpServer.Background = aStorage.CurrentConfig.SnmpServer == aStorage.PublishedConfig.SnmpServer ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					mySnmpServer.Background = Brushes.LightPink;
				}
			}
			catch (Exception) {
				mySnmpServer.Background = Brushes.LightPink;
			}
		}

		/// <summary>
		/// Parses the port as UInt16, so values from 0 to 65535 are stored, while "70000" throws
		/// OverflowException and the catch turns the box pink. With a node bound, empty text also
		/// passes the pattern but makes Convert.ToUInt16 throw FormatException, so clearing the box
		/// turns it pink without storing anything.
		/// </summary>
		private void OnSnmpPortChanged(object theSender, TextChangedEventArgs theE)
		{
			try {
				var aRegex = new Regex(@"^[0-9]+$");
				var aMatch = aRegex.Match(mySnmpPort.Text);
				if (aMatch.Success || string.IsNullOrEmpty(mySnmpPort.Text)) {
					if (myClusterNode == null)
						return;

					var aGateway = myClusterNode.GatewayClusterNode;
					var aStorage = myClusterNode.ObjectStoreClusterNode;

					if (aGateway != null) {
						aGateway.CurrentConfig.SnmpPort = Convert.ToUInt16(mySnmpPort.Text, CultureInfo.InvariantCulture);
						mySnmpPort.Background = aGateway.CurrentConfig.SnmpPort == aGateway.PublishedConfig.SnmpPort ? Brushes.White : Brushes.LightYellow;
					}

					if (aStorage != null) {
						aStorage.CurrentConfig.SnmpPort = Convert.ToUInt16(mySnmpPort.Text, CultureInfo.InvariantCulture);
						mySnmpPort.Background = aStorage.CurrentConfig.SnmpPort == aStorage.PublishedConfig.SnmpPort ? Brushes.White : Brushes.LightYellow;
					}
				}
				else {
					mySnmpPort.Background = Brushes.LightPink;
				}
			}
			catch (Exception) {
				mySnmpPort.Background = Brushes.LightPink;
			}
		}
	}
}
