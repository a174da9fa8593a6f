/*
 * Builds envelopes in memory, byte by byte, and checks what EnvelopeParser and EnvelopeValidator
 * make of them. An envelope here is the "ENV" magic and a version byte, followed by sectors that
 * each have a type byte, a length and a body. Body captures a record written by a lambda as bytes,
 * Sector frames it, Begin starts the stream, and Content and Sid supply the version 8 record
 * layout. The tests then hand stream.ToArray() to the parser's static helper or to a parser
 * instance and, for extents, to the validator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
using Xunit;

namespace BraroTix.Tests
{
    /// <summary>
    /// The envelope viewer's parser and validator (EnvelopeWindow, VerifyClusterWindow and
    /// ObjectInfoWindow read folder envelopes through them), on envelopes written here byte by
    /// byte in the layout EnvelopeParser reads.
    /// </summary>
    public class EnvelopeParserTests
    {
        /// <summary>
        /// One id shared by Content and the assertions lets a parsed record be matched to what was
        /// written.
        /// </summary>
        static readonly Guid ourFileId = Guid.NewGuid();

        static BinaryWriter Begin(MemoryStream theStream)
        {
            // The writer is not disposed, so the MemoryStream stays readable through ToArray.
            // BinaryWriter writes integers little-endian.
            var writer = new BinaryWriter(theStream);
            writer.Write(Encoding.ASCII.GetBytes("ENV"));
            // Version 8 matches the record layout that Content writes.
            writer.Write((byte)8);
            return writer;
        }

        /// <summary>
        /// A sector's length counts its 5-byte header.
        /// </summary>
        static void Sector(BinaryWriter theWriter, SectorType theType, byte[] theBody)
        {
            theWriter.Write((byte)theType);
            // A length of 5 marks an empty body, as in the validator test; a 40-byte body is
            // written as 45.
            theWriter.Write((uint)(5 + theBody.Length));
            theWriter.Write(theBody);
        }

        static byte[] Body(Action<BinaryWriter> theWrite)
        {
            var stream = new MemoryStream();
            theWrite(new BinaryWriter(stream));
            return stream.ToArray();
        }

        static void Sid(BinaryWriter theWriter)
        {
            // S-1-5-32-544 in a 68-byte field
            var sid = new byte[68];
            // Byte 0 is the revision (1) and byte 1 the count of subauthorities (2). Bytes 2 to 7
            // hold the 48-bit authority big-endian, so the 5 goes into byte 7.
            sid[0] = 1;
            sid[1] = 2;
            sid[7] = 5;
            // The subauthorities go little-endian at offsets 8 and 12, and the rest of the 68
            // bytes stays zero.
            BitConverter.GetBytes(32u).CopyTo(sid, 8);
            BitConverter.GetBytes(544u).CopyTo(sid, 12);
            theWriter.Write(sid);
        }

        /// <summary>
        /// One version 8 content record of a file called theName.
        /// </summary>
        static byte[] Content(string theName)
        {
            return Body(w =>
            {
                byte[] name = Encoding.UTF8.GetBytes(theName + "\0");
                w.Write(ourFileId.ToByteArray());
                w.Write((byte)NodeType.NodeType_File);
                w.Write(10UL); w.Write(10UL); w.Write(4096UL);          // Size, UsedSize, DiskSize
                for (int i = 0; i < 4; ++i) { w.Write(1700000000UL); w.Write(0u); }   // dates + nano
                w.Write(0u); w.Write(0u); w.Write(0u);                  // ScanDate, processed, SnapshotDate
                w.Write(0u);                                            // Attributes
                w.Write((ushort)0x81a4);                                // Mode 100644
                w.Write((ushort)1);                                     // NumLink
                Sid(w); Sid(w);
                w.Write(0u); w.Write(0x7f000001u);                      // AclFlags, StorageClusterName
                w.Write((ushort)name.Length);
                for (int i = 0; i < 7; ++i) w.Write(0UL);               // sequence .. write bytes
                for (int i = 0; i < 8; ++i) w.Write((ushort)i);         // StorageLocation
                w.Write(name);
            });
        }

        [Fact]
        public void ContentNamesAreReadFromAWholeEnvelope()
        {
            var stream = new MemoryStream();
            BinaryWriter writer = Begin(stream);
            Sector(writer, SectorType.EnvelopeSectorType_Content, Content("report.txt"));

            var contents = new List<EnvelopeContentSimple>();
            Assert.Equal(EnvelopeParser.Result.Success, EnvelopeParser.GetEnvelopeContent(stream.ToArray(), contents));

            EnvelopeContentSimple content = Assert.Single(contents);
            Assert.Equal(ourFileId, content.Id);
            Assert.Equal("report.txt", content.Name);
            Assert.Equal(NodeType.NodeType_File, content.Type);
            Assert.Equal(10UL, content.Size);
        }

        [Fact]
        public void DataWithoutTheMagicIsNoEnvelope()
        {
            // Without "ENV" at the start the bytes are rejected before any sector is read; this
            // overload takes no content list.
            Assert.Equal(EnvelopeParser.Result.NotEnvelope, EnvelopeParser.GetEnvelopeContent(Encoding.ASCII.GetBytes("PK\u0003\u0004 not an envelope")));
        }

        [Fact]
        public void SymlinkToContentThatIsNotThereBreaksTheEnvelope()
        {
            var stream = new MemoryStream();
            BinaryWriter writer = Begin(stream);
            Sector(writer, SectorType.EnvelopeSectorType_Content, Content("link"));
            // The symlink body points at index 1, but the only content record sits at index 0, so
            // the reference cannot be resolved.
            Sector(writer, SectorType.EnvelopeSectorType_Symlink, Body(w => { w.Write(1u); w.Write(0u); }));

            var parser = new EnvelopeParser();
            parser.Parse(stream.ToArray());

            // A parser instance gives the failure and a message naming the index, while the static
            // helper maps the same bytes to BrokenEnvelope.
            Assert.False(parser.IsSuccessful());
            Assert.Contains("index \"1\"", parser.GetErrorMessage());
            Assert.Equal(EnvelopeParser.Result.BrokenEnvelope, EnvelopeParser.GetEnvelopeContent(stream.ToArray()));
        }

        [Fact]
        public void ValidatorReportsExtentsAboveOneGigabyte()
        {
            var stream = new MemoryStream();
            BinaryWriter writer = Begin(stream);
            // A content sector with no records in front does not end the validation.
            Sector(writer, SectorType.EnvelopeSectorType_Content, new byte[0]);
            Sector(writer, SectorType.EnvelopeSectorType_FileExtent, Body(w =>
            {
                // Each of the two records holds an id, an offset and a size.
                w.Write(0u); w.Write(2u);                               // Index, Count
                // The first extent is exactly 1 GiB (1073741824 bytes) and is not reported.
                w.Write(Guid.NewGuid().ToByteArray()); w.Write(0UL); w.Write(1UL << 30);
                // The second extent is 1073741825 bytes, one over 1 GiB, so it is the only Size
                // entry.
                w.Write(Guid.NewGuid().ToByteArray()); w.Write(1UL << 30); w.Write((1UL << 30) + 1);
            }));

            var parser = new EnvelopeParser();
            parser.Parse(stream.ToArray());
            Assert.True(parser.IsSuccessful());

            List<EnvelopeValidator.Entry> entries = EnvelopeValidator.Validate(parser.GetParseTree(), parser.GetEnvelope()).GetEntries();
            // Sectors[1] is the extent sector, because the empty content sector is Sectors[0].
            EnvelopeFileExtent[] extents = parser.GetEnvelope().Sectors[1].FileExtents[0].FileExtents.ToArray();
            EnvelopeValidator.Entry entry = Assert.Single(entries, e => e.MemberName == "Size");
            // Assert.Same requires the entry to refer to that very extent object, not to an equal
            // copy.
            Assert.Same(extents[1], entry.Object);
        }
    }
}
