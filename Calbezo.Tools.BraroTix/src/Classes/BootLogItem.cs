/*
 * Wraps one row of the bootstrap log as a read-only item for a log grid. The constructor passes
 * the row, date and server address to LogItem with the Bootstrap target and the System log type.
 * Each public property then returns a field that LogItem holds, and the Private IP display name
 * labels the address column.
 */
using System;
using System.Net;
using System.Windows;
using System.ComponentModel;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class BootLogItem : LogItem
    {
        // =============================================================================
        #region Properties

        public string Date
        {
            // Only the date part is shown, in the current culture's short format, so the time of
            // day appears only in the Time column.
            get { return myDate.ToShortDateString(); }
        }

        public string Time
        {
            get { return base.Time; }
        }

        [DisplayName("Private IP")]
        public string IPAddress
        {
            get { return myIPAddress; }
        }

        public LogLevel Level
        {
            get { return myLevel; }
        }

        public string Caller
        {
            get { return myCaller; }
        }

        public string Method
        {
            get { return myMethod; }
        }

        public string Description
        {
            get { return myMessage; }
        }

        #endregion

        // =============================================================================
        #region Methods

        internal BootLogItem(DateTime theDate, IPAddress theIPAddress, string theLogRow)
            : base(LogTarget.Bootstrap, LogType.System, theDate, theIPAddress, theLogRow)
        {
        }

        #endregion
    }
}
