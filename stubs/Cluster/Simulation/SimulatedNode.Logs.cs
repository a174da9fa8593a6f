// Stand-in for the cluster's servers (see README): a node's logs as its bootstrap service serves
// them, by target and type, in files by day. Not part of the product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using TALDERIX.TALDERIXApp.ManagementAPI;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using LogTarget = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogTarget;
using LogType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogType;

namespace Cluster.Simulation
{
  internal sealed partial class SimulatedNode
  {
    /// <summary>
    /// The node's logs other than its bootstrap system log (Log), by target and type. Guards the
    /// lines of every log of the node.
    /// </summary>
    readonly Dictionary<Tuple<LogTarget, LogType>, List<string>> myLogs = new Dictionary<Tuple<LogTarget, LogType>, List<string>>();
    /// <summary>
    /// Requests the node's gateway served, and those of them it refused.
    /// </summary>
    internal ulong GatewayRequests;
    internal ulong GatewayRefusals;

    /// <summary>
    /// The lines of the log of the target and type: Log for the bootstrap system log.
    /// </summary>
    List<string> Lines(LogTarget theTarget, LogType theType)
    {
      if (theTarget == LogTarget.Bootstrap && theType == LogType.System)
        return Log;
      lock (myLogs)
      {
        List<string> lines;
        if (!myLogs.TryGetValue(Tuple.Create(theTarget, theType), out lines))
          myLogs[Tuple.Create(theTarget, theType)] = lines = new List<string>();
        return lines;
      }
    }

    /// <summary>
    /// A line as the node writes it: date, time, host name, level, method and text.
    /// </summary>
    void Add(List<string> theLines, string theLevel, string theMethod, string theText)
    {
      lock (myLogs)
        theLines.Add(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + HostName + " " + theLevel + " " + theMethod + " " + theText);
    }

    /// <summary>
    /// Adds a row to the log of the target and type, as the node's services do for what they
    /// serve: theLevel is one the console reads (Info, Warn, Error, Debug), theMethod the part
    /// that writes it.
    /// </summary>
    internal void Write(LogTarget theTarget, LogType theType, string theLevel, string theMethod, string theFormat, params object[] theArguments)
    {
      Add(Lines(theTarget, theType), theLevel, theMethod, string.Format(theFormat, theArguments));
    }

    /// <summary>
    /// A row of the node's OS system log: its start, restart and shutdown, and thread dumps.
    /// </summary>
    internal void WriteOs(string theMethod, string theFormat, params object[] theArguments)
    {
      Write(LogTarget.OS, LogType.System, "Info", theMethod, theFormat, theArguments);
    }

    /// <summary>
    /// An operation the node's object store served on a copy it holds.
    /// </summary>
    internal void WriteStorageTraffic(StorageOperation theOperation, Guid theFileID)
    {
      Write(LogTarget.ObjectStore, LogType.Traffic, "Info", theOperation.ToString(), "Object {0}", theFileID);
    }

    /// <summary>
    /// A disk in the given slot changed its state: a row of the traffic log of the part the disk
    /// serves (the gateway for a cache disk), a warning unless the disk is online.
    /// </summary>
    internal void WriteDiskTraffic(TALDERIXApp_Common.DiskSlotType theType, ushort theSlot, SimulatedDisk theDisk)
    {
      LogTarget target = (theType == TALDERIXApp_Common.DiskSlotType.Cache) ? LogTarget.Gateway : LogTarget.ObjectStore;
      Write(target, LogType.Traffic, (theDisk.State == TALDERIXApp_Common.DiskState.Online) ? "Info" : "Warn", "Disk", "{0} disk {1}: slot {2}, disk {3}", theType, theSlot, theDisk.SlotState, theDisk.State);
    }

    /// <summary>
    /// A request the node's gateway served, counted; a refused one is a warning.
    /// </summary>
    internal void WriteGatewayTraffic(string theRequest, object theSubject, ErrorCode theError)
    {
      Interlocked.Increment(ref GatewayRequests);
      if (theError != ErrorCode.None)
        Interlocked.Increment(ref GatewayRefusals);
      Write(LogTarget.Gateway, LogType.Traffic, (theError == ErrorCode.None) ? "Info" : "Warn", theRequest, "{0}: {1}", theSubject, theError);
    }

    /// <summary>
    /// A row of the object-store statistics log with the operation counters the status reports.
    /// </summary>
    internal void WriteStorageStatistics()
    {
      StringBuilder counters = new StringBuilder();
      foreach (StorageOperation operation in Enum.GetValues(typeof(StorageOperation)))
        counters.AppendFormat("{0}={1} ", operation, Interlocked.Read(ref StorageOperations[(int)operation]));
      Write(LogTarget.ObjectStore, LogType.Statistics, "Info", "Statistics", "{0}Directory={1}", counters, Interlocked.Read(ref DirectoryOperations));
    }

    /// <summary>
    /// A row of the gateway statistics log with the gateway's request counters.
    /// </summary>
    internal void WriteGatewayStatistics()
    {
      Write(LogTarget.Gateway, LogType.Statistics, "Info", "Statistics", "Requests={0} Refused={1}", Interlocked.Read(ref GatewayRequests), Interlocked.Read(ref GatewayRefusals));
    }

    static DateTime LineDate(string theLine)
    {
      return DateTime.ParseExact(theLine.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }

    /// <summary>
    /// A line as a row of the log file: time|level|host|method|text.
    /// </summary>
    static string ToRow(string theLine)
    {
      string[] parts = theLine.Split(new[] { ' ' }, 6);
      return parts[1].Replace(":", "").Replace(".", "") + "|" + parts[3] + "|" + parts[2] + "|" + parts[4] + "|" + parts[5] + "\n";
    }

    /// <summary>
    /// The day of each log file and its length in bytes.
    /// </summary>
    internal SortedDictionary<DateTime, long> LogFiles(LogTarget theTarget, LogType theType)
    {
      SortedDictionary<DateTime, long> files = new SortedDictionary<DateTime, long>();
      List<string> lines = Lines(theTarget, theType);
      lock (myLogs)
      {
        foreach (string line in lines)
        {
          long length;
          files.TryGetValue(LineDate(line), out length);
          files[LineDate(line)] = length + Encoding.UTF8.GetByteCount(ToRow(line));
        }
      }
      return files;
    }

    /// <summary>
    /// The file of the day, only its rows that hold theFilter (all for an empty filter); null
    /// where there is no such file.
    /// </summary>
    internal byte[] LogFile(LogTarget theTarget, LogType theType, DateTime theDate, string theFilter)
    {
      if (!LogFiles(theTarget, theType).ContainsKey(theDate.Date))
        return null;
      StringBuilder file = new StringBuilder();
      List<string> lines = Lines(theTarget, theType);
      lock (myLogs)
      {
        foreach (string line in lines)
        {
          string row = ToRow(line);
          if (LineDate(line) == theDate.Date && (string.IsNullOrEmpty(theFilter) || row.Contains(theFilter)))
            file.Append(row);
        }
      }
      return Encoding.UTF8.GetBytes(file.ToString());
    }

    /// <summary>
    /// False where there is no file of the day.
    /// </summary>
    internal bool DeleteLog(LogTarget theTarget, LogType theType, DateTime theDate)
    {
      if (!LogFiles(theTarget, theType).ContainsKey(theDate.Date))
        return false;
      List<string> lines = Lines(theTarget, theType);
      lock (myLogs)
        lines.RemoveAll(theLine => LineDate(theLine) == theDate.Date);
      return true;
    }

    /// <summary>
    /// Drops the lines written before theTime (as a line starts, yyyy-MM-dd HH:mm:ss.fff); the
    /// number dropped.
    /// </summary>
    internal int DeleteLog(LogTarget theTarget, LogType theType, string theTime)
    {
      List<string> lines = Lines(theTarget, theType);
      lock (myLogs)
        return lines.RemoveAll(theLine => string.CompareOrdinal(theLine, 0, theTime, 0, theTime.Length) < 0);
    }
  }
}
