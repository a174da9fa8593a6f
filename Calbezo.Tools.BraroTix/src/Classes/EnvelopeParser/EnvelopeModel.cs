using System;
using System.Collections.Generic;
using System.Text;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// A parsed envelope: its header and its sectors in stream order.
    /// </summary>
    public class Envelope
    {
        public EnvelopeHeader Header;
        public List<EnvelopeSector> Sectors;

        /// <summary>
        /// The content record at theIndex, counted over the records of every content sector in
        /// stream order; null when there is no such record.
        /// </summary>
        public EnvelopeContent GetContent(uint theIndex)
        {
            if (Sectors == null)
                return null;

            uint index = 0;
            foreach (EnvelopeSector sector in Sectors)
            {
                if (sector.Content == null || sector.Content.Contents == null)
                    continue;
                foreach (EnvelopeContent content in sector.Content.Contents)
                {
                    if (index == theIndex)
                        return content;
                    ++index;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends one flattened entry per content record whose header was parsed. Names are
        /// UTF-8 with the terminating zeros removed. A null list is left alone.
        /// </summary>
        public void GetContentSimple(List<EnvelopeContentSimple> theContent)
        {
            if (theContent == null || Sectors == null)
                return;

            foreach (EnvelopeSector sector in Sectors)
            {
                if (sector.Content == null || sector.Content.Contents == null)
                    continue;
                foreach (EnvelopeContent content in sector.Content.Contents)
                {
                    if (content.Header == null)
                        continue;

                    var simple = new EnvelopeContentSimple();
                    simple.Id = content.Header.Id;
                    simple.Type = content.Header.Type;
                    byte[] name = null;
                    if (content.ContentV5 != null)
                    {
                        simple.Size = content.ContentV5.Size;
                        simple.StorageClusterName = content.ContentV5.StorageClusterName;
                        name = content.ContentV5.Name;
                    }
                    else if (content.ContentV6 != null)
                    {
                        simple.Size = content.ContentV6.Size;
                        simple.StorageClusterName = content.ContentV6.StorageClusterName;
                        name = content.ContentV6.Name;
                    }
                    else if (content.ContentV7 != null)
                    {
                        simple.Size = content.ContentV7.Size;
                        simple.StorageClusterName = content.ContentV7.StorageClusterName;
                        simple.StorageLocation = content.ContentV7.StorageLocation;
                        name = content.ContentV7.Name;
                    }
                    else if (content.ContentV8 != null)
                    {
                        simple.Size = content.ContentV8.Size;
                        simple.StorageClusterName = content.ContentV8.StorageClusterName;
                        simple.StorageLocation = content.ContentV8.StorageLocation;
                        name = content.ContentV8.Name;
                    }
                    simple.Name = name != null ? Encoding.UTF8.GetString(name).TrimEnd('\0') : string.Empty;
                    theContent.Add(simple);
                }
            }
        }
    }

    /*******************************************************************************/
    /* Snapshot sector.
    /*******************************************************************************/
    public class EnvelopeSectorSnapshot
    {
        public List<EnvelopeSnapshot> Snapshots;
    }
    public class EnvelopeSnapshot
    {
        public Guid PolicyId;           // Snapshot policy this snapshot belongs to
        public byte Type;
        public DateTime32 SnapshotDate;
        public DateTime32 SnapshotExpireDate;
        public UInt64 SeqNumber;
    }

    /*******************************************************************************/
    /* Symlink sector.
    /* A symlink holds a target path, a link holds the target's id.
    /*******************************************************************************/
    public class EnvelopeSymlinkHeader
    {
        public uint Index;         // Index of the content the symlink belongs to
    }
    public class EnvelopeSectorSymlink
    {
        public EnvelopeSymlinkHeader Header;
        public uint TargetLength;
        public byte[] TargetPath;
        public Guid TargetId;
    }

    /*******************************************************************************/
    /* Extended attribute sector.
    /*******************************************************************************/
    public class EnvelopeSectorExtendedAttributeHeader
    {
        public uint Index;         // Index of the content the attributes belong to
        public uint Count;         // Number of attributes
    }
    public class EnvelopeSectorExtendedAttribute
    {
        public EnvelopeSectorExtendedAttributeHeader Header;
        public List<EnvelopeExtendedAttribute> Attributes;
    }
    public class EnvelopeExtendedAttribute
    {
        public ExtendedAttributeType Tag;
        public uint NameLength;
        public uint ValueLength;
        public byte[] Name;
        public byte[] Value;
    }

    /*******************************************************************************/
    /* File extent sector.
    /* The objects that hold a file's data, by offset.
    /*******************************************************************************/
    public class EnvelopeFileExtentHeader
    {
        public uint Index;         // Index of the content the extents belong to
        public uint Count;         // Number of extents
    }
    public class EnvelopeSectorFileExtent
    {
        public EnvelopeFileExtentHeader Header;
        public List<EnvelopeFileExtent> FileExtents;
    }
    public class EnvelopeFileExtent
    {
        public Guid ObjectId;
        public UInt64 Offset;
        public UInt64 Size;
    }
}
