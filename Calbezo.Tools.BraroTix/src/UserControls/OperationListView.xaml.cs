using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls.GridView;

namespace Calbezo.Tools.BraroTix.UserControls 
{
    public enum FailedLogType
    {
        Ok,
        Warning,
        Error
    }

    /// <summary>
    /// Separate type from Calbezo.Tools.BraroTix.InvokeCallback, and not interchangeable with it.
    /// </summary>
    internal delegate void InvokeCallback();
}
