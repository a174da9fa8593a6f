namespace Calbezo.Tools.BraroTix.UserControls
{
    using System.Windows;
    using System.Windows.Controls;


    using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

    using Telerik.Windows.Controls.TreeView;

    using Calbezo.Tools.BraroTix.Classes;

    public partial class ServerClusterConfigControl : UserControl
    {
    }
}
