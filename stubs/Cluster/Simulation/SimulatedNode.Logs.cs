// Stand-in for the cluster's servers (see README): a node's log as its bootstrap service serves it,
// in files by day. Not part of the product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using LogTarget = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogTarget;
using LogType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogType;

namespace Cluster.Simulation
{
  internal sealed partial class SimulatedNode
  {
    /// <summary>
    /// The lines the node writes are its bootstrap system log; the node keeps no other log.
    /// </summary>
    static bool IsLog(LogTarget theTarget, LogType theType)
    {
      return theTarget == LogTarget.Bootstrap && theType == LogType.System;
    }

    static DateTime LineDate(string theLine)
    {
      return DateTime.ParseExact(theLine.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }

    /// <summary>
    /// A line as a row of the log file: time|level|host|component|text; a failed command is an
    /// Error row.
    /// </summary>
    static string ToRow(string theLine)
    {
      string[] parts = theLine.Split(new[] { ' ' }, 4);
      string level = (parts[3].StartsWith("Command ") && parts[3].Contains(" failed: ")) ? "Error" : "Info";
      return parts[1].Replace(":", "").Replace(".", "") + "|" + level + "|" + parts[2] + "|Bootstrap|" + parts[3] + "\n";
    }

    /// <summary>
    /// The day of each log file and its length in bytes.
    /// </summary>
    internal SortedDictionary<DateTime, long> LogFiles(LogTarget theTarget, LogType theType)
    {
      SortedDictionary<DateTime, long> files = new SortedDictionary<DateTime, long>();
      if (!IsLog(theTarget, theType))
        return files;
      foreach (string line in Log)
      {
        long length;
        files.TryGetValue(LineDate(line), out length);
        files[LineDate(line)] = length + Encoding.UTF8.GetByteCount(ToRow(line));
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
      foreach (string line in Log)
      {
        string row = ToRow(line);
        if (LineDate(line) == theDate.Date && (string.IsNullOrEmpty(theFilter) || row.Contains(theFilter)))
          file.Append(row);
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
      Log.RemoveAll(theLine => LineDate(theLine) == theDate.Date);
      return true;
    }
  }
}
