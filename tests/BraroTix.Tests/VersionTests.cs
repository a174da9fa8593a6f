/*
 * Checks the Version type used for software versions, the Update class that picks management and
 * server updates from an XML document, and the table and list output of AsciiWriter. Versions are
 * built with Version.Parse and compared through their operators, equality and hash codes. Update
 * is given the document, the versions of the running servers and the running management version,
 * and asked for the version to offer, or null when there is none.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Calbezo.Tools.BraroTix.UserControls;
using Xunit;
using Update = Calbezo.Tools.BraroTix.Classes.Update;
using Version = Calbezo.Tools.BraroTix.Classes.Version;

namespace BraroTix.Tests
{
    /// <summary>
    /// Software versions (four parts, then day and second) as the update check, the server pages
    /// and the firmware update compare them; the update document read by Update; the text report
    /// writer of the support bundle.
    /// </summary>
    public class VersionTests
    {
        [Fact]
        public void BothFormsParseAndCompareByVersionThenDayThenSecond()
        {
            // The dashed form is four dot parts, a dash, then day and second.
            Version full = Version.Parse("4.2.312.1-100.200");
            Assert.Equal(new[] { 4, 2, 312, 1, 100, 200 }, new[] { full.Major, full.Minor, full.Build, full.Revision, full.Day, full.Second });
            Assert.Equal("4.2.312.1-100.200", full.ToString());
            // ToShortString drops the second, and ToVeryShortString drops day and second as well.
            Assert.Equal("4.2.312.1-100", full.ToShortString());
            Assert.Equal("4.2.312.1", full.ToVeryShortString());

            // Without a dash the last two parts are the day and second.
            Version management = Version.Parse("1.2.100.200");
            Assert.Equal("1.2.0.0-100.200", management.ToString());

            Assert.True(Version.Parse("4.2.312.1-100.200") < Version.Parse("4.2.312.2-0.0"));
            // With equal four parts the day decides before the second.
            Assert.True(Version.Parse("4.2.312.1-101.0") > full);
            Assert.True(Version.Parse("4.2.312.1-100.201") >= full);
            Assert.Equal(full, Version.Parse("4.2.312.1-100.200"));
            Assert.Equal(full.GetHashCode(), Version.Parse("4.2.312.1-100.200").GetHashCode());
        }

        [Fact]
        public void TextThatIsNoVersionThrows()
        {
            // Blank text and a single part throw ArgumentException; a part that is not a number
            // throws FormatException.
            Assert.Throws<ArgumentException>(() => Version.Parse(" "));
            Assert.Throws<FormatException>(() => Version.Parse("4.x-1.2"));
            Assert.Throws<ArgumentException>(() => Version.Parse("4"));
        }

        [Fact]
        public void UpdateOffersTheNewestVersionAboveTheRunningAndTheOldestServer()
        {
            var document = new XmlDocument();
            // The Management entry with a bad version and the one with none must not stop the
            // constructor or the offers.
            document.LoadXml("<Update>" +
                             "<Management Version=\"1.2.300.0\" /><Management Version=\"1.3.10.0\" /><Management Version=\"bad\" /><Management />" +
                             "<Server Version=\"4.2.312.0-1.0\" /><Server Version=\"4.2.400.0-1.0\" /><Server Version=\"4.1.0.0-1.0\" />" +
                             "</Update>");
            var servers = new List<Version> { Version.Parse("4.2.400.0-1.0"), Version.Parse("4.2.310.0-1.0") };
            var update = new Update(document, servers, Version.Parse("1.2.200.0"));
            Assert.Equal("1.3.0.0-10.0", update.GetManagementUpdateVersion().ToString());
            Assert.Equal("4.2.400.0-1.0", update.GetServerUpdateVersion().ToString());

            // Up to date, and with no server running no server update is offered.
            var current = new Update(document, new List<Version>(), Version.Parse("1.3.10.0"));
            // Running the newest management version gives null, and an empty server list gives no
            // server offer.
            Assert.Null(current.GetManagementUpdateVersion());
            Assert.Null(current.GetServerUpdateVersion());
        }

        [Fact]
        public void ReportTableRulesRowsAndTitleHaveOneWidth()
        {
            var writer = new AsciiWriter();
            writer.WriteTableTitle("Interfaces", 2, 15);
            writer.NewLine(1);
            writer.WriteHorizontalTableLine(new[] { 5, 10 });
            writer.WriteTableColumn("eth0", 5);
            writer.WriteTableColumn("127.0.20.1", 10, true);
            writer.WriteListItemWithKey(1, "MTU", "9000");

            string[] lines = writer.Buffer.ToString().Split(Environment.NewLine);
            // Title, rule and row are each 20 characters wide; the last column fills its 10
            // characters exactly before the closing bar, and the level-1 list item is indented two
            // spaces.
            Assert.Equal(new[] { "**** Interfaces ****", "+------+-----------+", "| eth0 | 127.0.20.1|", "  - MTU: 9000", "" }, lines);
        }
    }
}
