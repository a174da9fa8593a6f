/*
 * Decodes a binary envelope into an in-memory Envelope tree and records each value under a name
 * through the base Parser's Parse overloads. The envelope header is read first: a three-byte "ENV"
 * magic and a version byte that must be 5 to 8. After that, sectors are read until the end of the
 * stream. Each sector has a type byte and a length, and its typed payload is bounded by the end
 * offset computed from that length. Every level returns a SerialValueObject on success or null on
 * failure, and callers check that result to stop early. The shared myEnvelope field carries state
 * across levels: content parsing reads the version from its header, and symlinks look up earlier
 * content entries through it, so the header and content sectors must come before the data that
 * depends on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// Each Parse method takes a fresh model object, fills its fields in stream order, and returns
    /// it wrapped as a SerialValueObject. It returns null as soon as a field fails.
    /// </summary>
    internal class EnvelopeParser : Parser
    {
        /// <summary>
        /// Outcome reported by GetEnvelopeContent, which separates input that is not an envelope
        /// from an envelope that failed to parse.
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// The whole stream parsed without an error.
            /// </summary>
            Success,
            /// <summary>
            /// Parsing failed and the first three magic bytes are not "ENV".
            /// </summary>
            NotEnvelope,
            /// <summary>
            /// Parsing failed even though the stream starts with "ENV".
            /// </summary>
            BrokenEnvelope
        }

        /// <summary>
        /// Root of the parsed tree. It is created in ParseInternal and later read by ParseContent,
        /// for the version, and by ParseSymlink, for content lookups.
        /// </summary>
        Envelope myEnvelope;

        /// <summary>
        /// Returns the tree built by the last parse. After a failed parse it holds whatever was
        /// filled in before the error.
        /// </summary>
        public Envelope GetEnvelope()
        {
            return myEnvelope;
        }

        /// <summary>
        /// Parses theBin with a new parser and copies a simple view of the contents into
        /// theContent. It then classifies the result: Success, NotEnvelope when the magic is wrong,
        /// and BrokenEnvelope otherwise.
        /// </summary>
        public static Result GetEnvelopeContent(byte[] theBin, List<EnvelopeContentSimple> theContent = null)
        {
            var sut = new EnvelopeParser();
            sut.Parse(theBin);
            var envelope = sut.GetEnvelope();
            // The content list is filled before the success check, so a caller still gets the
            // entries that were parsed when the result is BrokenEnvelope.
            envelope.GetContentSimple(theContent);

            if (sut.IsSuccessful())
                return Result.Success;

            // This runs only after a failed parse. It compares the magic bytes directly so a
            // non-envelope input is not reported as a damaged envelope.
            if (envelope.Header.Magic[0] != 'E' || envelope.Header.Magic[1] != 'N' || envelope.Header.Magic[2] != 'V')
                return Result.NotEnvelope;

            return Result.BrokenEnvelope;
        }

        /// <summary>
        /// Entry point used by the base Parser. It resets myEnvelope on every run so that no state
        /// from a previous parse carries over.
        /// </summary>
        protected override void ParseInternal()
        {
            myEnvelope = new Envelope();
            // Every nested Parse call receives a name such as "Header" or "[3]" that labels the
            // value it reads. The lambda builds that value.
            Parse("Envelope", () => ParseEnvelope(myEnvelope));
        }

        /// <summary>
        /// The header and sector list are created before any reading, so GetEnvelope never exposes
        /// null members for them even when parsing stops early.
        /// </summary>
        SerialValue ParseEnvelope(Envelope theEnvelope)
        {
            theEnvelope.Header = new EnvelopeHeader();
            theEnvelope.Sectors = new List<EnvelopeSector>();

            // The header must be parsed first. ParseContent switches on myEnvelope.Header.Version,
            // and sectors read before the version would see the default value.
            Parse("Header", () => ParseHeader(theEnvelope.Header));
            Parse("Sectors", () => ParseSectors(theEnvelope.Sectors));

            return new SerialValueObject(theEnvelope);
        }

        /// <summary>
        /// Reads the fixed envelope header: the magic and then the version byte. Versions outside
        /// the range the content parsers implement are rejected here.
        /// </summary>
        SerialValue ParseHeader(EnvelopeHeader theHeader)
        {
            /*0 - 2		Indicates “ENV” in ascii .*/
            if (!ParseMagic(theHeader))
                return null;
            
            /*3		This is a byte that indicates the version of the currently parsed envelope file.*/
            if (!Parse("Version", ref theHeader.Version))
                return null;

            // Only versions 5, 6, 7 and 8 pass, matching the four cases in ParseContent. For
            // example, 4 or 9 stops the parse with an "Unimplemented" error.
            if(theHeader.Version > 8 || theHeader.Version < 5)
            {
                Error("Unimplemented envelope version \"" + theHeader.Version + "\".");
                return null;
            }
            
            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Reads and verifies the three magic bytes into theHeader.Magic. It returns false with an
        /// error if the array size or the bytes are wrong.
        /// </summary>
        bool ParseMagic(EnvelopeHeader theHeader)
        {
            // Magic is filled in place, and its preset size decides how many bytes make up the
            // field, the same way Name is sized before it is read in the content parsers. A wrong
            // size is reported as a logic error, not a data error.
            if(theHeader.Magic.Length != "ENV".Length)
            {
                Error("Logic error. Magic size must be " + "ENV".Length);
                return false;
            }

            if (!ParseStringAscii("Magic", theHeader.Magic))
                return false;

            // Checks each byte against "ENV" separately. A stream starting with "ENX", for
            // example, fails here after the three bytes have already been consumed.
            if (theHeader.Magic[0] != "ENV"[0] || theHeader.Magic[1] != "ENV"[1] || theHeader.Magic[2] != "ENV"[2])
            {
                Error("Envelope data must start with \"ENV\"");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads sectors one after another until the stream is exhausted. There is no sector count;
        /// the stream end is the only terminator.
        /// </summary>
        SerialValue ParseSectors(List<EnvelopeSector> theSectors)
        {

            // Used only to label each sector as "[0]", "[1]" and so on.
            uint index = 0;
            while (!IsEndOfStream())
            {
                var sector = new EnvelopeSector();
                // The sector is added before it is parsed, so a sector that fails halfway stays in
                // the list with its partial data.
                theSectors.Add(sector);

                if (!Parse("[" + index + "]", () => ParseSector(sector)))
                    return null;

                ++index;
            }

            return new SerialValueObject(theSectors);
        }

        /// <summary>
        /// Reads one sector header, computes where the sector ends, and dispatches on the sector
        /// type to the matching payload parser, which receives that end offset as its bound.
        /// </summary>
        SerialValue ParseSector(EnvelopeSector theSector)
        {
            theSector.Header = new EnvelopeSectorHeader();
            // The start is captured before the header, because Length counts from the first header
            // byte, so the header bytes are included in it.
            uint sectorStart = GetIndex();
            if (!Parse("Header", () => ParseSectorHeader(theSector.Header)))
            {
                // A header failure is usually a bad Length, so this hint is appended to the error
                // already reported.
                AppendError(" Check Length in Sector Header.");
                return null;
            }

            // With the one-byte type and four-byte length described in ParseSectorHeader, a sector
            // at offset 100 with Length 5 ends at 105, which is right after its header, so it has
            // no payload.
            uint sectorEnd = sectorStart + theSector.Header.Length;

            // No sector content
            if (sectorEnd == GetIndex())
                return new SerialValueObject(theSector);

            // Each case creates only the matching member of the sector, so exactly one payload
            // member is non-null for a sector that has content. The Parse results inside the cases
            // are not checked here; failures surface through the base parser's state and the check
            // below.
            switch (theSector.Header.Type)
            {
                case SectorType.EnvelopeSectorType_Content:
                    theSector.Content = new EnvelopeSectorContent();
                    Parse("Content",
                        () => ParseSectorContent(sectorEnd, theSector.Content));
                    break;

                case SectorType.EnvelopeSectorType_Directory:
                    theSector.Directory = new EnvelopeSectorDirectory();
                    Parse("Directory",
                        () => ParseSectorDirectory(sectorEnd, theSector.Directory));
                    break;

                case SectorType.EnvelopeSectorType_Acl:
                    theSector.Acl = new EnvelopeSectorAcl();
                    Parse("Acl",
                        () => ParseSectorAcl(sectorEnd, theSector.Acl));
                    break;

                case SectorType.EnvelopeSectorType_Snapshot:
                    theSector.Snapshot = new EnvelopeSectorSnapshot();
                    Parse("Snapshot",
                        () => ParseSectorSnapshot(sectorEnd, theSector.Snapshot));
                    break;

                case SectorType.EnvelopeSectorType_ExtendedAttribute:
                    theSector.ExtendedAttributes = new List<EnvelopeSectorExtendedAttribute>();
                    Parse("ExtendedAttributes",
                        () => ParseSectorExtendedAttributes(sectorEnd, theSector.ExtendedAttributes));
                    break;

                case SectorType.EnvelopeSectorType_Symlink:
                    theSector.Symlinks = new List<EnvelopeSectorSymlink>();
                    Parse("Symlinks",
                        () => ParseSymlinks(sectorEnd, theSector.Symlinks));
                    break;

                case SectorType.EnvelopeSectorType_FileExtent:
                    theSector.FileExtents = new List<EnvelopeSectorFileExtent>();
                    Parse("FileExtents",
                        () => ParseSectorFileExtents(sectorEnd, theSector.FileExtents));
                    break;

                default:
                    // An unknown type ends the parse, because without a known layout the cursor
                    // cannot be moved to the next sector.
                    Error("Unsupported sector type: \"" + theSector.Header.Type + "\" (" + (byte)theSector.Header.Type + ").");
                    return null;
            }

            // If a payload parser ran past the sector end while aborting, or the cursor went
            // beyond the stream, the declared Length is the likely cause, so the same hint is
            // added.
            if ((IsAborting() && GetIndex() > sectorEnd) || IsBeyondEndOfStream())
                AppendError(" Check Length in Sector Header.");

            return new SerialValueObject(theSector);
        }

        /// <summary>
        /// Reads the sector type and length, then makes sure the declared sector end fits inside
        /// the stream.
        /// </summary>
        SerialValue ParseSectorHeader(EnvelopeSectorHeader theHeader)
        {
            // Offset of the type byte. It is the base for the end-of-stream check on Length.
            uint sectorStart = GetIndex();

            /*0		A valid sector MUST start with this values. Any other means that the archive file is broken and the archiving process will be stopped and all previously inserted files will be removed*/
            if (!Parse("Type", ref theHeader.Type))
                return null;

            /*1 - 4		It contains the size of the current section.*/
            if (!Parse("Length", ref theHeader.Length))
                return null;

            // Example: a sector at 100 with Length 500 in a 400-byte stream would end at 600.
            // Content sectors are clamped, and every other type is rejected.
            if (sectorStart + theHeader.Length > GetSize())
            {
                // Value length is to large. Try to recover if possible
                if (theHeader.Type != SectorType.EnvelopeSectorType_Content)
                {
                    Error("Sector end (" + (sectorStart + theHeader.Length) + ") exceeds end of stream (" + GetSize() + ").");
                    return null;
                }
                // Truncates Length so the sector ends exactly at the stream end. In the example
                // above, Length becomes 300, which lets the content entries still present be read.
                theHeader.Length = GetSize() - sectorStart;
            }

            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Reads content entries back to back until the cursor reaches theEnd, then requires the
        /// cursor to land exactly on it.
        /// </summary>
        SerialValue ParseSectorContent(uint theEnd, EnvelopeSectorContent theContent)
        {
            var contents = new List<EnvelopeContent>();
            theContent.Contents = contents;

            uint contentIndex = 0;
            while (GetIndex() < theEnd)
            {
                var content = new EnvelopeContent();
                contents.Add(content);

                // Each entry gets theEnd so it can report when its own fields overrun the sector.
                if (!Parse("[" + contentIndex + "]", () => ParseContent(theEnd, content)))
                    return null;

                ++contentIndex;
            }

            // The loop exits as soon as the cursor reaches or passes theEnd, so this catches an
            // entry that overshot the boundary.
            if (GetIndex() != theEnd)
            {
                Error("Contents sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Reads the common content header and then the version-specific body, choosing the layout
        /// from the already parsed envelope version.
        /// </summary>
        SerialValue ParseContent(uint theEnd, EnvelopeContent theContent)
        {
            theContent.Header = new EnvelopeContentHeader();
            Parse("Header",
                () => ParseContentHeader(theContent.Header));
            
            // Parse content depending on envelope version. Asuming already parsed envelope header.
            switch(myEnvelope.Header.Version)
            {
                // Versions 5 to 8 each have their own field layout and their own member on
                // theContent, so only one ContentVn member is set per entry.
                case 5:
                    theContent.ContentV5 = new EnvelopeContentV5();
                    Parse("ContentV5", () => ParseContentV5(theContent.ContentV5));
                    break;
                case 6:
                    theContent.ContentV6 = new EnvelopeContentV6();
                    Parse("ContentV6", () => ParseContentV6(theContent.ContentV6));
                    break;
                case 7:
                    theContent.ContentV7 = new EnvelopeContentV7();
                    Parse("ContentV7", () => ParseContentV7(theContent.ContentV7));
                    break;
                case 8:
                    theContent.ContentV8 = new EnvelopeContentV8();
                    Parse("ContentV8", () => ParseContentV8(theContent.ContentV8));
                    break;
                // ParseHeader already rejects other versions. This branch covers any other value
                // reaching this point.
                default:
                    Error("Cannot parse envelope content. Unsupported envelope version: \"" + myEnvelope.Header.Version + "\"");
                    return null;
            }

            // Only an overrun is an error here. An entry ending before theEnd just lets
            // ParseSectorContent read the next entry.
            if(GetIndex() > theEnd)
            {
                Error("Content's expected end (" + theEnd + ") is exceeded by cursor (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Reads the content id and node type. ParseSymlink later uses the type to decide how to
        /// read a link that refers to this entry.
        /// </summary>
        SerialValue ParseContentHeader(EnvelopeContentHeader theHeader)
        {
            if (!Parse("Id", ref theHeader.Id))
                return null;

            if (!Parse("Type", ref theHeader.Type))
                return null;
            
            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Version 5 layout. The || chain stops at the first field that fails, and the order of the
        /// operands is the byte order in the stream.
        /// </summary>
        SerialValue ParseContentV5(EnvelopeContentV5 theContent)
        {
            if(
            !Parse("Size", ref theContent.Size) ||
            !Parse("UsedSize", ref theContent.UsedSize) ||
            !Parse("CreateDate", ref theContent.CreateDate) ||
            !Parse("CreateDateNano", ref theContent.CreateDateNano) ||
            !Parse("ModifyDate", ref theContent.ModifyDate) ||
            !Parse("ModifyDateNano", ref theContent.ModifyDateNano) ||
            !Parse("Attributes", ref theContent.Attributes) ||
            !Parse("Mode", ref theContent.Mode) ||
            !Parse("OwnerSid", ref theContent.OwnerSid) ||
            !Parse("GroupSid", ref theContent.GroupSid) ||
            !Parse("AclFlags", ref theContent.AclFlags) ||
            !Parse("StorageClusterName", ref theContent.StorageClusterName) ||
            !Parse("NameLength", ref theContent.NameLength))
                return null;

            // NameLength is checked before the array is allocated, so a corrupt length cannot
            // request a huge buffer.
            if (!IsFileNameLengthValid(theContent.NameLength))
                return null;

            theContent.Name = new byte[theContent.NameLength]; // reserve memory for name

            // The name bytes come last, after the counters, even though their length was read
            // earlier.
            if (
            !Parse("SequenceNumber", ref theContent.SequenceNumber) ||
            !Parse("IOPSRead", ref theContent.IOPSRead) ||
            !Parse("IOPSWrite", ref theContent.IOPSWrite) ||
            !Parse("Reserved1", ref theContent.Reserved1) ||
            !Parse("Reserved2", ref theContent.Reserved2) ||
            !ParseStringAscii("Name", theContent.Name))
                return null;

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Version 6 layout. It adds access and scan dates to the version 5 fields and replaces the
        /// IOPS and reserved fields with directory, file and I/O counters.
        /// </summary>
        SerialValue ParseContentV6(EnvelopeContentV6 theContent)
        {
            if (

            !Parse("Size", ref theContent.Size) ||
            !Parse("UsedSize", ref theContent.UsedSize) ||
            !Parse("CreateDate", ref theContent.CreateDate) ||
            !Parse("CreateDateNano", ref theContent.CreateDateNano) ||
            !Parse("ModifyDate", ref theContent.ModifyDate) ||
            !Parse("ModifyDateNano", ref theContent.ModifyDateNano) ||
            !Parse("AccessDate", ref theContent.AccessDate) ||
            !Parse("AccessDateNano", ref theContent.AccessDateNano) ||
            !Parse("ScanDate", ref theContent.ScanDate) ||
            !Parse("ScanDateNano", ref theContent.ScanDateNano) ||
            !Parse("Attributes", ref theContent.Attributes) ||
            !Parse("Mode", ref theContent.Mode) ||
            !Parse("OwnerSid", ref theContent.OwnerSid) ||
            !Parse("GroupSid", ref theContent.GroupSid) ||
            !Parse("AclFlags", ref theContent.AclFlags) ||
            !Parse("StorageClusterName", ref theContent.StorageClusterName) ||
            !Parse("NameLength", ref theContent.NameLength))
                return null;

            // The same name-length limit as in version 5 applies before allocating.
            if (!IsFileNameLengthValid(theContent.NameLength))
                return null;

            theContent.Name = new byte[theContent.NameLength]; // reserve memory for name

            if (
            !Parse("SequenceNumber", ref theContent.SequenceNumber) ||
            !Parse("DirectoryCount", ref theContent.DirectoryCount) ||
            !Parse("FileCount", ref theContent.FileCount) ||
            !Parse("ReadOperations", ref theContent.ReadOperations) ||
            !Parse("WriteOperations", ref theContent.WriteOperations) ||
            !Parse("ReadBytes", ref theContent.ReadBytes) ||
            !Parse("WriteBytes", ref theContent.WriteBytes) ||
            !ParseStringAscii("Name", theContent.Name))
                return null;

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Version 7 layout. It is identical to version 6 except for StorageLocation, which is read
        /// just before the name.
        /// </summary>
        SerialValue ParseContentV7(EnvelopeContentV7 theContent)
        {
            if (

            !Parse("Size", ref theContent.Size) ||
            !Parse("UsedSize", ref theContent.UsedSize) ||
            !Parse("CreateDate", ref theContent.CreateDate) ||
            !Parse("CreateDateNano", ref theContent.CreateDateNano) ||
            !Parse("ModifyDate", ref theContent.ModifyDate) ||
            !Parse("ModifyDateNano", ref theContent.ModifyDateNano) ||
            !Parse("AccessDate", ref theContent.AccessDate) ||
            !Parse("AccessDateNano", ref theContent.AccessDateNano) ||
            !Parse("ScanDate", ref theContent.ScanDate) ||
            !Parse("ScanDateNano", ref theContent.ScanDateNano) ||
            !Parse("Attributes", ref theContent.Attributes) ||
            !Parse("Mode", ref theContent.Mode) ||
            !Parse("OwnerSid", ref theContent.OwnerSid) ||
            !Parse("GroupSid", ref theContent.GroupSid) ||
            !Parse("AclFlags", ref theContent.AclFlags) ||
            !Parse("StorageClusterName", ref theContent.StorageClusterName) ||
            !Parse("NameLength", ref theContent.NameLength))
                return null;

            // The same name-length limit applies before allocating.
            if (!IsFileNameLengthValid(theContent.NameLength))
                return null;

            theContent.Name = new byte[theContent.NameLength]; // reserve memory for name

            if (
            !Parse("SequenceNumber", ref theContent.SequenceNumber) ||
            !Parse("DirectoryCount", ref theContent.DirectoryCount) ||
            !Parse("FileCount", ref theContent.FileCount) ||
            !Parse("ReadOperations", ref theContent.ReadOperations) ||
            !Parse("WriteOperations", ref theContent.WriteOperations) ||
            !Parse("ReadBytes", ref theContent.ReadBytes) ||
            !Parse("WriteBytes", ref theContent.WriteBytes) ||
            !Parse("StorageLocation", theContent.StorageLocation) ||
            !ParseStringAscii("Name", theContent.Name))
                return null;

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Version 8 layout. It adds DiskSize, MetadataDate, NumLink and SnapshotDate, and reads
        /// ScanDateProcessed where the earlier versions read ScanDateNano.
        /// </summary>
        SerialValue ParseContentV8(EnvelopeContentV8 theContent)
        {
            if (

            !Parse("Size", ref theContent.Size) ||
            !Parse("UsedSize", ref theContent.UsedSize) ||
            !Parse("DiskSize", ref theContent.DiskSize) ||
            !Parse("CreateDate", ref theContent.CreateDate) ||
            !Parse("CreateDateNano", ref theContent.CreateDateNano) ||
            !Parse("ModifyDate", ref theContent.ModifyDate) ||
            !Parse("ModifyDateNano", ref theContent.ModifyDateNano) ||
            !Parse("MetadataDate", ref theContent.MetadataDate) ||
            !Parse("MetadataDateNano", ref theContent.MetadataDateNano) ||
            !Parse("AccessDate", ref theContent.AccessDate) ||
            !Parse("AccessDateNano", ref theContent.AccessDateNano) ||
            !Parse("ScanDate", ref theContent.ScanDate) ||
            !Parse("ScanDateProcessed", ref theContent.ScanDateProcessed) ||
            !Parse("SnapshotDate", ref theContent.SnapshotDate) ||
            !Parse("Attributes", ref theContent.Attributes) ||
            !Parse("Mode", ref theContent.Mode) ||
            !Parse("NumLink", ref theContent.NumLink) ||
            !Parse("OwnerSid", ref theContent.OwnerSid) ||
            !Parse("GroupSid", ref theContent.GroupSid) ||
            !Parse("AclFlags", ref theContent.AclFlags) ||
            !Parse("StorageClusterName", ref theContent.StorageClusterName) ||
            !Parse("NameLength", ref theContent.NameLength))
                return null;

            // The same name-length limit applies before allocating.
            if (!IsFileNameLengthValid(theContent.NameLength))
                return null;

            theContent.Name = new byte[theContent.NameLength]; // reserve memory for name

            if (
            !Parse("SequenceNumber", ref theContent.SequenceNumber) ||
            !Parse("DirectoryCount", ref theContent.DirectoryCount) ||
            !Parse("FileCount", ref theContent.FileCount) ||
            !Parse("ReadOperations", ref theContent.ReadOperations) ||
            !Parse("WriteOperations", ref theContent.WriteOperations) ||
            !Parse("ReadBytes", ref theContent.ReadBytes) ||
            !Parse("WriteBytes", ref theContent.WriteBytes) ||
            !Parse("StorageLocation", theContent.StorageLocation) ||
            !ParseStringAscii("Name", theContent.Name))
                return null;

            return new SerialValueObject(theContent);
        }

        /// <summary>
        /// Reads ACL entries until the sector end and then requires the cursor to be exactly on it,
        /// the same pattern used for content sectors.
        /// </summary>
        SerialValue ParseSectorAcl(uint theEnd, EnvelopeSectorAcl theAcl)
        {
            theAcl.Acls = new List<EnvelopeAcl>();

            uint aclIndex = 0;
            while (GetIndex() < theEnd)
            {
                var acl = new EnvelopeAcl();
                theAcl.Acls.Add(acl);

                if (!Parse("[" + aclIndex + "]", () => ParseAcl(theEnd, acl)))
                    return null;

                ++aclIndex;
            }

            if (GetIndex() != theEnd)
            {
                Error("Acls sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theAcl);
        }

        /// <summary>
        /// Reads an ACL header and then exactly AceCount ACEs, all bounded by the sector end.
        /// </summary>
        SerialValue ParseAcl(uint theEnd, EnvelopeAcl theAcl)
        {
            theAcl.Header = new EnvelopeAclHeader();

            if (!Parse("Header", () => ParseAclHeader(theAcl.Header)))
                return null;

            // Every ACE takes at least one byte, so a count larger than the bytes left in the
            // sector cannot be valid. For example, with 10 bytes left, an AceCount of 50 is
            // rejected before 50 list entries are created.
            if (!IsWithinRemaining("Ace count", (ulong)theAcl.Header.AceCount, theEnd))
                return null;

            // The list is pre-sized with empty ACEs, and ParseAces fills them in order.
            theAcl.Aces = new List<EnvelopeAce>();
            for (uint i = 0; i < theAcl.Header.AceCount; ++i)
                theAcl.Aces.Add(new EnvelopeAce());

            if (!Parse("Aces", () => ParseAces(theEnd, theAcl.Aces)))
                return null;

            return new SerialValueObject(theAcl);
        }

        SerialValue ParseAclHeader(EnvelopeAclHeader theHeader)
        {
            if (!Parse("Index", ref theHeader.Index))
                return null;

            if (!Parse("AceCount", ref theHeader.AceCount))
                return null;

            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Fills the pre-created ACEs in order and checks before each one that the cursor is still
        /// inside the sector.
        /// </summary>
        SerialValue ParseAces(uint theEnd, List<EnvelopeAce> theAces)
        {
            uint index = 0;
            foreach (var ace in theAces)
            {
                // Stops when the data runs out before the declared count is reached. With 3 ACEs
                // declared but the cursor at theEnd after 2, the third one is reported as an
                // overrun.
                if(GetIndex() >= theEnd)
                {
                    Error("Aces' expected end (" + theEnd + ") is exceeded by cursor (" + GetIndex() + ").");
                    return null;
                }

                if(!Parse("[" + index + "]", () => ParseAce(ace)))
                {
                    return null;
                }
                ++index;
            }

            return new SerialValueObject(theAces);
        }

        /// <summary>
        /// Reads the ACE size field and then the fixed GatewayAce fields that follow it.
        /// </summary>
        SerialValue ParseAce(EnvelopeAce theAce)
        {
            theAce.Ace = new GatewayAce();

            if (!Parse("AceSize", ref theAce.AceSize))
                return null;

            if (!Parse("Ace", () => ParseGatewayAce(theAce.Ace)))
                return null;

            return new SerialValueObject(theAce);
        }

        /// <summary>
        /// Field order is type, flags, access mask and SID. Each one must succeed before the next
        /// is read.
        /// </summary>
        SerialValue ParseGatewayAce(GatewayAce theAce)
        {
            if(!Parse("Type", ref theAce.Type))
                return null;
            if (!Parse("Flags", ref theAce.Flags))
                return null;
            if (!Parse("AccessMask", ref theAce.AccessMask))
                return null;
            if (!Parse("Sid", ref theAce.Sid))
                return null;

            return new SerialValueObject(theAce);
        }

        /// <summary>
        /// A directory sector has a fixed layout of four fields, so its declared length must match
        /// them exactly.
        /// </summary>
        SerialValue ParseSectorDirectory(uint theEnd, EnvelopeSectorDirectory theDirectory)
        {
            if (!Parse("SequenceNumberContent", ref theDirectory.SequenceNumberContent))
                return null;

            if (!Parse("Reserved1", ref theDirectory.Reserved1))
                return null;

            if (!Parse("Reserved2", ref theDirectory.Reserved2))
                return null;

            if (!Parse("Reserved3", ref theDirectory.Reserved3))
                return null;

            // Any difference between the cursor and theEnd means the sector Length does not fit
            // this fixed layout.
            if(GetIndex() != theEnd)
            {
                Error("Directory sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }
            
            return new SerialValueObject(theDirectory);
        }

        /// <summary>
        /// Reads fixed-size snapshot records until the sector end and then requires an exact
        /// finish.
        /// </summary>
        SerialValue ParseSectorSnapshot(uint theEnd, EnvelopeSectorSnapshot theSnapshot)
        {
            theSnapshot.Snapshots = new List<EnvelopeSnapshot>();

            uint index = 0;
            while (GetIndex() < theEnd)
            {
                var snapshot = new EnvelopeSnapshot();
                theSnapshot.Snapshots.Add(snapshot);

                if (!Parse("[" + index + "]", () => ParseSnapshot(snapshot)))
                    return null;

                ++index;
            }

            if (GetIndex() != theEnd)
            {
                Error("Snapshots sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theSnapshot);
        }

        /// <summary>
        /// Snapshot records carry no length of their own, so the only bound is the loop condition
        /// in ParseSectorSnapshot.
        /// </summary>
        SerialValue ParseSnapshot(EnvelopeSnapshot theSnapshot)
        {
            if (
            !Parse("PolicyId", ref theSnapshot.PolicyId) ||
            !Parse("Type", ref theSnapshot.Type) ||
            !Parse("SnapshotDate", ref theSnapshot.SnapshotDate) ||
            !Parse("SnapshotExpireDate", ref theSnapshot.SnapshotExpireDate) ||
            !Parse("SeqNumber", ref theSnapshot.SeqNumber))
                return null;
            
            return new SerialValueObject(theSnapshot);
        }

        /// <summary>
        /// Reads extended-attribute groups until the sector end. Each group has its own header and
        /// count.
        /// </summary>
        SerialValue ParseSectorExtendedAttributes(uint theEnd, List<EnvelopeSectorExtendedAttribute> theAttributes)
        {
            uint index = 0;
            while (GetIndex() < theEnd)
            {
                var attribute = new EnvelopeSectorExtendedAttribute();
                theAttributes.Add(attribute);

                if (!Parse("[" + index + "]", () => ParseSectorExtendedAttribute(theEnd, attribute)))
                    return null;

                ++index;
            }

            if (GetIndex() != theEnd)
            {
                Error("Extended attributes sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theAttributes);
        }

        /// <summary>
        /// Reads a group header, checks its count against the bytes left in the sector, and then
        /// parses that many attributes.
        /// </summary>
        SerialValue ParseSectorExtendedAttribute(uint theEnd, EnvelopeSectorExtendedAttribute theAttribute)
        {
            theAttribute.Header = new EnvelopeSectorExtendedAttributeHeader();

            if (!Parse("Header", () => ParseExtendedAttributesHeader(theAttribute.Header)))
                return null;

            // As with ACEs, each attribute needs at least one byte, so a count above the remaining
            // sector bytes is rejected before the list is built.
            if (!IsWithinRemaining("Extended attributes count", (ulong)theAttribute.Header.Count, theEnd))
                return null;

            theAttribute.Attributes = new List<EnvelopeExtendedAttribute>();
            for (uint i = 0; i < theAttribute.Header.Count; ++i)
                theAttribute.Attributes.Add(new EnvelopeExtendedAttribute());

            if (!Parse("Attributes", () => ParseExtendedAttributes(theEnd, theAttribute.Attributes)))
                return null;

            return new SerialValueObject(theAttribute);
        }

        /// <summary>
        /// The Parse results are not checked here. A failed read is visible only through the base
        /// parser's state.
        /// </summary>
        SerialValue ParseExtendedAttributesHeader(EnvelopeSectorExtendedAttributeHeader theHeader)
        {
            Parse("Index", ref theHeader.Index);
            Parse("Count", ref theHeader.Count);

            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Parses each pre-created attribute in order and checks that the cursor is still inside
        /// the sector before each one.
        /// </summary>
        SerialValue ParseExtendedAttributes(uint theEnd, List<EnvelopeExtendedAttribute> theAttributes)
        {
            for (int index = 0; index < theAttributes.Count(); ++index)
            {
                if (GetIndex() >= theEnd)
                {
                    Error("Extended attributes' expected end (" + theEnd + ") is exceeded by cursor (" + GetIndex() + ").");
                    return null;
                }
                if (!Parse("[" + index + "]", () => ParseExtendedAttribute(theAttributes[index])))
                    return null;
            }

            return new SerialValueObject(theAttributes);
        }

        /// <summary>
        /// Reads the tag and the two lengths, then the name and value bytes they describe.
        /// </summary>
        SerialValue ParseExtendedAttribute(EnvelopeExtendedAttribute theAttribute)
        {
            if (!Parse("Tag", ref theAttribute.Tag))
                return null;
            if (!Parse("NameLength", ref theAttribute.NameLength))
                return null;
            if (!Parse("ValueLength", ref theAttribute.ValueLength))
                return null;

            // The lengths are added as ulong so the sum of two large 32-bit values cannot wrap
            // around. The bound here is the end of the stream, not the sector end. For example, at
            // cursor 90 in a 100-byte stream, NameLength 4 plus ValueLength 8 gives 12, which
            // exceeds 10 and is rejected.
            if (!IsWithinRemaining("Extended attribute name and value length", (ulong)theAttribute.NameLength + (ulong)theAttribute.ValueLength, GetSize()))
                return null;
            
            // Both buffers are sized from the checked lengths, and the following reads fill them
            // in place.
            theAttribute.Name = new byte[theAttribute.NameLength];
            theAttribute.Value = new byte[theAttribute.ValueLength];

            ParseStringAscii("Name", theAttribute.Name);
            Parse("Value", theAttribute.Value);

            return new SerialValueObject(theAttribute);
        }

        /// <summary>
        /// Reads symlink records until the sector end and then requires an exact finish.
        /// </summary>
        SerialValue ParseSymlinks(uint theEnd, List<EnvelopeSectorSymlink> theSymlinks)
        {
            uint index = 0;
            while (GetIndex() < theEnd)
            {
                var link = new EnvelopeSectorSymlink();
                theSymlinks.Add(link);

                if (!Parse("[" + index + "]", () => ParseSymlink(link)))
                    return null;

                ++index;
            }

            if (GetIndex() != theEnd)
            {
                Error("Symlinks sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theSymlinks);
        }

        /// <summary>
        /// Reads a link record whose layout depends on the node type of the content entry it refers
        /// to.
        /// </summary>
        SerialValue ParseSymlink(EnvelopeSectorSymlink theSymlink)
        {
            theSymlink.Header = new EnvelopeSymlinkHeader();

            if (!Parse("Header", () => ParseSymlinkHeader(theSymlink.Header)))
                return null;

            // The lookup runs against the tree built so far, so the referenced content entry must
            // appear in an earlier sector of the stream.
            var content = myEnvelope.GetContent(theSymlink.Header.Index);
            if(content == null)
            {
                Error("Content with index \"" + theSymlink.Header.Index + "\" referenced by symlink does not exist.");
                return null;
            }

            // TargetLength is read for both link kinds. It is used only for symbolic links.
            if (!Parse("TargetLength", ref theSymlink.TargetLength))
                return null;

            switch (content.Header.Type)
            {
                // A symbolic link stores a path of TargetLength bytes, checked against the bytes
                // left in the stream before allocation.
                case NodeType.NodeType_SymLink:
                    if (!IsWithinRemaining("Symlink target length", (ulong)theSymlink.TargetLength, GetSize()))
                        return null;
                    theSymlink.TargetPath = new byte[theSymlink.TargetLength];
                    ParseStringAscii("TargetPath", theSymlink.TargetPath);
                    break;
                // A hard link stores the target id instead of a path.
                case NodeType.NodeType_Link:
                    Parse("TargetId", ref theSymlink.TargetId);
                    break;
                // Any other node type makes the record layout unknown, so parsing stops.
                default:
                    Error("Symlink is referencing content with unexpected node type \"" + content.Header.Type + "\" (" + (byte)content.Header.Type + ").");
                    return null;
            }

            return new SerialValueObject(theSymlink);
        }

        /// <summary>
        /// The symlink header holds only the index of the content entry it refers to. The Parse
        /// result is not checked here.
        /// </summary>
        SerialValue ParseSymlinkHeader(EnvelopeSymlinkHeader theHeader)
        {
            Parse("Index", ref theHeader.Index);
            
            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Reads file-extent groups until the sector end and then requires an exact finish.
        /// </summary>
        SerialValue ParseSectorFileExtents(uint theEnd, List<EnvelopeSectorFileExtent> theExtents)
        {
            uint index = 0;
            while (GetIndex() < theEnd)
            {
                var extent = new EnvelopeSectorFileExtent();
                theExtents.Add(extent);

                if (!Parse("[" + index + "]",
                    () => ParseSectorFileExtent(theEnd, extent)))
                    return null;

                ++index;
            }

            if (GetIndex() != theEnd)
            {
                Error("File extents sector's expected end (" + theEnd + ") is not the same as actual end (" + GetIndex() + ").");
                return null;
            }

            return new SerialValueObject(theExtents);
        }

        /// <summary>
        /// Reads a group header and then Count extents bounded by the sector end.
        /// </summary>
        SerialValue ParseSectorFileExtent(uint theEnd, EnvelopeSectorFileExtent theExtent)
        {
            theExtent.Header = new EnvelopeFileExtentHeader();

            if (!Parse("Header", () => ParseFileExtentHeader(theExtent.Header)))
                return null;

            // Counts above 70368 are rejected before any extent objects are created.
            if(theExtent.Header.Count > 70368)
            {
                Error("File extents header count (" + theExtent.Header.Count + ") is too large.");
                return null;
            }

            theExtent.FileExtents = new List<EnvelopeFileExtent>();
            if (!Parse("FileExtents", () => ParseFileExtents(theEnd, theExtent.FileExtents, theExtent.Header.Count)))
                return null;

            return new SerialValueObject(theExtent);
        }

        /// <summary>
        /// The header reads its Index and Count fields. The Parse results are not checked here.
        /// </summary>
        SerialValue ParseFileExtentHeader(EnvelopeFileExtentHeader theHeader)
        {
            Parse("Index", ref theHeader.Index);
            Parse("Count", ref theHeader.Count);

            return new SerialValueObject(theHeader);
        }

        /// <summary>
        /// Adds each extent before checking the cursor, so on an overrun the list ends with one
        /// entry that was never filled.
        /// </summary>
        SerialValue ParseFileExtents(uint theEnd, List<EnvelopeFileExtent> theExtents, uint theCount)
        {
            for (int i = 0; i < theCount; ++i)
            {
                var extent = new EnvelopeFileExtent();
                theExtents.Add(extent);

                if (GetIndex() >= theEnd)
                {
                    Error("File extents' expected end (" + theEnd + ") is exceeded by cursor (" + GetIndex() + ").");
                    return null;
                }

                if (!Parse("[" + i + "]",
                    () => ParseFileExtent(extent)))
                    return null;
            }

            return new SerialValueObject(theExtents);
        }

        /// <summary>
        /// Reads the three extent fields in order. The Parse results are not checked here.
        /// </summary>
        SerialValue ParseFileExtent(EnvelopeFileExtent theExtent)
        {
            Parse("ObjectId", ref theExtent.ObjectId);
            Parse("Offset", ref theExtent.Offset);
            Parse("Size", ref theExtent.Size);

            return new SerialValueObject(theExtent);
        }

        /// <summary>
        /// The current value is boxed as Enum for the base parser, which returns null on failure or
        /// the read value, cast back to SectorType here. On failure theOutput keeps its old value.
        /// </summary>
        bool Parse(string theName, ref SectorType theOutput)
        {
            Enum value = Parse(theName, (Enum)theOutput);
            if (value == null)
                return false;
            theOutput = (SectorType)value;
            return true;
        }

        /// <summary>
        /// Same wrapper as above, for NodeType.
        /// </summary>
        bool Parse(string theName, ref NodeType theOutput)
        {
            Enum value = Parse(theName, (Enum)theOutput);
            if (value == null)
                return false;
            theOutput = (NodeType)value;
            return true;
        }

        /// <summary>
        /// Same wrapper as above, for ExtendedAttributeType.
        /// </summary>
        bool Parse(string theName, ref ExtendedAttributeType theOutput)
        {
            Enum value = Parse(theName, (Enum)theOutput);
            if (value == null)
                return false;
            theOutput = (ExtendedAttributeType)value;
            return true;
        }

        /// <summary>
        /// Checks that theValue bytes or items fit between the cursor and theEnd. It reports an
        /// error and returns false otherwise.
        /// </summary>
        bool IsWithinRemaining(string theWhat, ulong theValue, uint theEnd)
        {
            // A cursor already at or past theEnd counts as 0 remaining instead of underflowing the
            // uint subtraction. For example, cursor 90 and theEnd 100 give 10, and cursor 105
            // gives 0.
            ulong remaining = GetIndex() < theEnd ? (ulong)(theEnd - GetIndex()) : 0;
            if (theValue > remaining)
            {
                Error(theWhat + " (" + theValue + ") exceeds remaining data (" + remaining + ").");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Caps the name buffer size before allocation. The limit works out to 255 * 4 + 4 = 1024
        /// bytes, so 1024 passes and 1025 is rejected.
        /// </summary>
        bool IsFileNameLengthValid(uint theLength)
        {
            if(theLength > 255 * 4 + 4) // Max length name, might be 255 utf8 characters and 4 bytes for '\0' at the end
            {
                Error("Content name length (" + theLength + ") exceeds maximum allowed (" + (255 * 4 + 4) + ").");
                return false;
            }
            return true;
        }
    }
}
