/*
 * Adds two members to the partial ServerControl user control: a static cap on log rows and a
 * delegate type for a method that takes no arguments and returns nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using System.Windows.Markup;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Data;
using Telerik.Windows.Media;
using ChartLabelVisibilityMode = Telerik.Windows.Controls.ChartView.ChartLabelVisibilityMode;
using Telerik.Windows.Controls.Gauge;
using Calbezo.Tools.BraroTix.UserControls;

namespace Calbezo.Tools.BraroTix.UserControls
{
  public partial class ServerControl : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// The field is static and not readonly, so a single value is shared by every ServerControl
    /// instance.
    /// </summary>
    static private int MaxLogRows = 1500000;
    /// <summary>
    /// Matches any parameterless method that returns void.
    /// </summary>
    private delegate void InvokeCallback();
  }
}
