/*
 * Shows every field of one log item in a read-only window that has a single Close button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for LogViewer.xaml
	/// </summary>
	public partial class LogViewer : RadWindow
	{
		internal LogViewer(LogItem theLogItem)
		{
			InitializeComponent();
			myDate.Text = theLogItem.Date.ToShortDateString();
			myTime.Text = theLogItem.Time;
			myIPAddress.Text = theLogItem.IPAddress;
			myLevel.Text = theLogItem.Level.ToString();
			myCaller.Text = theLogItem.Caller;
			myMethod.Text = theLogItem.Method;
			myID.Text = theLogItem.ID;
			// Each U+0001 character in the description becomes a Windows line break, so the text
			// box shows separate lines.
			myDescription.Text = theLogItem.Description.Replace("\u0001", "\r\n");
		}

		private void OnClose(object theSender, RoutedEventArgs theE)
		{
			Close();
		}
	}
}
