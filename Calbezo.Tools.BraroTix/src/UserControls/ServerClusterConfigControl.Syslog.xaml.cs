/*
 * Handles edits to the SNMP community, syslog mode, server, port, facility and gateway log-level
 * fields of the control. Each handler copies the edited value into the CurrentConfig of the
 * gateway part, the object-store part or both of the shared myClusterNode. Afterwards the field
 * turns white when the value equals that part's PublishedConfig, light yellow when it differs, and
 * light pink when the input is rejected. When both parts are written, whichever comparison runs
 * last decides the colour. Handlers that reach a myClusterNode null check change no config when no
 * node is loaded.
 */
using Calbezo.Tools.BraroTix.Classes;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Telerik.Windows.Controls;
using System.Net;
using System.Text.RegularExpressions;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterConfigControl.xaml
    /// </summary>
    public partial class ServerClusterConfigControl : UserControl
    {

        #region Private Methods

		/// <summary>
		/// Handles all changes to the SNMP community setting.
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnSnmpCommunityChanged(object theSender, System.Windows.Controls.TextChangedEventArgs theE)
		{
            try
            {
                // Empty text and 1 to 63 characters pass. A 64-character community turns pink and
                // is not stored.
                if ((mySnmpCommunity.Text.Length > 0 && mySnmpCommunity.Text.Length < 64) || String.IsNullOrEmpty(mySnmpCommunity.Text))
                {
                    if (myClusterNode == null)
                    {
                        return;
                    }
                    // Either part may be null, and each one is written only when it is present.
                    GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;
                    ObjectStoreClusterNode aObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

                    if (aGatewayClusterNode != null)
                    {
                        aGatewayClusterNode.CurrentConfig.SnmpCommunity = mySnmpCommunity.Text;

                        // For example, typing over the published value shows yellow, and typing it
                        // back restores white.
                        mySnmpCommunity.Background = aGatewayClusterNode.CurrentConfig.SnmpCommunity == aGatewayClusterNode.PublishedConfig.SnmpCommunity ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                    if (aObjectStoreClusterNode != null)
                    {
                        aObjectStoreClusterNode.CurrentConfig.SnmpCommunity = mySnmpCommunity.Text;

                        // This runs after the gateway check, so with both parts present the
                        // object-store comparison sets the final colour.
                        mySnmpCommunity.Background = aObjectStoreClusterNode.CurrentConfig.SnmpCommunity == aObjectStoreClusterNode.PublishedConfig.SnmpCommunity ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                }
                else
                {
                    // The rejected text is not copied, so CurrentConfig keeps the last accepted
                    // value.
                    mySnmpCommunity.Background = System.Windows.Media.Brushes.LightPink;
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are only traced, and the field keeps whatever colour it had.
                Trace.WriteLine("[ServerClusterConfigControl::OnSnmpCommunityChanged] " + e);
            }

        }

		/// <summary>
		/// Handles all changes to the syslog output settings one.
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnSyslogModeChanged(object theSender, System.Windows.Controls.SelectionChangedEventArgs theE)
		{
            if (myClusterNode == null)
            {
                return;
            }
            GatewayClusterNode aGateway = myClusterNode.GatewayClusterNode;
            ObjectStoreClusterNode aObjNode = myClusterNode.ObjectStoreClusterNode;

			// The mode is read from the Tag string of the selected combo item, not from its
			// displayed text.
			string aSelektedItem = (mySyslogMode.SelectedItem as RadComboBoxItem).Tag as string;

			// Disabling greys out the server, port and facility fields, but their stored values
			// stay in CurrentConfig.
			if(aSelektedItem == "disable")
			{
                // The license flags, not null checks on the parts, decide which parts receive the
                // mode.
                if(myClusterNode.License.ContainsStorage)
                    aObjNode.CurrentConfig.SyslogMode = SyslogType.None;

                if (myClusterNode.License.ContainsGateway)
                    aGateway.CurrentConfig.SyslogMode = SyslogType.None;

				mySyslogServer.IsEnabled = false;
				mySyslogPort.IsEnabled = false;
				mySyslogFacility.IsEnabled = false;
			}
			else if(aSelektedItem == "tcp")
			{
                if (myClusterNode.License.ContainsStorage)
                    aObjNode.CurrentConfig.SyslogMode = SyslogType.TCP;

                if (myClusterNode.License.ContainsGateway)
                    aGateway.CurrentConfig.SyslogMode = SyslogType.TCP;
                
				mySyslogServer.IsEnabled = true;
				mySyslogPort.IsEnabled = true;
				mySyslogFacility.IsEnabled = true;
			}
			else if(aSelektedItem == "udp")
			{
                if (myClusterNode.License.ContainsStorage)
                    aObjNode.CurrentConfig.SyslogMode = SyslogType.UDP;

                if (myClusterNode.License.ContainsGateway)
                    aGateway.CurrentConfig.SyslogMode = SyslogType.UDP;
                
				mySyslogServer.IsEnabled = true;
				mySyslogPort.IsEnabled = true;
				mySyslogFacility.IsEnabled = true;
			}
            // The colour is recomputed even when the tag matches none of the three cases. With
            // both licenses, the gateway comparison runs last and wins.
            if (myClusterNode.License.ContainsStorage)
                mySyslogMode.Background = aObjNode.CurrentConfig.SyslogMode == aObjNode.PublishedConfig.SyslogMode ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
            if (myClusterNode.License.ContainsGateway)
                mySyslogMode.Background = aGateway.CurrentConfig.SyslogMode == aGateway.PublishedConfig.SyslogMode ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
            }

		/// <summary>
		/// Handles all changes to the syslog server settings.
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnSyslogServerChanged(object theSender, System.Windows.Controls.TextChangedEventArgs theE)
        {
            try
            {
                Regex stlip = new Regex(@"^([a-z0-9](?:[a-z0-9-]*[a-z0-9])?)");
                Match m = stlip.Match(mySyslogServer.Text);
                if (m.Success || String.IsNullOrEmpty(mySyslogServer.Text))
                {
                    // With no node loaded the method returns before the address parse, so invalid
                    // text leaves the colour unchanged.
                    if (myClusterNode == null)
                    {
                        return;
                    }
                    // The parsed address is discarded, because the call only serves as a check.
                    // Text such as "syslog-host" passes the pattern, but the parse throws and the
                    // catch below turns the field pink.
                    if (m.Success)
                        IPAddress.Parse(mySyslogServer.Text);

                    GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;
                    ObjectStoreClusterNode aObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

                    if (aGatewayClusterNode != null)
                    {
                        // The raw text is stored, not the parsed address. Empty text is stored as
                        // is and means no server.
                        aGatewayClusterNode.CurrentConfig.SyslogServer = mySyslogServer.Text;

                        mySyslogServer.Background = aGatewayClusterNode.CurrentConfig.SyslogServer == aGatewayClusterNode.PublishedConfig.SyslogServer ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                    if (aObjectStoreClusterNode != null)
                    {
                        aObjectStoreClusterNode.CurrentConfig.SyslogServer = mySyslogServer.Text;

                        mySyslogServer.Background = aObjectStoreClusterNode.CurrentConfig.SyslogServer == aObjectStoreClusterNode.PublishedConfig.SyslogServer ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                }
                else
                {
                    mySyslogServer.Background = System.Windows.Media.Brushes.LightPink;
                }
            }
            catch(System.Exception)
            {
                // Unlike the SNMP and facility handlers, the failure is not traced, because pink
                // is the only signal.
                mySyslogServer.Background = System.Windows.Media.Brushes.LightPink;
            }
		}

		/// <summary>
		/// Handles all changes to the syslog port setting. 
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnSyslogPortChanged(object theSender, System.Windows.Controls.TextChangedEventArgs theE)
		{
            try
            {
                Regex m_port = new Regex(@"^[0-9]+$");
                // Only ASCII digits pass the pattern. Empty text also gets through, but the
                // conversion below then throws.
                if (m_port.Match(mySyslogPort.Text).Success || String.IsNullOrEmpty(mySyslogPort.Text))
                {
                    if (myClusterNode == null)
                    {
                        return;
                    }
                    GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;
                    ObjectStoreClusterNode aObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

                    if (aGatewayClusterNode != null)
                    {
                        // Convert.ToUInt16 throws for empty text and for values above 65535, so
                        // "70000" ends up pink via the catch. "0514" is stored as 514. If this
                        // throws, the object-store part is not updated either.
                        aGatewayClusterNode.CurrentConfig.SyslogPort = System.Convert.ToUInt16(mySyslogPort.Text, System.Globalization.CultureInfo.InvariantCulture);

                        mySyslogPort.Background = aGatewayClusterNode.CurrentConfig.SyslogPort == aGatewayClusterNode.PublishedConfig.SyslogPort ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                    if (aObjectStoreClusterNode != null)
                    {
                        aObjectStoreClusterNode.CurrentConfig.SyslogPort = System.Convert.ToUInt16(mySyslogPort.Text, System.Globalization.CultureInfo.InvariantCulture);

                        mySyslogPort.Background = aObjectStoreClusterNode.CurrentConfig.SyslogPort == aObjectStoreClusterNode.PublishedConfig.SyslogPort ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                }
                else
                {
                    mySyslogPort.Background = System.Windows.Media.Brushes.LightPink;
                }
            }
            catch (System.Exception)
            {
                // The pink colour covers both format and overflow failures from the conversion,
                // and CurrentConfig keeps the previous port.
                mySyslogPort.Background = System.Windows.Media.Brushes.LightPink;
            }
        }

		/// <summary>
		/// Handles all changes to the syslog facility.
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnSyslogFacilityChanged(object theSender, System.Windows.Controls.TextChangedEventArgs theE)
        {
            try
            {
                // The same 0 to 63 character rule as the SNMP community applies, and the text is
                // stored without checking it against any list of facility names.
                if ((mySyslogFacility.Text.Length > 0 && mySyslogFacility.Text.Length < 64) || String.IsNullOrEmpty(mySyslogFacility.Text))
                {
                    if (myClusterNode == null)
                    {
                        return;
                    }
                    GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;
                    ObjectStoreClusterNode aObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

                    if (aGatewayClusterNode != null)
                    {
                        aGatewayClusterNode.CurrentConfig.SyslogFacility = mySyslogFacility.Text;

                        mySyslogFacility.Background = aGatewayClusterNode.CurrentConfig.SyslogFacility == aGatewayClusterNode.PublishedConfig.SyslogFacility ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                    if (aObjectStoreClusterNode != null)
                    {
                        aObjectStoreClusterNode.CurrentConfig.SyslogFacility = mySyslogFacility.Text;

                        mySyslogFacility.Background = aObjectStoreClusterNode.CurrentConfig.SyslogFacility == aObjectStoreClusterNode.PublishedConfig.SyslogFacility ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightYellow;
                    }
                }
                else
                {
                    mySyslogFacility.Background = System.Windows.Media.Brushes.LightPink;
                }
            }
            catch(System.Exception e)
            {
                // Exceptions are traced and the field keeps its previous colour, as in the SNMP
                // handler.
                Trace.WriteLine("[ServerClusterConfigControl::OnSyslogFacilityChanged] " + e);
            }
		}

		/// <summary>
		/// Handles all changes to the log level setting.
		/// </summary>
		/// <param name="theSender">Object that caused the event</param>
		/// <param name="theE">Event parameters</param>
		private void OnLogLevelChanged(object theSender, System.Windows.RoutedEventArgs theE)
		{
			// The flag set is rebuilt from scratch on each click, so clearing every box stores
			// None. For example, CIFS_Command and Cache_Disk checked give CIFS_Command | Cache_Disk.
			GatewayLogLevel aLogLevel = GatewayLogLevel.None;

			// IsChecked is a nullable bool, and .Value throws when a box is in its indeterminate
			// state. No try block catches that here.
			if(myLogSmbCmd.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.CIFS_Command;
			if(myLogSmbStorage.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.CIFS_Storage;
			if(myLogSmbOthers.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.CIFS_Others;

			if(myLogCacheOperation.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.Cache_Operation;
			if(myLogCacheRedirect.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.Cache_Redirect;
			if(myLogCacheBlock.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.Cache_Block;
			if(myLogCacheDisk.IsChecked.Value)
				aLogLevel |= GatewayLogLevel.Cache_Disk;

			// Only the gateway part receives the log level, and no colour is set. Nothing is
			// stored when no node or gateway part is loaded.
			if (myClusterNode == null || myClusterNode.GatewayClusterNode == null)
			{
				return;
			}
			myClusterNode.GatewayClusterNode.CurrentConfig.LogLevel = aLogLevel;
		}

		#endregion // Private Methods
	}
}
