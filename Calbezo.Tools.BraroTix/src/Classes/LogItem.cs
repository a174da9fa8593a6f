/*
 * Turns pipe-separated log rows into sortable entries, and describes available log files.
 * LogItem's constructor keeps the target, type, date and source address it is given. It then
 * splits one row into time, level, caller, method, an identifier for dump logs, and a message.
 * Parse errors are traced and leave the later fields unset. LogItem sorts by time of day, latest
 * first, and LogInfo.CompareTime orders file descriptions newest date first.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	internal class LogItem : IComparable
	{
		protected DateTime myDate;
		public string Time
		{
		    get
		    {
                // Two-digit hours, minutes and seconds plus three-digit milliseconds, e.g.
                // 12:34:56.789.
                return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", myTime.Hours, myTime.Minutes, myTime.Seconds, myTime.Milliseconds);
            }
		}
		protected TimeSpan myTime;
		protected string myIPAddress;
		protected LogTarget myLogTarget;
		protected LogType myLogType;
		protected LogLevel myLevel;
		protected string myCaller;
		protected string myMethod;
		protected string myMessage;
		protected string myID;
		protected Guid myFileId;
		/// <summary>
		/// Pieces of the source row after splitting on '|', kept after parsing.
		/// </summary>
		protected string[] myLogParts;

	    internal LogTarget LogTarget { get { return myLogTarget; } }
	    internal LogType LogType { get { return myLogType; } }
	    internal DateTime Date { get { return myDate; } }
		public string IPAddress { get { return myIPAddress; } }
        public LogLevel Level { get { return myLevel; } }
        internal string Caller { get { return myCaller; } }
        internal string Method { get { return myMethod; } }
        internal string ID { get { return myID; } }
		internal Guid FileId { get { return myFileId; } }
		public string Description { get { return myMessage; } }

		internal LogItem(LogTarget theLogTarget, LogType theLogType, DateTime theDate, IPAddress theIPAddress, string theLogRow)
			: this(theLogTarget, theLogType, theDate, theIPAddress.ToString(), theLogRow)
		{
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031: Do not catch general exceptions")]
        internal LogItem(LogTarget theLogTarget, LogType theLogType, DateTime theDate, string theIPAddress,
                         string theLogRow)
        {
            try
            {
                myLogTarget = theLogTarget;
                myLogType = theLogType;
                myDate = theDate;
                myIPAddress = theIPAddress;

                // RemoveEmptyEntries drops empty fields, so an empty field shifts every later
                // index down by one; a row like 123456789|Info|Caller|Method|text gives five
                // parts.
                myLogParts = theLogRow.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
                // Level is matched to a LogLevel ignoring case; anything that does not parse falls
                // back to Debug.
                if (!Enum.TryParse(myLogParts[1], true, out myLevel))
                {
                    myLevel = LogLevel.Debug;
                }
                myCaller = myLogParts[2];
                myMethod = myLogParts[3];
                DateTime time;
                // Time is tried with milliseconds first, then without: 123456789 gives
                // 12:34:56.789 and 123456 gives 12:34:56.000; if both fail, ParseExact throws and
                // parsing stops.
                if (!DateTime.TryParseExact(myLogParts[0], "HHmmssfff", System.Globalization.CultureInfo.InvariantCulture,
                                            System.Globalization.DateTimeStyles.AdjustToUniversal, out time))
                {
                    time = DateTime.ParseExact(myLogParts[0], "HHmmss", System.Globalization.CultureInfo.InvariantCulture,
                                               System.Globalization.DateTimeStyles.AdjustToUniversal);
                }

                // Only the time of day is kept here; the date comes from theDate.
                myTime = new TimeSpan(0, time.Hour, time.Minute, time.Second, time.Millisecond);

                // Dump rows carry an extra field at index 4 that must parse as a Guid, which moves
                // the message to index 5; other rows read the message from index 4, and without it
                // the message stays null.
                if (theLogType == LogType.Dump)
                {
                    myID = myLogParts[4];
                    myFileId = new Guid(myLogParts[4]);
                    if (myLogParts.Length > 5)
                        myMessage = myLogParts[5];
                }
                else
                {
                    if (myLogParts.Length > 4)
                        myMessage = myLogParts[4];
                }
            }
            catch (Exception e)
            {
                // Any failure, such as too few fields or a bad Guid, is traced with the row, and
                // the item keeps whatever fields were set before it.
                Trace.WriteLine("LogRow: " + theLogRow + "\r\n" + e);
            }
        }

		public override string ToString()
		{
			// Tab-separated line: date, time, address, level, identifier, caller, method, then the
			// message when one exists.
			StringBuilder s = new StringBuilder(4096);
			s.Append(myDate.ToShortDateString());
			s.Append('\t');
			s.Append(Time);
			s.Append('\t');
			s.Append(myIPAddress);
			s.Append('\t');
            s.Append(myLevel);
			s.Append('\t');
			s.Append(myID);
			s.Append('\t');
			s.Append(myCaller);
			s.Append('\t');
			s.Append(myMethod);
			s.Append('\t');
			if (myMessage != null)
				s.Append(myMessage);
			return s.ToString();
		}

		public int CompareTo(object theObject)
		{
			LogItem item = theObject as LogItem;
			// Negated so later times of day come first; only myTime is compared, so entries from
			// different dates interleave by clock time.
			return -myTime.CompareTo(item.myTime);
		}
	}

	/// <summary>
	/// Describes one available log by target, type, date and size.
	/// </summary>
	internal class LogInfo
	{
		private LogTarget myLogTarget;
		private LogType myLogType;
		private DateTime myDate;
		private long mySize;

		public string Date { get { return myDate.ToShortDateString(); } }
		public long Size { get { return mySize; } }
        internal LogTarget LogTarget { get { return myLogTarget; } }
        internal LogType LogType { get { return myLogType; } }
		/// <summary>
		/// The stored date with its time-of-day part removed.
		/// </summary>
		internal DateTime DateTime { get { return myDate.Date; } }

		internal LogInfo(LogTarget theLogTarget, LogType theLogType, DateTime theDate, long theSize)
		{
			myLogTarget = theLogTarget;
			myLogType = theLogType;
			myDate = theDate;
			mySize = theSize;
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801: Review unused parameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062: Validate arguments of public methods")]
        internal static int CompareTime(LogInfo theLogInfo1, LogInfo theLogInfo2)
		{
			// Arguments are compared in reverse so newer dates sort first.
			return theLogInfo2.myDate.CompareTo(theLogInfo1.myDate);
		}
	}
}
