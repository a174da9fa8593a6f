/*
 * Wraps one row of a traffic log as a read-only item for a log grid. The constructor passes the
 * caller's log target, the row, date and address to LogItem with the Traffic log type. Each
 * property returns a field that LogItem holds.
 */
using System;
using System.Net;
using System.Windows;
using System.ComponentModel;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class TrafficLogItem : LogItem
    {
        // =============================================================================
        #region Properties

        public string Date
        {
            // Only the date part is shown, in the current culture's short format. The time comes
            // from LogItem's Time.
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

        public string ID
        {
            get { return myID; }
        }

        internal Guid FileId
        {
            // Unlike the public columns, this property is internal, so code in this assembly can
            // read the file's Guid without it being public.
            get { return myFileId; }
        }

        public string Description
        {
            get { return myMessage; }
        }

        #endregion

        // =============================================================================
        #region Methods

        internal TrafficLogItem(LogTarget theLogTarget, DateTime theDate, IPAddress theIPAddress, string theLogRow)
            : base(theLogTarget, LogType.Traffic, theDate, theIPAddress, theLogRow)
        {
        }

        #endregion
    }
}
