/*
 * Shows a window for changing a server node's network interfaces: bonding and unbonding NICs,
 * changing a bond's mode, and creating and deleting VLANs, all through
 * StatusMonitor.BootstrapManagement calls aimed at the node's IP address. The interface list
 * fetched by UpdateNetworkInterfaces is stored in myNetworkInfos, and the bond and VLAN list boxes
 * are rebuilt from it. Each change handler disables its tab, sends one request, and then polls on
 * the UI thread (about one second per round, pumping events through Common.DoEvents) until the
 * fetched list shows the change or a round limit is hit. Its finally block rebuilds the other tab
 * and turns the controls back on. When the node's own address is involved, WaitForNewServerNode
 * may replace myServerNode with the node as it reappears. Closing the window sets myCancel, which
 * ends any running wait loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using System.Diagnostics;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for NetworkAdvancedWindow.xaml
	/// </summary>
	public partial class NetworkAdvancedWindow : RadWindow
	{
		/// <summary>
		/// Every management call is sent to this node's address. It is not readonly because
		/// WaitForNewServerNode replaces it when the node comes back after its network changed.
		/// </summary>
		private ServerNode myServerNode;
		private readonly SystemNode mySystemNode;
		/// <summary>
		/// When set, the interfaces named by its networks are shown disabled and cannot be deleted.
		/// It also hides the VLAN tag and create panels and skips the LACP confirmation.
		/// </summary>
		private readonly GatewayNetworkConfig myGatewayNetworkConfig;
		/// <summary>
		/// Used as the single protected interface name when there is no gateway config. When it is
		/// non-empty, the LACP confirmation is skipped.
		/// </summary>
		private readonly string myManagementInterfaceName;
		
		/// <summary>
		/// Cleared at the start of every fetch. The list boxes, the bond and VLAN wait loops and
		/// GetNicListHash all read from it.
		/// </summary>
		private List<NetworkInfo> myNetworkInfos;

		/// <summary>
		/// The wait loops run on the UI thread but pump events, so OnPreviewClosed can run in the
		/// middle of a loop and set this flag to end it.
		/// </summary>
		private volatile bool myCancel;
		/// <summary>
		/// Name of the VLAN parent the user last picked. UpdateVlanInterfaces uses it to select
		/// that parent again after it rebuilds the lists. An empty string means no parent is
		/// selected.
		/// </summary>
		private string mySelectedVlanParent = "";
		
		
		internal ServerNode Server
		{
			get { return myServerNode; }
		}
		

		/// <summary>
		/// Set once the window starts to close. It is never reset.
		/// </summary>
		public bool IsClosed;


		/// <summary>
		/// The combo boxes must be filled before the first fetch, because UpdateBondInterfaces
		/// reads the bond-mode items to label each bond with its mode. A fetch error is only shown
		/// after the selection handlers have reset the detail controls.
		/// </summary>
		internal NetworkAdvancedWindow( ServerNode theServerNode, SystemNode theSystemNode, GatewayNetworkConfig theGatewayNetworkConfig, string theManagementInterfaceName )
		{
			myServerNode					= theServerNode;
			mySystemNode					= theSystemNode;
			myGatewayNetworkConfig			= theGatewayNetworkConfig;
			myManagementInterfaceName		= theManagementInterfaceName;
			myNetworkInfos					= new List<NetworkInfo>();
			
			InitializeComponent();
			Header						= Common.ProductName;

			myBondTab.IsSelected		= true;
			myVlanTab.IsSelected		= false;
			
			myBondBusyIndicator.IsBusy	= false;
			myUnbondBusyIndicator.IsBusy= false;
			myCreateVlanBusyIndicator.IsBusy	= false;
			myDeleteVlanBusyIndicator.IsBusy	= false;

			// With a gateway config, the tag and create panels are hidden and both VLAN lists are
			// made 15 units taller to fill the space.
			if( myGatewayNetworkConfig != null )
			{
				int delta				= 15;
				myVlanTagPanel.Visibility		= Visibility.Hidden;
				myCreateVlanPanel.Visibility	= Visibility.Collapsed;
				myVlanParentNicListBox.Height	= 100 + delta;
				myVlanNicListBox.Height			= 80 + delta;
			}
			else
			{
				myVlanTagPanel.Visibility		= Visibility.Visible;
				myCreateVlanPanel.Visibility	= Visibility.Visible;
				myVlanParentNicListBox.Height	= 100;
				myVlanNicListBox.Height			= 80;
			}

			CreateBondComboBoxItems();
			
			ManagementErrorCode result = UpdateNetworkInterfaces( true, true );

			myUnbondedNicListBox.SelectedItem	= null;
			myBondedNicListBox.SelectedItem		= null;
			// Calling the handlers with null arguments and no selection resets the detail controls
			// and disables the bond and VLAN action buttons.
			OnBondSelectionChanged( null, null );

			myVlanParentNicListBox.SelectedItem	= null;
			myVlanNicListBox.SelectedItem		= null;
			OnVlanParentSelectionChanged( null, null );

			if( result != ManagementErrorCode.None )
			{
				WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Get network interfaces failed", result.ToString() );
				warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				warningWindow.Owner = Application.Current.MainWindow;
				warningWindow.ShowDialog();
			}
		}


		/// <summary>
		/// The list boxes are rebuilt only when the fetch succeeds, and only for the tabs asked
		/// for. The code is returned so the poll loops can stop at the first failed fetch.
		/// </summary>
		private ManagementErrorCode UpdateNetworkInterfaces( bool theUpdateBondInterfaces, bool theUpdateVlanInterfaces )
		{
			myNetworkInfos.Clear();
			ManagementError managementError = StatusMonitor.BootstrapManagement.GetNetworkInterfaces( new IPAddress(myServerNode.IPAddress), myNetworkInfos );
			if( managementError.Code == ManagementErrorCode.None )
			{
				if( theUpdateBondInterfaces ) { UpdateBondInterfaces(); }
				if( theUpdateVlanInterfaces ) { UpdateVlanInterfaces(); }
			}
			return managementError.Code;
		}
		
		
		/// <summary>
		/// Only interfaces whose Flags are exactly None (unbonded) or exactly Master (bonds) are
		/// listed. Slaves, VLANs and interfaces with combined flags are left out.
		/// </summary>
		private void UpdateBondInterfaces()
		{
			myUnbondedNicListBox.Items.Clear();
			myBondedNicListBox.Items.Clear();

			// Interfaces with these names are added but disabled. With a gateway config, each
			// network's InterfaceIndex selects an entry of Interfaces, and an index out of range
			// is skipped.
			List<string> networks = new List<string>();
			if( myGatewayNetworkConfig != null )
			{
				foreach( GatewayNetwork gatewayNetwork in myGatewayNetworkConfig.Networks )
				{
					int index = gatewayNetwork.InterfaceIndex;
					if( index >= 0 && index < myGatewayNetworkConfig.Interfaces.Count ) 
					{
						networks.Add( myGatewayNetworkConfig.Interfaces[index].Name );
					}
				}
			}
			else if( !string.IsNullOrEmpty( myManagementInterfaceName ) )
			{
				networks.Add( myManagementInterfaceName );
			}

			foreach( NetworkInfo networkInfo in myNetworkInfos )
			{
				string bondMode = "";
				// An exact match, so an interface with Master and another flag gets no mode
				// suffix and is not listed as a bond.
				if( networkInfo.Flags == NetworkInfoFlag.Master )
				{
					// The mode label is taken from the bond-mode combo item whose byte Tag equals
					// the bond's BondMode. If no item matches, no suffix is added.
					foreach( RadComboBoxItem item in myBondModeComboBox.Items )
					{
						if( item.Tag.GetType() != typeof(byte) ) { continue; }
						byte value = (byte) item.Tag;
						if( networkInfo.BondMode != value ) { continue; }
						
						bondMode = " (" + item.Content + ")";
						break;
					}
				}
				// Gives text such as "1 Gbit - <ip> - <name> - <mac> (LACP (802.3ad))" for a bond,
				// and the same without the suffix for a plain NIC.
				string interfaceDescription = GetInterfaceDescription( networkInfo ) + bondMode;

				if( networkInfo.Flags == NetworkInfoFlag.None )
				{
					BondCheckBoxItem item	= new BondCheckBoxItem();
					item.NetworkInfo		= networkInfo;
					item.Name				= interfaceDescription;
					item.IsEnabled			= networks.IndexOf( networkInfo.Name ) == -1;
					myUnbondedNicListBox.Items.Add( item );
				}
				else if( networkInfo.Flags == NetworkInfoFlag.Master )
				{
					RadListBoxItem item	= new RadListBoxItem();
					item.Tag			= networkInfo;
					item.Content		= interfaceDescription;
					item.IsEnabled		= networks.IndexOf( networkInfo.Name ) == -1;
					myBondedNicListBox.Items.Add( item );
				}
			}

			// Rebuilding replaces the items, so any earlier selection is cleared and the user must
			// pick again.
			myUnbondedNicListBox.SelectedItem	= null;
			myBondedNicListBox.SelectedItem		= null;
		}


		/// <summary>
		/// Parents are interfaces with neither the Slave nor the VLAN flag, so both plain NICs and
		/// bond masters can carry VLANs. Only the first interface whose name equals
		/// mySelectedVlanParent is selected again, and its VLANs are listed.
		/// </summary>
		private void UpdateVlanInterfaces()
		{
			myVlanParentNicListBox.Items.Clear();
			myVlanNicListBox.Items.Clear();

			bool isVlanParentSelected = false;
			foreach( NetworkInfo networkInfo in myNetworkInfos )
			{
				if( (networkInfo.Flags & (NetworkInfoFlag.Slave | NetworkInfoFlag.VLAN)) == NetworkInfoFlag.None )
				{
					int parentIndex = -1;
					// parentIndex stays -1 unless this interface is the saved parent and no parent
					// has been selected yet in this pass.
					if( !isVlanParentSelected && !string.IsNullOrWhiteSpace( mySelectedVlanParent) && mySelectedVlanParent.Equals(networkInfo.Name) ) { parentIndex = networkInfo.Index; }
					
					RadListBoxItem item	= new RadListBoxItem();
					item.Tag			= networkInfo;
					item.Content		= GetInterfaceDescription( networkInfo );
					myVlanParentNicListBox.Items.Add( item );

					if( !isVlanParentSelected && parentIndex > -1 )
					{
						myVlanParentNicListBox.SelectedItem = item;
						myVlanParentName.Text				= networkInfo.Name + " VLANs";
						ShowVlans( parentIndex );
						isVlanParentSelected				= true;
					}
				}
			}

			// If the saved parent is gone or none was saved, nothing stays selected. The VLAN
			// list, already cleared above, stays empty.
			if( !isVlanParentSelected ) { myVlanParentNicListBox.SelectedItem = null; }
		}


		/// <summary>
		/// Adds up the hash codes of each interface's flags, MAC address, bond settings and VLAN
		/// id. The result is only compared between polls to tell whether the list changed. The sum
		/// ignores order and wraps on overflow in the default unchecked context. Name, address and
		/// link speed are not part of it.
		/// </summary>
		private static int GetNicListHash( List<NetworkInfo> theNetworkInfos )
		{
			int hash = 0;
			foreach( NetworkInfo networkInfo in theNetworkInfos )
			{
				hash += networkInfo.Flags.GetHashCode();
				hash += networkInfo.MacAddress.GetHashCode();
				hash += networkInfo.BondMode.GetHashCode();
				hash += networkInfo.BondXmitHashPolicy.GetHashCode();
				hash += networkInfo.BondLacpRate.GetHashCode();
				hash += networkInfo.VlanId.GetHashCode();
			}
			return hash;
		}


		/// <summary>
		/// Clears the saved VLAN parent first, so after the refresh no parent is selected. On
		/// success, all action buttons are disabled because both tabs now have no selection.
		/// </summary>
		private void OnRefresh( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnRefresh]" );

			ManagementErrorCode result	= ManagementErrorCode.None;
			try
			{
				mySelectedVlanParent	= "";
				result					= UpdateNetworkInterfaces( true, true );
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnRefresh] " + e );
				result					= ManagementErrorCode.UnknownError;
			}
			finally
			{
				if( result == ManagementErrorCode.None )
				{
					InfoWindow infoWindow = new InfoWindow( "Advanced network management", "Refresh", "Network interfaces successfully updated." );
					infoWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					infoWindow.Owner					= Application.Current.MainWindow;
					infoWindow.ShowDialog();

					myBondButton.IsEnabled		= false;
					myUnbondButton.IsEnabled	= false;
					myModifyBondButton.IsEnabled= false;

					myCreateVlanButton.IsEnabled= false;
					myDeleteVlanButton.IsEnabled= false;
				}
				else
				{
					WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Refresh failed", result.ToString() );
					warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					warningWindow.Owner					= Application.Current.MainWindow;
					warningWindow.ShowDialog();
				}
			}
		}


		/// <summary>
		/// Returns true at once when a management interface name or gateway config is present.
		/// Otherwise it asks for confirmation only when the chosen mode's Tag is 4, the LACP entry
		/// built by CreateBondComboBoxItems. It returns false only when the user declines.
		/// </summary>
		private bool ConfirmBondMode( bool theModify )
		{
			if( !string.IsNullOrEmpty( myManagementInterfaceName ) || myGatewayNetworkConfig != null ) { return true; }

			RadComboBox bondMode = myBondModeComboBox;
			if( theModify ) { bondMode = myBondModifyModeComboBox; }

			RadComboBoxItem selectedItem = bondMode.SelectedItem as RadComboBoxItem;
			if( selectedItem == null ) { return true; }

			if( (byte) selectedItem.Tag == 4 )
			{
				ConfirmWindow confirmWindow = new ConfirmWindow( "Advanced network management", "Confirm", "If you bond with LACP you might lose connection to the node until LACP is configured on the switch ports. Do you want to continue?" );
				confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				confirmWindow.Owner				= Application.Current.MainWindow;
				confirmWindow.ShowDialog();
				if( ! confirmWindow.IsConfirm ) { return false; }
			}
			return true;
		}
		
		
		/// <summary>
		/// Shown before changing the interface that carries the node's own address, when the node
		/// cannot be waited for.
		/// </summary>
		private bool CheckIfUserWantsToContinue()
		{
			ConfirmWindow confirmWindow = new ConfirmWindow( "Advanced network management", "Confirm", "You might lose connection to the node and need to restart the wizard. Do you want to continue?" );
			confirmWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
			confirmWindow.Owner					= Application.Current.MainWindow;
			confirmWindow.ShowDialog();
			return confirmWindow.IsConfirm;
		}
		
		
		/// <summary>
		/// Returns true when every node listed for the computer name has exactly the given
		/// bootstrap start date, and also when none are listed. One node with a different date
		/// makes it false. WaitForNewServerNode later relies on a changed date to find the node
		/// again.
		/// </summary>
		private bool IsUniqueBootstrapStartDate( string theComputerName, DateTime theBootstrapDate )
		{
			List<ServerNode> nodes = new List<ServerNode>();
			StatusMonitor.GetGlobalServerNodes( theComputerName, nodes );
			foreach( ServerNode node in nodes )
			{
				if( !Equals(node.BootstrapStartDate, theBootstrapDate) ) { return false; }
			}
			return true;
		}
		
		
		/// <summary>
		/// Polls every 100 ms until a node with this computer name reports a bootstrap start date
		/// that differs from the old one, then makes that node myServerNode so later calls use its
		/// new address. There is no time limit; only myCancel ends the loop without a match.
		/// theOldIP is used only for the trace.
		/// </summary>
		private void WaitForNewServerNode( string theComputerName, string theOldIP, DateTime theBootstrapDate )
		{
			List<ServerNode> nodes = new List<ServerNode>();
			Trace.WriteLine( "[NetworkAdvancedWindow::WaitForNewServerNode] search for computer name " + theComputerName + "; current IP " + theOldIP + "; current date " + theBootstrapDate.ToString() );
			while( !myCancel )
			{
				Thread.Sleep( 100 );
				Common.DoEvents();

				bool found = false;
				nodes.Clear();
				StatusMonitor.GetGlobalServerNodes( theComputerName, nodes );
				if( nodes.Count > 0 )
				{
					foreach( ServerNode node in nodes )
					{
						if( node == null ) { continue; }
						if( !node.BootstrapStartDate.Equals( theBootstrapDate ) )
						{
							Trace.WriteLine( "[NetworkAdvancedWindow::WaitForNewServerNode] found computer name " + theComputerName + " with IP " + node.Name + " and date " + node.BootstrapStartDate.ToString() );
							myServerNode	= node;
							found			= true;
							break;
						}
					}
				}

				if( found ) 
				{
					break;
				}
			}
		}
		
		
		/// <summary>
		/// The checked NICs are sent by MAC address, and the one carrying the node's current
		/// address is put first. With fewer than two checked, nothing is sent, but the finally
		/// block still runs.
		/// </summary>
		private void OnBond( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnBond]" );
			try
			{
				if( ConfirmBondMode(false) == false ) { return; }
	
				List<ulong> interfaces	= new List<ulong>();
				bool isManagementInterfaceIncluded	= false;
				foreach( BondCheckBoxItem item in myUnbondedNicListBox.Items )
				{
					if( item.IsChecked )
					{
						if( myServerNode.IPAddress == item.NetworkInfo.Address )
						{
							isManagementInterfaceIncluded	= true;
							interfaces.Insert( 0, item.NetworkInfo.MacAddress );
						}
						else
						{
							interfaces.Add( item.NetworkInfo.MacAddress );
						}
					}
				}

				if( interfaces.Count >= 2 )
				{
					bool useGateway		= (myGatewayNetworkConfig != null);
					// Counts bond masters that currently report a link. A new linked master above
					// this count marks the bond as up.
					int linkedNicCount	= 0;
					foreach( NetworkInfo networkInfo in myNetworkInfos )
					{
						if( useGateway && networkInfo.LinkSpeed != 0 && networkInfo.Flags == NetworkInfoFlag.Master )
						{
							++linkedNicCount;
						}
						else if( !useGateway && networkInfo.LinkSpeed != 0 && networkInfo.Flags == NetworkInfoFlag.Master ) 
						{
							++linkedNicCount;
						}
					}
	
					string computerName	= myServerNode.ComputerName;
					DateTime bootstrapDate	= myServerNode.BootstrapStartDate;
					bool waitForNewNode	= false;
					// A bond that takes in the node's own interface may move the node. It is
					// waited for when the firmware supports it and the date check passes;
					// otherwise the user must agree to go on.
					if( isManagementInterfaceIncluded )
					{
						if( myServerNode.SupportsFeature( ServerNode.FirmwareFeatures.AdvancedManagementNetwork) && IsUniqueBootstrapStartDate(computerName, bootstrapDate) )
						{
							waitForNewNode	= true;
						}
						else if( !CheckIfUserWantsToContinue() )
						{
							return;
						}
					}
	
					myBondBusyIndicator.IsBusy	= true;
					SetBondEnabledStatus( false );
	
					BondConfiguration config	= GetBondConfiguration( false );
					ManagementError managementError	= StatusMonitor.BootstrapManagement.CreateBondInterface( new IPAddress(myServerNode.IPAddress), config, interfaces );
					if( managementError.Code == ManagementErrorCode.None )
					{
						if( waitForNewNode )
						{
							WaitForNewServerNode( computerName, myServerNode.Name, bootstrapDate );
						}
	
						// Up to 60 rounds. Each refreshes only the bond tab, then waits up to 1 s
						// (at most 20 × 50 ms, cut off by the deadline) while pumping events.
						// Stops early on cancel, on a failed fetch, or once linked masters grow by
						// one, e.g. 1 before and 2 now.
						for( int t=0; t<60; ++t )
						{
							if( myCancel || UpdateNetworkInterfaces(true, false) != ManagementErrorCode.None ) { break; }

							int linkedNicCountNow	= 0;
							foreach( NetworkInfo networkInfo in myNetworkInfos )
							{
								if( useGateway && networkInfo.LinkSpeed != 0 && networkInfo.Flags == NetworkInfoFlag.Master )
								{
									++linkedNicCountNow;
								}
								else if( !useGateway && networkInfo.LinkSpeed != 0 && networkInfo.Flags == NetworkInfoFlag.Master ) 
								{
									++linkedNicCountNow;
								}
							}
						
							if( linkedNicCountNow >= linkedNicCount + 1 ) break;
						
							DateTime timeout	= DateTime.Now.AddMilliseconds( 1000 );
							for( int j=0; j<20 && timeout>DateTime.Now; ++j ) 
							{
								Common.DoEvents();
								Thread.Sleep( 50 );
							}	
						}
					}
					else
					{
						// The controls are turned back on before the modal warning so the window
						// is usable again. The finally block does the same again.
						myBondBusyIndicator.IsBusy	= false;
						SetBondEnabledStatus( true );
	
						WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Create bond failed", managementError.Message.ToString() );
						warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
						warningWindow.Owner					= Application.Current.MainWindow;
						warningWindow.ShowDialog();
					}
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnBond] " + e );
			}
			finally
			{
				// Runs on every path, including early returns and exceptions. The VLAN tab is
				// rebuilt because bonds change which interfaces can be VLAN parents.
				myBondBusyIndicator.IsBusy	= false;
				UpdateVlanInterfaces();
				SetBondEnabledStatus( true );
			}
		}
		
		
		/// <summary>
		/// The Bond button needs at least two checked NICs, the same minimum OnBond requires before
		/// it sends anything.
		/// </summary>
		private void OnBondCheckBoxChanged( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnBondCheckBoxChanged]" );
			int checkedCount	= 0;
			foreach( BondCheckBoxItem item in myUnbondedNicListBox.Items )
			{
				if( item.IsChecked ) ++checkedCount;
			}
			myBondButton.IsEnabled		= (checkedCount >= 2) ? true : false;
		}
		
		
		/// <summary>
		/// Deletes the selected bond by MAC address. Before that, it records the names of
		/// interfaces whose ParentIndex is the bond's Index and the number of bond masters, so the
		/// poll can tell when the bond is gone.
		/// </summary>
		private void OnUnbond( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnUnbond]" );
			try
			{
				RadListBoxItem item = myBondedNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
				if( networkInfo == null ) { return; }

				string computerName	= myServerNode.ComputerName;
				DateTime bootstrapDate	= myServerNode.BootstrapStartDate;
				bool waitForNewNode	= false;
				if( myServerNode.IPAddress == networkInfo.Address )
				{
					if( myServerNode.SupportsFeature( ServerNode.FirmwareFeatures.AdvancedManagementNetwork) && IsUniqueBootstrapStartDate(computerName, bootstrapDate) )
					{
						waitForNewNode	= true;
					}
					else if( !CheckIfUserWantsToContinue() )
					{
						return;
					}
				}
	
				myUnbondBusyIndicator.IsBusy= true;
				SetBondEnabledStatus( false );
	
				bool useGateway			= (myGatewayNetworkConfig != null);

				List<string> interfaceNames	= new List<string>();
				int bondedInterfaceCount	= 0;
				foreach( NetworkInfo interfaceInfo in myNetworkInfos )
				{
					// Counts all masters, not only this bond, so the poll looks for the total to
					// fall by one.
					if( interfaceInfo.Flags == NetworkInfoFlag.Master ) { bondedInterfaceCount++; }

					if( interfaceInfo.ParentIndex == networkInfo.Index )
					{
						interfaceNames.Add( interfaceInfo.Name );
					}
				}

				ManagementError managementError	= StatusMonitor.BootstrapManagement.DeleteBondInterface( new IPAddress(myServerNode.IPAddress), networkInfo.MacAddress );
				if( managementError.Code == ManagementErrorCode.None )
				{
					myUnbondButton.IsEnabled	= false;
					myModifyBondButton.IsEnabled= false;
	
					if( waitForNewNode )
					{
						WaitForNewServerNode( computerName, myServerNode.Name, bootstrapDate );
					}
	
					// Same pacing as in OnBond: up to 60 rounds of a bond-tab refresh and a wait
					// of about 1 s. Each round counts masters and those recorded interfaces that
					// have a link and no Slave flag.
					for( int t=0; t<60; ++t )
					{
						if( myCancel || UpdateNetworkInterfaces(true, false) != ManagementErrorCode.None ) { break; }

						int bondedInterfaceCountNow	= 0;
						int interfaceCount		= 0;
						foreach( NetworkInfo interfaceInfo in myNetworkInfos )
						{
							if( interfaceInfo.Flags == NetworkInfoFlag.Master ) { bondedInterfaceCountNow++; }

							if( useGateway && interfaceNames.Contains(interfaceInfo.Name) && interfaceInfo.LinkSpeed != 0 && (interfaceInfo.Flags & NetworkInfoFlag.Slave) != NetworkInfoFlag.Slave )
							{
								++interfaceCount;
							}
							else if( !useGateway && interfaceNames.Contains(interfaceInfo.Name) && interfaceInfo.LinkSpeed != 0 && (interfaceInfo.Flags & NetworkInfoFlag.Slave) != NetworkInfoFlag.Slave )
							{
								++interfaceCount;
							}
						}
					
						// Done when at least one bond master is gone and every interface that had
						// this bond as parent reports a link without the Slave flag. Example:
						// 2 masters and slaves eth0 and eth1 before; done at 1 master with eth0
						// and eth1 both linked.
						if( bondedInterfaceCountNow <= bondedInterfaceCount-1 && interfaceCount == interfaceNames.Count ) break;
					
						DateTime timeout	= DateTime.Now.AddMilliseconds( 1000 );
						for( int j=0; j<20 && timeout>DateTime.Now; ++j ) 
						{
							Common.DoEvents();
							Thread.Sleep( 50 );
						}	
					}
				}
				else
				{
					myUnbondBusyIndicator.IsBusy	= false;
					SetBondEnabledStatus( true );

					WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Delete bond failed", managementError.Message.ToString() );
					warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					warningWindow.Owner					= Application.Current.MainWindow;
					warningWindow.ShowDialog();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnUnbond] " + e );
			}
			finally
			{
				myUnbondBusyIndicator.IsBusy= false;
				UpdateVlanInterfaces();
				SetBondEnabledStatus( true );
			}
		}
		
		
		/// <summary>
		/// Sends the modify-side mode, hash policy and LACP rate for the selected bond, addressed
		/// by name. It then polls until the interface list changes or 60 rounds pass.
		/// </summary>
		private void OnModifyBond( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnModifyBond]" );
			try
			{
				RadListBoxItem item			= myBondedNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo		= null;
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
				if( networkInfo == null ) { return; }
				
				if( ConfirmBondMode(true) == false ) { return; }

				string computerName	= myServerNode.ComputerName;
				DateTime bootstrapDate	= myServerNode.BootstrapStartDate;
				bool waitForNewNode	= false;
				if( myServerNode.IPAddress == networkInfo.Address )
				{
					if( myServerNode.SupportsFeature( ServerNode.FirmwareFeatures.AdvancedManagementNetwork) && IsUniqueBootstrapStartDate(computerName, bootstrapDate) )
					{
						waitForNewNode	= true;
					}
					else if( !CheckIfUserWantsToContinue() )
					{
						return;
					}
				}
	
				myUnbondBusyIndicator.IsBusy= true;
				SetBondEnabledStatus( false );
	
				// The hash is taken before the request, so the first poll whose hash differs marks
				// the change as seen.
				int oldHash					= GetNicListHash( myNetworkInfos );

				BondConfiguration config	= GetBondConfiguration( true );
				ManagementError managementError	= StatusMonitor.BootstrapManagement.ModifyBondInterface( new IPAddress(myServerNode.IPAddress), networkInfo.Name, config );
				if( managementError.Code == ManagementErrorCode.None )
				{
					if( waitForNewNode ) { WaitForNewServerNode( computerName, myServerNode.Name, bootstrapDate ); }

					int changeCount		= 0;
					for( int i=0; i<60; ++i )
					{
						if( myCancel || UpdateNetworkInterfaces(true, false) != ManagementErrorCode.None ) { break; }

						int hash		= GetNicListHash( myNetworkInfos );
						if( hash != oldHash )
						{
							++changeCount;
							oldHash		= hash;

							// After the first change, 10 more rounds of refresh and about 1 s of
							// waiting let the rest of the change arrive. The outer loop then ends,
							// so changeCount never goes above 1.
							if( changeCount == 1 )
							{
								for( int k=0; k<10; ++k )
								{
									if( myCancel || UpdateNetworkInterfaces(true, false) != ManagementErrorCode.None ) { break; }

									DateTime settleTimeout	= DateTime.Now.AddMilliseconds( 1000 );
									for( int j=0; j<20 && settleTimeout>DateTime.Now; ++j ) 
									{
										Common.DoEvents();
										Thread.Sleep( 50 );
									}	
								}
								break;
							}
						}
						
						DateTime timeout	= DateTime.Now.AddMilliseconds( 1000 );
						for( int j=0; j<20 && timeout>DateTime.Now; ++j ) 
						{
							Common.DoEvents();
							Thread.Sleep( 50 );
						}	
					}
				}
				else
				{
					myUnbondBusyIndicator.IsBusy= false;
					SetBondEnabledStatus( true );

					WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Modify bond failed", managementError.Message.ToString() );
					warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					warningWindow.Owner					= Application.Current.MainWindow;
					warningWindow.ShowDialog();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnModifyBond] " + e );
			}
			finally
			{
				myUnbondBusyIndicator.IsBusy= false;
				UpdateVlanInterfaces();
				SetBondEnabledStatus( true );
			}
		}
		
		
		/// <summary>
		/// While a bond operation runs, this locks the VLAN tab and both refresh buttons as well as
		/// the bond lists. Enabling clears the bond selection and modify mode, so the action
		/// buttons stay off until a new selection turns them on.
		/// </summary>
		private void SetBondEnabledStatus( bool theEnabled )
		{
			myVlanTab.IsEnabled				= theEnabled;

			myUnbondedNicListBox.IsEnabled	= theEnabled;
			myBondedNicListBox.IsEnabled	= theEnabled;
			
			myRefreshBondButton.IsEnabled	= theEnabled;
			myRefreshVlanButton.IsEnabled	= theEnabled;

			if( !theEnabled )
			{
				myBondButton.IsEnabled	= false;
				myUnbondButton.IsEnabled	= false;
				myModifyBondButton.IsEnabled	= false;

				myBondModifyModeComboBox.IsEnabled = false;
				myBondModifyHashPolicy.Visibility = Visibility.Collapsed;
				myBondModifyLacpRate.Visibility = Visibility.Collapsed;
			}
			else
			{
				myBondedNicListBox.SelectedItem = null;
				myBondModifyModeComboBox.SelectedItem = null;
			}
		}


		/// <summary>
		/// Hides both option panels, then shows only those the new mode needs, with items of Tag 0
		/// selected. For example, mode 4 shows hash policy "Layer2" and LACP rate "Slow".
		/// </summary>
		private void OnBondModeComboBoxSelectionChanged( object theSender, SelectionChangedEventArgs theE )
		{
			RadComboBoxItem item = myBondModeComboBox.SelectedItem as RadComboBoxItem;
			if( item == null || item.Tag.GetType() != typeof(byte) ) { return; }

			myBondHashPolicy.Visibility = Visibility.Hidden;
			myBondLacpRate.Visibility	= Visibility.Hidden;

			byte bondMode = (byte) item.Tag;
			ShowBondAttributes( false, bondMode, 0, 0 );
		}
		
		
		private void OnBondModifyModeComboBoxSelectionChanged( object theSender, SelectionChangedEventArgs theE )
		{
			RadComboBoxItem item = myBondModifyModeComboBox.SelectedItem as RadComboBoxItem;
			if( item == null || item.Tag.GetType() != typeof(byte) ) { return; }
	
			myBondModifyHashPolicy.Visibility = Visibility.Hidden;
			myBondModifyLacpRate.Visibility	= Visibility.Hidden;
	
			byte bondMode = (byte) item.Tag;
			ShowBondAttributes( true, bondMode, 0, 0 );
		}
		

		/// <summary>
		/// Ignored while a bond operation is busy, because the operation itself resets the lists.
		/// The modify combo is enabled only when one of its items matches the bond's mode. The
		/// bond's current hash policy and LACP rate are then shown.
		/// </summary>
		private void OnBondSelectionChanged( object theSender, SelectionChangedEventArgs theE )
		{
			try
			{
				RadListBoxItem item = myBondedNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				if( myBondBusyIndicator.IsBusy || myUnbondBusyIndicator.IsBusy ) { return; }
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
				
				myBondModifyModeComboBox.SelectedItem = null;
				myBondModifyModeComboBox.IsEnabled = false;
				myBondModifyHashPolicy.Visibility = Visibility.Hidden;
				myBondModifyLacpRate.Visibility = Visibility.Hidden;

				myUnbondButton.IsEnabled	= false;
				myModifyBondButton.IsEnabled = false;
				if( networkInfo == null ) { return; }

				Trace.WriteLine( "OnBondSelectionChanged: " + networkInfo.Name + ": Mode " + networkInfo.BondMode + "; Hash policy " + networkInfo.BondXmitHashPolicy + "; Lacp rate " + networkInfo.BondLacpRate );
				foreach( RadComboBoxItem modeComboBoxItem in myBondModifyModeComboBox.Items )
				{
					if( (byte) modeComboBoxItem.Tag == networkInfo.BondMode ) 
					{
						myBondModifyModeComboBox.SelectedItem = modeComboBoxItem;
						myBondModifyModeComboBox.IsEnabled = true;
						break;
					}
				}

				ShowBondAttributes( true, networkInfo.BondMode, networkInfo.BondXmitHashPolicy, networkInfo.BondLacpRate );

				myUnbondButton.IsEnabled	= true;
				myModifyBondButton.IsEnabled = true;
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnBondSelectionChanged] " + e );
				Common.Alert( e );
			}
		}


		/// <summary>
		/// MiiMon is always 100. Hash policy is read only for modes 2 and 4, and LACP rate only for
		/// mode 4; otherwise both are sent as 0. theModify chooses between the create combos and
		/// the modify combos.
		/// </summary>
		private BondConfiguration GetBondConfiguration( bool theModify )
		{
			BondConfiguration config	= new BondConfiguration();
			
			RadComboBox modeComboBox	= myBondModeComboBox;
			RadComboBox hashPolicyComboBox	= myBondHashPolicyComboBox;
			RadComboBox lacpRateComboBox	= myBondLacpRateComboBox;
			if( theModify )
			{
				modeComboBox		= myBondModifyModeComboBox;
				hashPolicyComboBox	= myBondModifyHashPolicyComboBox;
				lacpRateComboBox	= myBondModifyLacpRateComboBox;
			}
			
			RadComboBoxItem selected	= modeComboBox.SelectedItem as RadComboBoxItem;
			config.MiiMon				= 100;
			config.Mode					= (byte) selected.Tag;
			config.XmitHashPolicy		= 0;
			config.LacpRate				= 0;
			if( config.Mode == 2 || config.Mode == 4 )
			{
				selected				= hashPolicyComboBox.SelectedItem as RadComboBoxItem;
				config.XmitHashPolicy	= (byte) selected.Tag;
			}
			if( config.Mode == 4 )
			{
				selected				= lacpRateComboBox.SelectedItem as RadComboBoxItem;
				config.LacpRate			= (byte) selected.Tag;
			}
			return config;
		}
		
		
		/// <summary>
		/// Only makes panels visible and never hides them, so callers hide both first. If no item's
		/// Tag matches the given value, the combo keeps its current selection.
		/// </summary>
		private void ShowBondAttributes( bool theModify, int theBondMode, int theHashPolicy, int theLacpRate )
		{
			if( theBondMode == 2 || theBondMode == 4 )
			{
				StackPanel panel			= myBondHashPolicy;
				RadComboBox comboBox		= myBondHashPolicyComboBox;	
				if( theModify ) 
				{
					panel					= myBondModifyHashPolicy;	
					comboBox				= myBondModifyHashPolicyComboBox;	
				}
				
				panel.Visibility			= Visibility.Visible;
				foreach( RadComboBoxItem item in comboBox.Items )
				{
					if( (byte) item.Tag == theHashPolicy ) 
					{
						comboBox.SelectedItem = item;
						break;
					}
				}
			}
			if( theBondMode == 4 )
			{
				StackPanel panel			= myBondLacpRate;
				RadComboBox comboBox		= myBondLacpRateComboBox;
				if( theModify ) 
				{
					panel					= myBondModifyLacpRate;	
					comboBox				= myBondModifyLacpRateComboBox;	
				}
				
				panel.Visibility			= Visibility.Visible;
				foreach( RadComboBoxItem item in comboBox.Items )
				{
					if( (byte) item.Tag == theLacpRate ) 
					{
						comboBox.SelectedItem = item;
						break;
					}
				}
			}
		}
		

		/// <summary>
		/// Creates a VLAN with the up-down value as its id on the selected parent, addressed by
		/// name. The finally block rebuilds the bond lists, since a new VLAN interface changes what
		/// the bond tab shows.
		/// </summary>
		private void OnCreateVlan( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnCreateVlan]" );
			try
			{
				RadListBoxItem item = myVlanParentNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
				if( networkInfo == null ) { return; }
	
				myCreateVlanBusyIndicator.IsBusy = true;
				SetVlanEnabledStatus( false );
	
				int oldHash					= GetNicListHash( myNetworkInfos );
				// The up-down value is cast to short before it is sent as the VLAN id.
				short vlanId				= (short) myVlanIdUpDown.Value.Value;
				ManagementError managementError	= StatusMonitor.BootstrapManagement.CreateVLANInterface( new IPAddress(myServerNode.IPAddress), networkInfo.Name, vlanId );
				if( managementError.Code == ManagementErrorCode.None )
				{
					WaitForVlanOperation( oldHash );
				}
				else
				{
					myCreateVlanBusyIndicator.IsBusy= false;
					SetVlanEnabledStatus( true );

					WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Create VLAN failed", managementError.Message.ToString() );
					warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					warningWindow.Owner					= Application.Current.MainWindow;
					warningWindow.ShowDialog();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnCreateVlan] " + e );
			}
			finally
			{
				myCreateVlanBusyIndicator.IsBusy= false;
				UpdateBondInterfaces();
				SetVlanEnabledStatus( true );
			}
		}
		
		
		/// <summary>
		/// Deletes the selected VLAN by name. If it carries the node's own address, the same
		/// wait-or-confirm check as in the bond handlers is made first.
		/// </summary>
		private void OnDeleteVlan( object theSender, RoutedEventArgs theE )
		{
			Trace.WriteLine( "[NetworkAdvancedWindow::OnDeleteVlan]" );
			try
			{
				RadListBoxItem item = myVlanNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
				if( networkInfo == null ) { return; }

				string computerName	= myServerNode.ComputerName;
				DateTime bootstrapDate	= myServerNode.BootstrapStartDate;
				bool waitForNewNode	= false;
				if( myServerNode.IPAddress == networkInfo.Address )
				{
					if( myServerNode.SupportsFeature( ServerNode.FirmwareFeatures.AdvancedManagementNetwork) && IsUniqueBootstrapStartDate(computerName, bootstrapDate) )
					{
						waitForNewNode	= true;
					}
					else if( !CheckIfUserWantsToContinue() )
					{
						return;
					}
				}
	
				myDeleteVlanBusyIndicator.IsBusy = true;
				SetVlanEnabledStatus( false );
	
				int oldHash					= GetNicListHash( myNetworkInfos );
				ManagementError managementError	= StatusMonitor.BootstrapManagement.DeleteVLANInterface( new IPAddress(myServerNode.IPAddress), networkInfo.Name );
				if( managementError.Code == ManagementErrorCode.None )
				{
					if( waitForNewNode ) { WaitForNewServerNode( computerName, myServerNode.Name, bootstrapDate ); }
					
					WaitForVlanOperation( oldHash );
				}
				else
				{
					WarningWindow warningWindow = new WarningWindow( "Advanced network management", "Delete VLAN failed", managementError.Message.ToString() );
					warningWindow.WindowStartupLocation	= WindowStartupLocation.CenterOwner;
					warningWindow.Owner					= Application.Current.MainWindow;
					warningWindow.ShowDialog();
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnDeleteVlan] " + e );
			}
			finally
			{
				myDeleteVlanBusyIndicator.IsBusy = false;
				UpdateBondInterfaces();
				SetVlanEnabledStatus( true );
			}
		}
		
		
		/// <summary>
		/// While a VLAN operation runs, this locks the bond tab and both refresh buttons. Enabling
		/// clears the VLAN selection, so Delete stays off until a VLAN is picked again.
		/// </summary>
		private void SetVlanEnabledStatus( bool theEnabled )
		{
			myBondTab.IsEnabled				= theEnabled;

			myVlanParentNicListBox.IsEnabled= theEnabled;
			myCreateVlanButton.IsEnabled	= theEnabled;
			myVlanNicListBox.IsEnabled		= theEnabled;
			
			myRefreshBondButton.IsEnabled	= theEnabled;
			myRefreshVlanButton.IsEnabled	= theEnabled;

			if( !theEnabled )
			{
				myDeleteVlanButton.IsEnabled= false;
			}
			else
			{
				myVlanNicListBox.SelectedItem = null;
			}
		}
		
		
		/// <summary>
		/// Ignored while a VLAN operation is busy. Saves the parent's name so UpdateVlanInterfaces
		/// can select it again after a rebuild, then lists that parent's VLANs.
		/// </summary>
		private void OnVlanParentSelectionChanged( object theSender, SelectionChangedEventArgs theE )
		{
			try
			{
				RadListBoxItem item = myVlanParentNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				if( myCreateVlanBusyIndicator.IsBusy || myDeleteVlanBusyIndicator.IsBusy ) { return; }
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }
	
				Trace.WriteLine( "[NetworkAdvancedWindow::OnVlanParentSelectionChanged] " + (networkInfo == null ? "NULL" : networkInfo.Name) );
				
				myVlanNicListBox.Items.Clear();
				myDeleteVlanButton.IsEnabled = false;

				if( networkInfo == null ) 
				{ 
					mySelectedVlanParent		= "";
					myVlanParentName.Text		= "VLANs";
					myCreateVlanButton.IsEnabled= false;
					return; 
				}
				
				mySelectedVlanParent	= networkInfo.Name;
				myVlanParentName.Text	= networkInfo.Name + " VLANs";
				myCreateVlanButton.IsEnabled	= true;

				ShowVlans( networkInfo.Index );
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnVlanParentSelectionChanged] " + e );
				Common.Alert( e );
			}
		}


		private void OnVlanSelectionChanged( object theSender, SelectionChangedEventArgs theE )
		{
			try
			{
				RadListBoxItem item = myVlanNicListBox.SelectedItem as RadListBoxItem;
				NetworkInfo networkInfo = null;
				// Any selection made during a create or delete is dropped, so Delete cannot be
				// pressed for a VLAN that is being changed.
				if( myCreateVlanBusyIndicator.IsBusy || myDeleteVlanBusyIndicator.IsBusy ) 
				{ 
					myVlanNicListBox.SelectedItem	= null; 
					return; 
				}
				if( item != null ) { networkInfo = item.Tag as NetworkInfo; }

				if( networkInfo == null ) 
				{ 
					myDeleteVlanButton.IsEnabled= false;
					return; 
				}
				
				// Builds the same protected-name list as UpdateBondInterfaces. Delete is enabled
				// only for a VLAN whose name is not on it.
				List<string> networks = new List<string>();
				if( myGatewayNetworkConfig != null )
				{
					foreach( GatewayNetwork gatewayNetwork in myGatewayNetworkConfig.Networks )
					{
						int index = gatewayNetwork.InterfaceIndex;
						if( index >= 0 && index < myGatewayNetworkConfig.Interfaces.Count ) 
						{
							networks.Add( myGatewayNetworkConfig.Interfaces[index].Name );
						}
					}
				}
				else if( !string.IsNullOrEmpty( myManagementInterfaceName ) )
				{
					networks.Add( myManagementInterfaceName );
				}
				myDeleteVlanButton.IsEnabled = networks.IndexOf( networkInfo.Name ) == -1;
			}
			catch( Exception e )
			{
				Trace.WriteLine( "[NetworkAdvancedWindow::OnVlanSelectionChanged] " + e );
				Common.Alert( e );
			}
		}


		/// <summary>
		/// Adds to the current list without clearing it. It adds entries with a VlanId of 0 or more
		/// whose ParentIndex equals the given index. The returned count is not used by the callers
		/// shown.
		/// </summary>
		private int ShowVlans( int theParentIndex )
		{
			int vlanCount	= 0;
			foreach( NetworkInfo networkInfo in myNetworkInfos )
			{
				if( networkInfo.VlanId <= -1 || networkInfo.ParentIndex != theParentIndex ) continue;

				RadListBoxItem item	= new RadListBoxItem();
				item.Tag			= networkInfo;
				item.Content		= "VLAN " + networkInfo.VlanId;
				myVlanNicListBox.Items.Add( item );
				++vlanCount;
			}
			myVlanNicListBox.SelectedItem	= null;
			return vlanCount;
		}
		
		
		/// <summary>
		/// Works like the poll in OnModifyBond, but refreshes only the VLAN tab. After the first
		/// change it waits up to 10 more rounds of about 1 s without fetching, then ends. With no
		/// change it gives up after 60 rounds.
		/// </summary>
		private void WaitForVlanOperation( int theOldHash )
		{
			int oldHash			= theOldHash;
			int changeCount		= 0;
			
			for( int i=0; i<60; ++i )
			{
				if( myCancel || UpdateNetworkInterfaces(false, true) != ManagementErrorCode.None ) { break; }

				int hash		= GetNicListHash( myNetworkInfos );
				if( hash != oldHash )
				{
					++changeCount;
					oldHash		= hash;
					if( changeCount == 1 )
					{
						for( int k=0; k<10; ++k )
						{
							if( myCancel ) { break; }

							DateTime settleTimeout	= DateTime.Now.AddMilliseconds( 1000 );
							for( int j=0; j<20 && settleTimeout>DateTime.Now; ++j ) 
							{
								Common.DoEvents();
								Thread.Sleep( 50 );
							}	
						}
						break;
					}
				}
				
				DateTime timeout	= DateTime.Now.AddMilliseconds( 1000 );
				for( int j=0; j<20 && timeout>DateTime.Now; ++j ) 
				{
					Common.DoEvents();
					Thread.Sleep( 50 );
				}	
			}
		}

		
		/// <summary>
		/// Fills the create combos and the modify combos with separate item objects holding the
		/// same values, since one WPF item can belong to only one list. The byte Tags are sent in
		/// BondConfiguration and compared with NetworkInfo fields. The default mode is index 4, the
		/// LACP entry; the other combos default to index 0.
		/// </summary>
		private void CreateBondComboBoxItems()
		{
			int defaultBondComboBoxItem	= 4;
			Tuple<byte, string>[] bondModes	=
			{
				new Tuple<byte, string>( 0, "Round Robin" ),
				new Tuple<byte, string>( 1, "Active/Backup" ),
				new Tuple<byte, string>( 2, "XOR" ),
				new Tuple<byte, string>( 3, "Broadcast" ),
				new Tuple<byte, string>( 4, "LACP (802.3ad)" ),
				new Tuple<byte, string>( 5, "Adaptive Transmit Load Balancing" ),
				new Tuple<byte, string>( 6, "Adaptive Load Balancing" )
			};
			myBondModeComboBox.Items.Clear();
			myBondModifyModeComboBox.Items.Clear();
			foreach( Tuple<byte, string> bondMode in bondModes )
			{
				RadComboBoxItem item		= new RadComboBoxItem();
				item.Tag					= bondMode.Item1;
				item.Content				= bondMode.Item2;
				myBondModeComboBox.Items.Add( item );
				
				RadComboBoxItem modifyItem	= new RadComboBoxItem();
				modifyItem.Tag				= bondMode.Item1;
				modifyItem.Content			= bondMode.Item2;
				myBondModifyModeComboBox.Items.Add( modifyItem );
			}
			myBondModeComboBox.SelectedIndex = defaultBondComboBoxItem;
			myBondModifyModeComboBox.SelectedIndex = defaultBondComboBoxItem;
			
			
			Tuple<byte, string>[] hashPolicies	=
			{
				new Tuple<byte, string>( 0, "Layer2" ),
				new Tuple<byte, string>( 1, "Layer3+4" ),
				new Tuple<byte, string>( 2, "Layer2+3" ),
				new Tuple<byte, string>( 3, "Encap2+3" ),
				new Tuple<byte, string>( 4, "Encap3+4" )
			};
			myBondHashPolicyComboBox.Items.Clear();
			myBondModifyHashPolicyComboBox.Items.Clear();
			foreach( Tuple<byte, string> hashPolicy in hashPolicies )
			{
				RadComboBoxItem item		= new RadComboBoxItem();
				item.Tag					= hashPolicy.Item1;
				item.Content				= hashPolicy.Item2;
				myBondHashPolicyComboBox.Items.Add( item );

				RadComboBoxItem modifyItem	= new RadComboBoxItem();
				modifyItem.Tag				= hashPolicy.Item1;
				modifyItem.Content			= hashPolicy.Item2;
				myBondModifyHashPolicyComboBox.Items.Add( modifyItem );
			}
			myBondHashPolicyComboBox.SelectedIndex	= 0;
			myBondModifyHashPolicyComboBox.SelectedIndex	= 0;
			
			
			Tuple<byte, string>[] lacpRates	=
			{
				new Tuple<byte, string>( 0, "Slow" ),
				new Tuple<byte, string>( 1, "Fast" )
			};
			myBondLacpRateComboBox.Items.Clear();
			myBondModifyLacpRateComboBox.Items.Clear();
			foreach( Tuple<byte, string> lacpRate in lacpRates )
			{
				RadComboBoxItem item		= new RadComboBoxItem();
				item.Tag					= lacpRate.Item1;
				item.Content				= lacpRate.Item2;
				myBondLacpRateComboBox.Items.Add( item );
				
				RadComboBoxItem modifyItem	= new RadComboBoxItem();
				modifyItem.Tag				= lacpRate.Item1;
				modifyItem.Content			= lacpRate.Item2;
				myBondModifyLacpRateComboBox.Items.Add( modifyItem );
			}

			myBondLacpRateComboBox.SelectedIndex	= 0;
			myBondModifyLacpRateComboBox.SelectedIndex	= 0;
		}
		
		
		/// <summary>
		/// Uses "no link" when the link speed is 0. The fields appear in the order speed, IP
		/// address, name, MAC, separated by " - ".
		/// </summary>
		private string GetInterfaceDescription( NetworkInfo theNetworkInfo )
		{
			string linkSpeedText	= theNetworkInfo.LinkSpeed == 0 ? "no link" : LinkSpeedToString(theNetworkInfo.LinkSpeed);
			return linkSpeedText + " - " + new IPAddress(theNetworkInfo.Address) + " - " + theNetworkInfo.Name + " - " + MacAddressToString(theNetworkInfo.MacAddress);
		}
		
	
		/// <summary>
		/// Treats the value as bits per second and truncates by integer division. For example,
		/// 100000000 gives "100 Mbit", 1000000000 gives "1 Gbit", and 2500000000 gives "2 Gbit".
		/// </summary>
		private static string LinkSpeedToString( ulong theLinkSpeed )
		{
			if( theLinkSpeed/1000000 < 1000 )
			{
				return (theLinkSpeed/1000000) + " Mbit";
			}
			else
			{
				return (theLinkSpeed/1000000000) + " Gbit";
			}
		}
		
		
		/// <summary>
		/// Keeps the low 6 bytes of the 64-bit value, puts the most significant first on
		/// little-endian machines, and joins them with colons. For example, 0x001122334455 gives
		/// "00:11:22:33:44:55".
		/// </summary>
		private static string MacAddressToString( ulong theMacAddress )
		{
			byte[] bytes		= BitConverter.GetBytes( theMacAddress );
			Array.Resize( ref bytes, 6 );
			if( BitConverter.IsLittleEndian ) { Array.Reverse( bytes ); }
			return BitConverter.ToString( bytes ).Replace( '-', ':' );
		}

		/// <summary>
		/// Runs while a wait loop is pumping events, so setting myCancel makes that loop stop at
		/// its next check.
		/// </summary>
		private void OnPreviewClosed( object theSender, Telerik.Windows.Controls.WindowPreviewClosedEventArgs theE )
		{
			myCancel	= true;
			IsClosed	= true;
		}
	}
}
