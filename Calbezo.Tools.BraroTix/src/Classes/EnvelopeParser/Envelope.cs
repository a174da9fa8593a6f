using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
#if false // DateTime32 is built from SerialValue.cs, the shape the parser fills
    /// <summary>
    /// Timestamp held as a 32-bit count of seconds. Version 8 uses it where earlier versions pair a
    /// DateTime with nanoseconds.
    /// </summary>
    public struct DateTime32
    {
        public uint Seconds;
    }
#endif

    /// <summary>
    /// Start of an envelope: a 3-byte magic followed by the layout version.
    /// </summary>
    public class EnvelopeHeader
    {
        public const int CURRENT_VERSION = 8;
        /// <summary>
        /// Highest version these record types describe; content layouts exist for versions 5
        /// through 8.
        /// </summary>
        public const int MAX_KNOWN_VERSION = 8;
        const uint MAGIC_SIZE = 3;

        public byte[] Magic = new byte[MAGIC_SIZE];
        public byte Version;
    }
	
#if false // SectorType is built from Constant.cs, the names the parser uses
    /// <summary>
    /// The values are explicit because they are the tags held in EnvelopeSectorHeader.Type.
    /// Renumbering changes which tag maps to which sector.
    /// </summary>
    public enum SectorType
    {
        Content = 1,
        Directory = 2,
        Acl = 3,
        File = 4,
        Snapshot = 5,
        Symlink = 6,
        ExtendedAttribute = 7,
        FileExtent = 8
    }
#endif

    public class EnvelopeSectorHeader
    {
        public SectorType Type;
        public uint Length;
    }

    public class EnvelopeContentHeader
    {
        public Guid Id;
        public NodeType Type;
    }

    /// <summary>
    /// One member per sector kind; Header.Type says which kind the sector is.
    /// </summary>
    public class EnvelopeSector
    {
        public EnvelopeSectorHeader Header;

        public EnvelopeSectorContent Content;
        public EnvelopeSectorDirectory Directory;
        public EnvelopeSectorAcl Acl;
        public EnvelopeSectorSnapshot Snapshot;
        public List<EnvelopeSectorSymlink> Symlinks;
        public List<EnvelopeSectorExtendedAttribute> ExtendedAttributes;
        public List<EnvelopeSectorFileExtent> FileExtents;
    }

    /*******************************************************************************/
    /* Content sector.
    /* It holds all content information.
    /*******************************************************************************/
    public class EnvelopeSectorContent
    {
        public List<EnvelopeContent> Contents;
    }
    /// <summary>
    /// One slot per content layout version, 5 through 8.
    /// </summary>
    public class EnvelopeContent
    {
        public EnvelopeContentHeader Header;

        public EnvelopeContentV5 ContentV5;
        public EnvelopeContentV6 ContentV6;
        public EnvelopeContentV7 ContentV7;
        public EnvelopeContentV8 ContentV8;
    }

    // Content is the old version 5.
    public class EnvelopeContentV5
    {
        public UInt64 Size;
        public UInt64 UsedSize;
        public DateTime CreateDate;
        public uint CreateDateNano;
        public DateTime ModifyDate;
        public uint ModifyDateNano;
        public uint Attributes;
        public FileMode32 Mode;

        public SecurityIdentifier OwnerSid;
        public SecurityIdentifier GroupSid;

        public uint AclFlags;
        public uint StorageClusterName;
        public UInt16 NameLength;

        public UInt64 SequenceNumber;

        public UInt64 IOPSRead;
        public UInt64 IOPSWrite;
        public UInt64 Reserved1;
        public UInt64 Reserved2;

        public byte[] Name;
    }

    // Content is the new version 6. This supersedes version 5.
    public class EnvelopeContentV6
    {
        public UInt64 Size;
        public UInt64 UsedSize; 

        public DateTime CreateDate;
        public uint CreateDateNano;

        public DateTime ModifyDate;
        public uint ModifyDateNano;

        public DateTime AccessDate;
        public uint AccessDateNano;

        public DateTime ScanDate;
        public uint ScanDateNano;

        public uint Attributes;
        public FileMode32 Mode;

        public SecurityIdentifier OwnerSid;
        public SecurityIdentifier GroupSid;

        public uint AclFlags;
        public uint StorageClusterName;
        public UInt16 NameLength;


        public UInt64 SequenceNumber;

        public UInt64 DirectoryCount;
        public UInt64 FileCount;

        public UInt64 ReadOperations;
        public UInt64 WriteOperations;
        public UInt64 ReadBytes;
        public UInt64 WriteBytes;

        public byte[] Name;
    }

    // Content is the new version 7. This supersedes version 6.
    public class EnvelopeContentV7
    {
        public UInt64 Size;
        public UInt64 UsedSize; 

        public DateTime CreateDate;
        public uint CreateDateNano;

        public DateTime ModifyDate;
        public uint ModifyDateNano;

        public DateTime AccessDate;
        public uint AccessDateNano;

        public DateTime ScanDate;
        public uint ScanDateNano;

        public uint Attributes;
        public FileMode32 Mode;

        public SecurityIdentifier OwnerSid;
        public SecurityIdentifier GroupSid;

        public uint AclFlags;
        public uint StorageClusterName;
        public UInt16 NameLength;

        public UInt64 SequenceNumber;

        public UInt64 DirectoryCount;
        public UInt64 FileCount;

        public UInt64 ReadOperations;
        public UInt64 WriteOperations;
        public UInt64 ReadBytes;
        public UInt64 WriteBytes;

        public byte[] Name;

        private const uint STORAGE_LOCATION_SIZE = 8;

        /// <summary>
        /// Preallocated with eight entries.
        /// </summary>
        public UInt16[] StorageLocation = new UInt16[STORAGE_LOCATION_SIZE];
    }

    // Content is the new version 8. This supersedes version 7.
    public class EnvelopeContentV8
    {
        public UInt64 Size;
        public UInt64 UsedSize;
        /// <summary>
        /// Version 8 adds DiskSize, MetadataDate and NumLink. It narrows Mode to 16 bits and stores
        /// scan and snapshot times as DateTime32.
        /// </summary>
        public UInt64 DiskSize;

        public DateTime CreateDate;
        public uint CreateDateNano;

        public DateTime ModifyDate;
        public uint ModifyDateNano;

        public DateTime MetadataDate;
        public uint MetadataDateNano;

        public DateTime AccessDate;
        public uint AccessDateNano;

        public DateTime32 ScanDate;
        public uint ScanDateProcessed;
        public DateTime32 SnapshotDate;

        public uint Attributes;
        public FileMode16 Mode;
        public UInt16 NumLink;

        public SecurityIdentifier OwnerSid;
        public SecurityIdentifier GroupSid;

        public uint AclFlags;
        public uint StorageClusterName;
        public UInt16 NameLength;

        public UInt64 SequenceNumber;

        public UInt64 DirectoryCount;
        public UInt64 FileCount;

        public UInt64 ReadOperations;
        public UInt64 WriteOperations;
        public UInt64 ReadBytes;
        public UInt64 WriteBytes;

        public byte[] Name;

        private const uint STORAGE_LOCATION_SIZE = 8;

        public UInt16[] StorageLocation = new UInt16[STORAGE_LOCATION_SIZE];
    }

    /// <summary>
    /// Flattened view of a content entry with the name as a string. StorageLocation is not
    /// preallocated here and stays null unless set.
    /// </summary>
    public class EnvelopeContentSimple
    {
        public Guid Id;
        public string Name;
        public NodeType Type;
        public UInt64 Size;

        public uint StorageClusterName;
        public UInt16[] StorageLocation;
    }

    /*******************************************************************************/
    /* Directory sector.
    /*******************************************************************************/
    public class EnvelopeSectorDirectory
    {
        public UInt64 SequenceNumberContent;     // Sequence number for metadata embedded in directory
        public UInt64 Reserved1;
        public UInt64 Reserved2;
        public UInt64 Reserved3;
    }

    /*******************************************************************************/
    /* Acl sector.
    /* Used to hold access control lists.
    /*******************************************************************************/
    public class EnvelopeAclHeader
    {
        public uint Index;         // Index / location of the first ACE
        public uint AceCount;      // Number of ACEs in this ACL
    }
    public class EnvelopeAcl
    {
        public EnvelopeAclHeader Header;
        public List<EnvelopeAce> Aces;
    }
    public class EnvelopeAce
    {
        public uint AceSize;         // uint
        public GatewayAce Ace;
    }
    public class EnvelopeSectorAcl
    {
        public List<EnvelopeAcl> Acls;
    }
    /* Copy of native struct ACCESS_ALLOWED_ACE */
    public class GatewayAce
    {
        public byte Type;
        public byte Flags;
        public uint AccessMask;
        public SecurityIdentifier Sid;
    }
}
