/*
 * Plain holder for one checkbox entry: its label, checked and enabled flags, and an associated
 * NetworkInfo.
 */
using TALDERIX.TALDERIXApp.ManagementAPI;
using System.Windows;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public class BondCheckBoxItem
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// No setter raises a change notification, so bindings don't see updates made in code.
        /// </summary>
        public bool IsChecked { get; set; }
        public string Name { get; set; }
        public NetworkInfo NetworkInfo { get; set; }
    }
}
