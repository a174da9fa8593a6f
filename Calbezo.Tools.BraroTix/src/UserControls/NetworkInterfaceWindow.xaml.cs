/*
 * Lets the user choose which local network interface the system node uses, and saves that choice.
 * The constructor adds one combo box item per available interface and tags each item with its
 * NetworkInfo. It preselects the item whose address equals the node's current SelectedLocalIP.
 * OnApply reads the selected item's tag, writes that address back, saves the config and closes the
 * window.
 */
using Calbezo.Tools.BraroTix.Classes;
using System;
using System.Net;
using System.Windows;
using TALDERIX.TALDERIXApp.ManagementAPI;
using System.Diagnostics;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
   public partial class NetworkInterfaceWindow : RadWindow
   {
      readonly private SystemNode mySystemNode;

      internal NetworkInterfaceWindow(SystemNode theSystemNode, bool theNeedRestart)
      {
         mySystemNode = theSystemNode;

         InitializeComponent();
         Header = Common.ProductName;

         if (theNeedRestart)
            myNeedRestartText.Visibility = Visibility.Visible;

         foreach (NetworkInfo networkInfo in theSystemNode.AvailableNetworkInterfaces)
         {
            // An interface whose label cannot be built is logged and left out, and the other
            // interfaces are still listed.
            try
            {
               RadComboBoxItem item = new RadComboBoxItem();
               item.Tag = networkInfo;
               item.Content = LinkSpeedToString(networkInfo.LinkSpeed) + " - " + new IPAddress(networkInfo.Address) + " - " + CleanupString(networkInfo.Name);
               myInterfaces.Items.Add(item);
               if (networkInfo.Address.Equals(theSystemNode.SelectedLocalIP))
                  item.IsSelected = true;
            }
            catch (Exception e)
            {
               Trace.WriteLine("[NetworkInterfaceWindow::NetworkInterfaceWindow] " + e);
            }
         }
      }

      private void OnApply(object theSender, RoutedEventArgs theE)
      {
         try
         {
            // If nothing is selected, the casts yield null and the dereference throws. The catch
            // then logs it, so the window stays open and nothing is saved.
            mySystemNode.SelectedLocalIP = ((myInterfaces.SelectedItem as RadComboBoxItem).Tag as NetworkInfo).Address;
            mySystemNode.SaveConfig();
            Close();
         }
         catch (Exception e)
         {
            Trace.WriteLine("[NetworkInterfaceWindow::OnApply] " + e);
         }
      }

      static private string CleanupString(string theString)
      {
         // Only the text before the first CR or LF is kept, so the label fits on one line.
         int index = theString.IndexOfAny(new char[] { '\r', '\n' });
         return index == -1 ? theString : theString.Substring(0, index);
      }
      static private string LinkSpeedToString(UInt64 theLinkSpeed)
      {
         // Integer division truncates: 100,000,000 gives "100 Mbit", 10,000,000,000 gives "10
         // Gbit", and 2,500,000,000 gives "2 Gbit".
         if (theLinkSpeed / 1000000 < 1000)
            return (theLinkSpeed / 1000000).ToString() + " Mbit";
         else
            return (theLinkSpeed / 1000000000).ToString() + " Gbit";
      }
   }
}
