/*
 * Checks a parsed envelope for consistency problems and collects each one as a message tied to a
 * model object and a member name. Validate runs the whole-envelope checks on storage cluster names
 * and sector types, recursive walks of the parse tree for GUIDs, enums and values that failed to
 * deserialize, and item checks per sector, all appending through AddEntry to one shared list. The
 * entries are then sorted by the input offset of the parse node they refer to. That node is found
 * by mapping each tree value's object back to its node and then stepping to the child named by the
 * entry's member. A GUID passes only if rebuilding it from two numbers read out of its bytes, plus
 * an XOR-folded check value, gives the same bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    public class EnvelopeValidator
    {
        /// <summary>
        /// One finding: a message, optionally the model object it concerns, and the name of that
        /// object's member. SortEntries uses the object and the member to place the finding in the
        /// input.
        /// </summary>
        public class Entry
        {
            public Entry(string theMessage, object theObject = null, string theMember = null)
            {
                Message = theMessage;
                Object = theObject;
                MemberName = theMember;
            }

            public string Message;
            public object Object;
            public string MemberName;
        }

        /// <summary>
        /// Checks attach findings to model objects such as headers, content records and extents.
        /// SortEntries can place such a finding only when the same object is also the value object
        /// of some node in this tree.
        /// </summary>
        private ParseNode myParseTree;
        private Envelope myEnvelope;
        /// <summary>
        /// Holds findings in the order the checks add them until SortEntries reorders them;
        /// GetEntries returns this list itself, not a copy.
        /// </summary>
        private List<Entry> myEntries;

        public EnvelopeValidator(ParseNode theParseTree, Envelope theEnvelope)
        {
            myParseTree = theParseTree;
            myEnvelope = theEnvelope;
            myEntries = new List<Entry>();
        }

        /// <summary>
        /// Builds a validator, runs every check once and returns it, so the caller reads the
        /// findings through GetEntries.
        /// </summary>
        public static EnvelopeValidator Validate(ParseNode theParseTree, Envelope theEnvelope)
        {
            var envelopeValidator = new EnvelopeValidator(theParseTree, theEnvelope);
            envelopeValidator.Validate();
            return envelopeValidator;
        }

        public List<Entry> GetEntries()
        {
            return myEntries;
        }

        /// <summary>
        /// Runs the checks in a fixed order and sorts last. An exception stops the remaining checks
        /// and skips the sort, and is recorded as a final entry, so entries gathered before it stay
        /// in insertion order.
        /// </summary>
        public void Validate()
        {
            try
            {
                ValidateStorageClusterNames();
                ValidateSectorTypes();
                ValidateGuids(myParseTree);
                ValidateEnums(myParseTree);
                foreach (EnvelopeSector sector in myEnvelope.Sectors)
                    Validate(sector);
                Validate(myParseTree);
                SortEntries();
            }
            catch (Exception ex)
            {
                AddEntry("Validation failed: " + ex);
            }
        }

        /// <summary>
        /// Walks the whole tree depth-first and reports enum values for which Enum.IsDefined is
        /// false; for a flags enum that includes combinations of named flags. The entry goes to the
        /// parent's object when the parent has a value, otherwise to null, which SortEntries puts
        /// last.
        /// </summary>
        private void ValidateEnums(ParseNode theNode)
        {
            if (theNode.GetValue() != null && theNode.GetValue().IsValid())
            {
                Enum enumVal = theNode.GetValue().GetObject() as Enum;
                if (enumVal != null)
                {
                    if (!Enum.IsDefined(enumVal.GetType(), enumVal))
                    {
                        Object obj = null;
                        if (theNode.GetParent() != null && theNode.GetParent().GetValue() != null)
                            obj = theNode.GetParent().GetValue().GetObject();
                        AddEntry("Invalid enum value.", obj, theNode.GetName());
                    }
                }
            }
            foreach (ParseNode child in theNode.GetChildren())
                ValidateEnums(child);
        }

        /// <summary>
        /// Maps the object of each valid value in the tree to its node, using the objects' own
        /// equality; if two nodes share an object, the later one in pre-order wins.
        /// </summary>
        private void MapObjectsToParseNodes(ParseNode theNode, Dictionary<Object, ParseNode> theMap)
        {
            if (theNode.GetValue() != null && theNode.GetValue().IsValid())
                theMap[theNode.GetValue().GetObject()] = theNode;
            foreach (ParseNode child in theNode.GetChildren())
                MapObjectsToParseNodes(child, theMap);
        }

        /// <summary>
        /// Orders findings by input position. Each entry's object is looked up in the map, then the
        /// search steps to the child whose name equals the entry's member, keeping the object's
        /// node when no child matches. List.Sort is not stable, so entries with equal keys may
        /// change order.
        /// </summary>
        private void SortEntries()
        {
            var objectToParseNode = new Dictionary<Object, ParseNode>();
            MapObjectsToParseNodes(myParseTree, objectToParseNode);

            myEntries.Sort((Entry theLhs, Entry theRhs) =>
            {
                ParseNode lhsNode = null;
                ParseNode rhsNode = null;
                if (theLhs.Object != null)
                    objectToParseNode.TryGetValue(theLhs.Object, out lhsNode);
                if (theRhs.Object != null)
                    objectToParseNode.TryGetValue(theRhs.Object, out rhsNode);

                if (lhsNode != null)
                {
                    foreach (var child in lhsNode.GetChildren())
                    {
                        if (child.GetName().Equals(theLhs.MemberName))
                        {
                            lhsNode = child;
                            break;
                        }
                    }
                }
                if (rhsNode != null)
                {
                    foreach (var child in rhsNode.GetChildren())
                    {
                        if (child.GetName().Equals(theRhs.MemberName))
                        {
                            rhsNode = child;
                            break;
                        }
                    }
                }
                // Entries whose object is null or not found in the tree sort after every entry
                // that was located.
                if (lhsNode == null)
                    return 1;
                if (rhsNode == null)
                    return -1;

                // The unsigned difference wraps and the int cast turns it back into a signed one:
                // starts 4 and 10 give 4294967290, which casts to -6, so the left entry comes
                // first.
                return (int)(lhsNode.GetStart() - rhsNode.GetStart());
            });
        }

        /// <summary>
        /// Walks the tree depth-first and checks each valid GUID value with Validate(Guid). A GUID
        /// that fails the round trip is reported against the parent's object and this node's name.
        /// </summary>
        private void ValidateGuids(ParseNode theNode)
        {
            if (theNode.GetValue() != null && theNode.GetValue().IsValid())
            {
                SerialValueGuid guid = theNode.GetValue() as SerialValueGuid;
                if (guid != null)
                {
                    if (!Validate(guid.GetData()))
                    {
                        Object obj = null;
                        if (theNode.GetParent().GetValue() != null)
                            obj = theNode.GetParent().GetValue().GetObject();
                        AddEntry("Invalid GUID.", obj, theNode.GetName());
                    }
                }
            }
            foreach (ParseNode child in theNode.GetChildren())
                ValidateGuids(child);
        }

        /// <summary>
        /// Requires every content record in the envelope to carry the same storage cluster name.
        /// The first V5, V6, V7 or V8 record found, in sector order, sets the reference, and
        /// records with none of the four are skipped. With names 7, 7, 9, only the third record
        /// gets an entry.
        /// </summary>
        private void ValidateStorageClusterNames()
        {
            bool hasTemplate = false;
            uint temp = 0;
            foreach (EnvelopeSector sector in myEnvelope.Sectors)
            {
                if (sector.Content != null)
                {
                    foreach (EnvelopeContent cont in sector.Content.Contents)
                    {
                        uint cluster;
                        Object obj = null;
                        string memberName = null;
                        if (cont.ContentV5 != null)
                        {
                            cluster = cont.ContentV5.StorageClusterName;
                            obj = cont.ContentV5;
                            memberName = "StorageClusterName";
                        }
                        else if (cont.ContentV6 != null)
                        {
                            cluster = cont.ContentV6.StorageClusterName;
                            obj = cont.ContentV6;
                            memberName = "StorageClusterName";
                        }
                        else if (cont.ContentV7 != null)
                        {
                            cluster = cont.ContentV7.StorageClusterName;
                            obj = cont.ContentV7;
                            memberName = "StorageClusterName";
                        }
                        else if (cont.ContentV8 != null)
                        {
                            cluster = cont.ContentV8.StorageClusterName;
                            obj = cont.ContentV8;
                            memberName = "StorageClusterName";
                        }
                        else
                            continue;
                        if (!hasTemplate)
                        {
                            temp = cluster;
                            hasTemplate = true;
                        }
                        if (temp != cluster)
                            AddEntry("Inconsistent storage cluster name.", obj, memberName);
                    }
                }
            }
        }

        /// <summary>
        /// Flags a header type of zero, and for each listed type flags a sector whose matching
        /// payload field is null. Both snapshot types expect the Snapshot field, and types outside
        /// the listed cases pass unchecked.
        /// </summary>
        private void ValidateSectorTypes()
        {
            foreach (EnvelopeSector sector in myEnvelope.Sectors)
            {
                // The type is compared as a byte so that zero is caught whether or not the enum
                // names it.
                if ((byte)sector.Header.Type == 0)
                    AddEntry("Invalid sector type '" + sector.Header.Type.ToString() + "'", sector.Header, "Type");
                else
                {
                    bool hasContent = false;
                    switch (sector.Header.Type)
                    {
                        case SectorType.EnvelopeSectorType_Content:
                            hasContent = sector.Content != null;
                            break;
                        case SectorType.EnvelopeSectorType_ExtendedAttribute:
                            hasContent = sector.ExtendedAttributes != null;
                            break;
                        case SectorType.EnvelopeSectorType_Symlink:
                            hasContent = sector.Symlinks != null;
                            break;
                        case SectorType.EnvelopeSectorType_Snapshot_Old:
                            hasContent = sector.Snapshot != null;
                            break;
                        case SectorType.EnvelopeSectorType_FileExtent:
                            hasContent = sector.FileExtents != null;
                            break;
                        case SectorType.EnvelopeSectorType_Acl:
                            hasContent = sector.Acl != null;
                            break;
                        case SectorType.EnvelopeSectorType_Snapshot:
                            hasContent = sector.Snapshot != null;
                            break;
                        case SectorType.EnvelopeSectorType_Directory:
                            hasContent = sector.Directory != null;
                            break;
                        default:
                            hasContent = true;
                            break;
                    }
                    if (!hasContent)
                        AddEntry("Sector type does not match data.", sector.Header, "Type");
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first and reports every node whose value exists but is not valid,
        /// giving the value's type name and its error text. Nodes without a value are passed over,
        /// but their children are still visited.
        /// </summary>
        private void Validate(ParseNode theNode)
        {
            if (theNode.GetValue() != null && !theNode.GetValue().IsValid())
            {
                String error = theNode.GetValue().GetType() + " error: '" + theNode.GetValue().GetError() + "'";
                Object obj = null;
                if (theNode.GetParent().GetValue() != null)
                    obj = theNode.GetParent().GetValue().GetObject();
                String memberName = theNode.GetName();
                AddEntry(error, obj, memberName);
            }
            foreach (ParseNode node in theNode.GetChildren())
                Validate(node);
        }

        private void AddEntry(string theMessage, Object theObject = null, string theMember = null)
        {
            myEntries.Add(new Entry(theMessage, theObject, theMember));
        }

        /// <summary>
        /// Dispatches item checks by header type. A type whose payload is null is skipped here,
        /// since ValidateSectorTypes already reports it. Extended attribute, old snapshot, ACL and
        /// unknown sectors get no item checks.
        /// </summary>
        private void Validate(EnvelopeSector theSector)
        {
            switch (theSector.Header.Type)
            {
                case SectorType.EnvelopeSectorType_Content:
                    if (theSector.Content != null)
                        foreach (EnvelopeContent entry in theSector.Content.Contents)
                            Validate(entry);
                    break;
                case SectorType.EnvelopeSectorType_Snapshot:
                    if (theSector.Snapshot != null)
                        foreach (EnvelopeSnapshot snapshot in theSector.Snapshot.Snapshots)
                            Validate(snapshot);
                    break;
                case SectorType.EnvelopeSectorType_Symlink:
                    if (theSector.Symlinks != null)
                        foreach (EnvelopeSectorSymlink symlink in theSector.Symlinks)
                            Validate(symlink);
                    break;
                case SectorType.EnvelopeSectorType_FileExtent:
                    if (theSector.FileExtents != null)
                        foreach (EnvelopeSectorFileExtent sector in theSector.FileExtents)
                            Validate(sector);
                    break;
                case SectorType.EnvelopeSectorType_ExtendedAttribute:
                case SectorType.EnvelopeSectorType_Snapshot_Old:
                case SectorType.EnvelopeSectorType_Acl:
                default:
                    break;
            }
        }

        private void Validate(EnvelopeContent theContent)
        {
            Validate(theContent.Header.Id);
        }

        private void Validate(EnvelopeSnapshot theSnap)
        {
            Validate(theSnap.PolicyId);
        }

        /// <summary>
        /// A symlink's index must resolve to content of node type SymLink or Link, and for Link the
        /// target id is checked as well. Any other node type is reported on the content header with
        /// both its name and its byte value.
        /// </summary>
        private void Validate(EnvelopeSectorSymlink theLink)
        {
            EnvelopeContent cont = myEnvelope.GetContent(theLink.Header.Index);
            // A null from GetContent is reported as an invalid index on the symlink's header.
            if (cont == null)
                AddEntry(String.Format("Symlink points to invalid content index '{0}'", theLink.Header.Index), theLink.Header, "Index");
            else
            {
                switch (cont.Header.Type)
                {
                    case NodeType.NodeType_SymLink:
                        break;
                    case NodeType.NodeType_Link:
                        Validate(theLink.TargetId);
                        break;
                    default:
                        AddEntry(String.Format("Symlink is referencing content with unexpected node type \"{0}\" ({1}).", cont.Header.Type.ToString(), ((byte)cont.Header.Type).ToString()), cont.Header, "Type");
                        break;
                }
            }
        }

        /// <summary>
        /// Reports each extent larger than 1 GiB (1024 * 1024 * 1024 = 1073741824 bytes); a sector
        /// without an extent list adds nothing.
        /// </summary>
        private void Validate(EnvelopeSectorFileExtent theSector)
        {
            if (theSector.FileExtents == null)
                return;
            foreach (EnvelopeFileExtent extent in theSector.FileExtents)
                if (extent.Size > 1024 * 1024 * 1024)
                    AddEntry("Extent size larger than 1073741824", extent, "Size");
        }

        /// <summary>
        /// Round-trip check: the GUID's 16 bytes go into a 20-byte buffer whose last 4 bytes are
        /// zero, RecreateGuid rebuilds it from the fields it reads, and all 20 bytes must match.
        /// ToByteArray stores the first three GUID fields little-endian, so the byte positions
        /// follow that layout, not the printed text form.
        /// </summary>
        private bool Validate(Guid theGuid)
        {
            var guidData = new byte[20];
            for (int i = 0; i < guidData.Length; ++i)
                guidData[i] = 0;
            Array.Copy(theGuid.ToByteArray(), 0, guidData, 0, 16);
            return guidData.SequenceEqual(RecreateGuid(guidData));
        }

        /// <summary>
        /// Rebuilds a GUID from the inode and fsid numbers read out of theGuid. Inode nibbles go
        /// into bytes 0 to 9, fsid into bytes 10 to 15 and the low nibble of byte 9, and then an
        /// 8-bit check value goes into the low nibble of byte 3 and the high nibble of byte 2. The
        /// result has 20 bytes so that it compares directly with the buffer from Validate(Guid).
        /// </summary>
        private byte[] RecreateGuid(byte[] theGuid)
        {
            ulong inodeNum = GetINodeNum(theGuid);
            ulong fsid = GetFsId(theGuid);

            var data = new byte[16];
            for (int i = 8; i < data.Length; ++i)
                data[i] = 0;

            // The low nibble of byte 3 and the high nibble of byte 2 stay zero here so that the
            // check value can be ORed in below.
            data[3] = (byte)((inodeNum << 4) & 0xf0);
            data[2] = (byte)((inodeNum >> 4) & 0xf); //from inode
            data[1] = (byte)(((inodeNum >> 4) & 0xf0) | ((inodeNum >> 12) & 0xf)); //from inode
            data[0] = (byte)(((inodeNum >> 12) & 0xf0) | ((inodeNum >> 20) & 0xf)); //from inode
            data[5] = (byte)(((inodeNum >> 20) & 0xf0) | ((inodeNum >> 28) & 0xf)); //from inode
            data[4] = (byte)(((inodeNum >> 28) & 0xf0) | ((inodeNum >> 36) & 0xf)); //from inode
            data[7] = (byte)((inodeNum >> 40) & 0xf);
            data[6] = (byte)(((inodeNum >> 40) & 0xf0) | ((inodeNum >> 60) & 0xf)); //from inode
            data[8] = (byte)((inodeNum >> 52) & 0xff); //from inode
            data[9] = (byte)((inodeNum >> 44) & 0xf0);
            data[15] = (byte)(fsid & 0xff);
            data[14] = (byte)((fsid >> 8) & 0xff); //from fsid
            data[13] = (byte)((fsid >> 16) & 0xff); //from fsid
            data[12] = (byte)((fsid >> 24) & 0xff); //from fsid
            data[11] = (byte)((fsid >> 32) & 0xff); //from fsid
            data[10] = (byte)((fsid >> 40) & 0xff); //from fsid
            data[9] |= (byte)((fsid >> 48) & 0xf);

            // The folds go 64 to 32 to 16 to 8 bits, so the check value is just the XOR of all 16
            // bytes, taken while the check nibbles are still zero. Because of that, the machine
            // byte order BitConverter uses does not change the result.
            ulong val1 = BitConverter.ToUInt64(data, 0);
            ulong val2 = BitConverter.ToUInt64(data, 8);
            ulong crc = val1 ^ val2;
            var crc32 = (UInt32)((crc & 0xFFFFFFFF) ^ ((crc >> 32) & 0xFFFFFFFF));
            var crc16 = (ushort)((crc32 & 0xFFFF) ^ ((crc32 >> 16) & 0xFFFF));
            var crc8 = (byte)(((crc16) & 0xFF) ^ ((crc16 >> 8) & 0xFF));
            // If the 16 bytes XOR to 0x26, byte 3 gets 0x2 in its low nibble and byte 2 gets 0x6
            // in its high nibble.
            data[3] |= (byte)((crc8 >> 4) & 0xf);
            data[2] |= (byte)((crc8 << 4) & 0xf0); //from crc

            var result = new byte[20];
            Array.Copy(data, 0, result, 0, 16);
            Array.Copy(BitConverter.GetBytes((uint)0), 0, result, 16, 4);
            return result;
        }

        /// <summary>
        /// Assembles a 64-bit number from nibbles and bytes spread over bytes 0 to 9 of the GUID,
        /// the bytes where RecreateGuid writes its inode bits. The masks on bytes 2 and 3 leave out
        /// the nibbles that hold the check value.
        /// </summary>
        private ulong GetINodeNum(byte[] theGuid)
        {
            ulong inodeNum = (ulong)((theGuid[3] >> 4) & 0xf); //from inode
            inodeNum |= (ulong)((theGuid[2] << 4) & 0xf0); //from inode
            inodeNum |= (ulong)((theGuid[1] << 4) & 0xf00); //from inode
            inodeNum |= (ulong)((theGuid[1] << 12) & 0xf000); //from inode
            inodeNum |= (ulong)((theGuid[0] >> 4) & 0xf) << 16; //from inode
            inodeNum |= (ulong)((theGuid[0] << 4) & 0xf0) << 16; //from inode
            inodeNum |= (ulong)((theGuid[5] << 4) & 0xf00) << 16; //from inode
            inodeNum |= (ulong)((theGuid[5] << 12) & 0xf000) << 16; //from inode
            inodeNum |= (ulong)((theGuid[4] >> 4) & 0xf) << 32; //from inode
            inodeNum |= (ulong)((theGuid[4] << 4) & 0xf0) << 32; //from inode
            inodeNum |= (ulong)((theGuid[7] << 8) & 0xf00) << 32; //from inode
            inodeNum |= (ulong)((theGuid[6] << 8) & 0xf000) << 32; //from inode
            inodeNum |= (ulong)((theGuid[6] << 12) & 0xf000) << 48; //from inode
            inodeNum |= (ulong)((theGuid[8] << 4) & 0xff0) << 48; //from inode
            inodeNum |= (ulong)((theGuid[9] >> 4) & 0xf) << 48; //from inode
            return inodeNum;
        }

        /// <summary>
        /// Reads a 52-bit number: bytes 10 to 15 with byte 15 lowest, plus the low nibble of byte 9
        /// as bits 48 to 51, the same positions RecreateGuid writes fsid to.
        /// </summary>
        private ulong GetFsId(byte[] theGuid)
        {
            ulong fsid = (ulong)theGuid[15];
            fsid |= ((ulong)theGuid[14]) << 8; //from fsid
            fsid |= ((ulong)theGuid[13]) << 16; //from fsid
            fsid |= ((ulong)theGuid[12]) << 24; //from fsid
            fsid |= ((ulong)theGuid[11]) << 32; //from fsid
            fsid |= ((ulong)theGuid[10]) << 40; //from fsid
            fsid |= ((ulong)theGuid[9] & 0xf) << 48;
            return fsid;
        }
    }
}
