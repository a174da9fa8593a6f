/*
 * Builds log items from pipe-separated rows and checks each parsed field and the tab-separated
 * ToString. BootLogItem fixes the target to Bootstrap and the type to System, TrafficLogItem takes
 * a target and uses the Traffic type, and LogItem takes both. The Dump type also reads a file id
 * between the method and the message. It then checks how rows and log files sort.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Xunit;
using LogLevel = Calbezo.Tools.BraroTix.Classes.LogLevel;

namespace BraroTix.Tests
{
    /// <summary>
    /// Log rows (time|level|caller|method|[file id]|message) as the log views, the support bundle
    /// and the system page's recent log parse them.
    /// </summary>
    public class LogItemTests
    {
        /// <summary>
        /// A fixed date, so the expected ToShortDateString text and the date-based sort order do
        /// not change.
        /// </summary>
        static readonly DateTime ourDate = new DateTime(2026, 3, 4);
        /// <summary>
        /// Expected back verbatim in the item's IPAddress text.
        /// </summary>
        static readonly IPAddress ourAddress = IPAddress.Parse("127.0.20.1");

        [Fact]
        public void RowWithMillisecondsGivesEveryField()
        {
            // The time field 134501250 reads as hours, minutes, seconds and milliseconds:
            // 13:45:01.250.
            var item = new TrafficLogItem(LogTarget.Gateway, ourDate, ourAddress, "134501250|Warn|node1|Export|Share fs1 is full");
            Assert.Equal(new object[] { LogTarget.Gateway, LogType.Traffic, "13:45:01.250", "127.0.20.1", LogLevel.Warn, "node1", "Export", "Share fs1 is full" },
                         new object[] { item.LogTarget, item.LogType, item.Time, item.IPAddress, item.Level, item.Caller, item.Method, item.Description });
            // An empty column sits between the level and the caller in this traffic row's text.
            Assert.Equal(ourDate.ToShortDateString() + "\t13:45:01.250\t127.0.20.1\tWarn\t\tnode1\tExport\tShare fs1 is full", item.ToString());
        }

        [Fact]
        public void RowWithoutMillisecondsAndAnUnknownLevelIsDebug()
        {
            // A six-digit time gets .000 milliseconds. The unknown level "Trace" becomes Debug.
            var item = new BootLogItem(ourDate, ourAddress, "070809|Trace|node2|Bootstrap|Started");
            Assert.Equal(new object[] { LogTarget.Bootstrap, LogType.System, "07:08:09.000", LogLevel.Debug, "Started" },
                         new object[] { item.LogTarget, item.LogType, item.Time, item.Level, item.Description });
            // Level names are read without regard to case.
            Assert.Equal(LogLevel.Error, new BootLogItem(ourDate, ourAddress, "070809|error|node2|Bootstrap|Failed").Level);
        }

        [Fact]
        public void DumpRowCarriesTheFileIdOrLosesItsMessage()
        {
            Guid fileId = Guid.NewGuid();
            // For the Dump type, the field after the method is parsed into FileId and kept as text
            // in ID.
            var dump = new LogItem(LogTarget.ObjectStore, LogType.Dump, ourDate, ourAddress, "100000000|Info|node1|Dump|" + fileId + "|Envelope dumped");
            Assert.Equal(new object[] { fileId, fileId.ToString(), "Envelope dumped" }, new object[] { dump.FileId, dump.ID, dump.Description });

            // An unparsable id is still kept in ID, but the message is then lost.
            var badId = new LogItem(LogTarget.ObjectStore, LogType.Dump, ourDate, ourAddress, "100000000|Info|node1|Dump|not-a-guid|Envelope dumped");
            Assert.Equal("not-a-guid", badId.ID);
            Assert.Null(badId.Description);
        }

        [Fact]
        public void MalformedRowKeepsWhatWasReadBeforeTheFault()
        {
            // Empty fields are dropped, so a row with too few fields stops after the level.
            var shortRow = new LogItem(LogTarget.Bootstrap, LogType.System, ourDate, ourAddress, "120000||Info|");
            // After empty fields are dropped, only "120000" and "Info" remain.
            Assert.Equal(LogLevel.Info, shortRow.Level);
            Assert.Null(shortRow.Caller);

            var badTime = new LogItem(LogTarget.Bootstrap, LogType.System, ourDate, ourAddress, "noon|Error|node1|Bootstrap|Late");
            // A bad time leaves the time at midnight, yet the level, caller and method are still
            // read.
            Assert.Equal(new object[] { LogLevel.Error, "node1", "Bootstrap", "00:00:00.000", null }, new object[] { badTime.Level, badTime.Caller, badTime.Method, badTime.Time, badTime.Description });
        }

        [Fact]
        public void RowsSortLatestTimeFirstAndFilesNewestDayFirst()
        {
            var items = new List<LogItem>
            {
                new BootLogItem(ourDate, ourAddress, "080000|Info|node1|Bootstrap|a"),
                new BootLogItem(ourDate.AddDays(-1), ourAddress, "230000|Info|node1|Bootstrap|b"),
                new BootLogItem(ourDate, ourAddress, "120000|Info|node1|Bootstrap|c"),
            };
            // The latest time comes first: 23:00 (b), then 12:00 (c), then 08:00 (a).
            items.Sort();
            // The date takes no part: only the time of day orders the rows.
            Assert.Equal(new[] { "b", "c", "a" }, items.ConvertAll(theItem => theItem.Description));

            var files = new List<LogInfo>
            {
                new LogInfo(LogTarget.Bootstrap, LogType.System, ourDate.AddDays(-2), 10),
                new LogInfo(LogTarget.Bootstrap, LogType.System, ourDate, 30),
                new LogInfo(LogTarget.Bootstrap, LogType.System, ourDate.AddDays(-1), 20),
            };
            // CompareTime puts the newest day first; the distinct sizes show the resulting order.
            files.Sort(LogInfo.CompareTime);
            Assert.Equal(new long[] { 30, 20, 10 }, files.ConvertAll(theFile => theFile.Size));
        }
    }
}
