/*
 * Maps parsed envelope structure types to fixed English description text, so a caller can label
 * both a value and the member of its parent that holds it. Initialize builds a static table keyed
 * by runtime Type once, when the class is first used, and GetInfo only reads from it. GetInfo
 * takes the type text from the value's own type and the member text from the parent object's type
 * plus the member name. Nothing writes to the table after it is built. Any lookup that finds no
 * entry leaves its text null.
 */
using System;
using System.Collections.Generic;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
	/// <summary>
	/// Has only static members and nested types, so an instance of it carries no state of its own.
	/// </summary>
	public class EnvelopeDocumentation
	{
        /// <summary>
        /// Result of one GetInfo call; each of its two texts is filled or left null independently
        /// of the other.
        /// </summary>
        public class Info
        {
            /// <summary>
            /// Description of the value's own type; null when the value was null or its runtime
            /// type has no table entry.
            /// </summary>
            public string Type { get; set; }
            /// <summary>
            /// Description of the member within its parent; null when the parent was null, the
            /// parent's type is absent, or the member name is not listed for it.
            /// </summary>
            public string Details { get; set; }
        }

        /// <summary>
        /// One table entry per documented type: a description of the type plus descriptions of its
        /// members keyed by member name.
        /// </summary>
        private class InternalInfo
		{
			public string Type { get; set; }
			/// <summary>
			/// Defaults to an empty dictionary, so entries that set only Type, such as SectorType
			/// or Guid, still answer a member lookup with false instead of failing on null. Keys
			/// use the default string comparer, which is case-sensitive, so "header" would not find
			/// "Header".
			/// </summary>
			public Dictionary<string, string> Members { get; set; } = new Dictionary<string, string>();
		}

		/// <summary>
		/// Looks up two independent facts: the text for theObject's runtime type, and the text for
		/// theMemberName within theParentObject's runtime type. Matching is on the exact runtime
		/// type, so a derived type does not inherit its base type's entry. For example, passing an
		/// Envelope as parent, its EnvelopeHeader as object and "Header" as name yields Type
		/// "Envelope header." with Details taken from Envelope's "Header" entry. Passing a boxed
		/// int as the object leaves Type null.
		/// </summary>
		public static EnvelopeDocumentation.Info GetInfo (object theParentObject, object theObject, string theMemberName)
		{
			InternalInfo internalInfo = new InternalInfo ();

			// Both texts start null and are only overwritten on a successful lookup, which gives
			// callers the null fallback.
			Info info = new Info();
			info.Type = null;
            info.Details = null;

			// Get type documentation for current object.
			if (theObject != null && myInfo.TryGetValue(theObject.GetType(), out internalInfo))
			{
				// A boxed enum or struct such as SectorType or Guid reports its own type from
				// GetType, so these values also find their entries here.
				info.Type = internalInfo.Type;
			}

			// Get member documentation for this current member.
			string memberInfo;
			// The checks run left to right and stop at the first failure, so theMemberName is only
			// used as a key once the parent is non-null and its type is in the table. At that
			// point a null name would make Dictionary.TryGetValue throw ArgumentNullException. The
			// same internalInfo variable is reused; this second lookup replaces whatever the type
			// lookup stored.
			if (theParentObject != null && myInfo.TryGetValue(theParentObject.GetType(), out internalInfo) && internalInfo.Members.TryGetValue(theMemberName, out memberInfo))
			{
				info.Details = memberInfo;
			}

			// A fresh Info is returned on every call, so a caller changing it does not affect
			// other callers or the table.
			return info;
		}

		/// <summary>
		/// Builds the whole table with collection initializers, which call Add for each pair. A
		/// repeated Type key, or a repeated member name inside one entry, throws ArgumentException
		/// while the static field is initialized. The runtime then reports that as
		/// TypeInitializationException, and every later use of the class fails. Each content
		/// version type needs its own complete entry, even though most member names repeat, because
		/// lookup never falls back to a shared or base entry.
		/// </summary>
		private static Dictionary<Type, InternalInfo> Initialize()
		{
			// A member entry describes a slot in its parent, and the type stored in that slot has
			// its own separate entry. For example, Envelope lists "Header", while EnvelopeHeader
			// carries the text for the header value itself. Adding a new structure type therefore
			// usually means adding its own entry and also a member line in each type that contains
			// it.
			return new Dictionary<Type, InternalInfo> {{
						typeof (Envelope), 
						new InternalInfo { 
							Type = "Envelope data structure. Contains file metadata.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Contains information for ensuring that binary data contains an envelope of a certain version." }, 
								{ "Sectors", "Contains different types of data divided into different sectors." } }
						}
					}, {
						typeof (EnvelopeHeader), 
						new InternalInfo { 
							Type = "Envelope header.",
							Members = new Dictionary<string, string>() {
								{ "Magic", "Magic string indicating that the data holds an envelope." }, 
								{ "Version", "The envelope structure has changed over the years, resulting in different versions. This member indicates what version this envelope is." } }
						}
					}, {
						typeof (EnvelopeSector), 
						new InternalInfo { 
							Type = "Envelope sector.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Sector metadata." }, 
								{ "Content", "Content." }, 
								{ "Directory", "Directories." }, 
								{ "Acl", "ACLs." }, 
								{ "Snapshot", "Snapshots." }, 
								{ "Symlinks", "Symlinks." }, 
								{ "ExtendedAttributes", "Extended attributes." }, 
								{ "FileExtents", "File extents." }}
						}
					}, {
						typeof (EnvelopeSectorHeader), 
						new InternalInfo { 
							Type = "Sector metadata.",
							Members = new Dictionary<string, string>() {
								{ "Type", "Indicates the type of the sector data coming after the header." }, 
								{ "Length", "Size of sector in bytes." }} 
						}
					}, {
						typeof (SectorType), 
						new InternalInfo { 
							Type = "Indicates the type of the sector data coming after the header."}
					}, {
						typeof (EnvelopeSectorContent), 
						new InternalInfo { 
							Type = "Contains contents."}
					}, {
						typeof (EnvelopeContent), 
						new InternalInfo { 
							Type = "Contains file metadata.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Content metadata." }, 
								{ "ContentV5", "File metadata." }, 
								{ "ContentV6", "File metadata." }, 
								{ "ContentV7", "File metadata." }, 
								{ "ContentV8", "File metadata." }}
						}
					}, {
						typeof (EnvelopeContentHeader), 
						new InternalInfo { 
							Type = "Content metadata.",
							Members = new Dictionary<string, string>() {
								{ "Id", "File GUID." }, 
								{ "Type", "File type." }} 
						}
					}, {
						typeof (Guid), 
						new InternalInfo { 
							Type = "Globally unique identifier."}
					}, {
						typeof (EnvelopeContentV5), 
						new InternalInfo { 
							Type = "File metadata.",
							Members = new Dictionary<string, string>() {
								{ "Size", "File size." }, 
								{ "UsedSize", "???" }, 
								{ "CreateDate", "File creation date." }, 
								{ "CreateDateNano", "Nanosecond part of file creation date." }, 
								{ "ModifyDate", "File modify date." }, 
								{ "ModifyDateNano", "Nanosecond part of file modify date." }, 
								{ "Attributes", "File attributes." }, 
								{ "Mode", "File permissions." }, 
								{ "OwnerSid", "File owner SID." }, 
								{ "GroupSid", "File group SID." }, 
								{ "AclFlags", "???" }, 
								{ "StorageClusterName", "???" }, 
								{ "NameLength", "File name length in bytes." }, 
								{ "SequenceNumber", "???" }, 
								{ "IOPSRead", "???" }, 
								{ "IOPSWrite", "???" }, 
								{ "Reserved1", "???" }, 
								{ "Reserved2", "???" }, 
								{ "Name", "File name." }}
						}
					}, {
						typeof (EnvelopeContentV6), 
						new InternalInfo { 
							Type = "File metadata.",
							Members = new Dictionary<string, string>() {
								{ "Size", "File size." }, 
								{ "UsedSize", "???" }, 
								{ "CreateDate", "File creation date." }, 
								{ "CreateDateNano", "Nanosecond part of file creation date." }, 
								{ "ModifyDate", "File modify date." }, 
								{ "ModifyDateNano", "Nanosecond part of file modify date." }, 
								{ "AccessDate", "File access date." }, 
								{ "AccessDateNano", "Nanosecond part of access modify date." }, 
								{ "ScanDate", "File scan date." }, 
								{ "ScanDateNano", "Nanosecond part of file scan date." }, 
								{ "Attributes", "File attributes." }, 
								{ "Mode", "File permissions." }, 
								{ "OwnerSid", "File owner SID." }, 
								{ "GroupSid", "File group SID." }, 
								{ "AclFlags", "???" }, 
								{ "StorageClusterName", "???" }, 
								{ "NameLength", "File name length in bytes." }, 
								{ "SequenceNumber", "???" }, 
								{ "DirectoryCount", "Number of directories below this one." }, 
								{ "FileCount", "Number of files below this one." }, 
								{ "ReadOperations", "Number of times this file has been read from." }, 
								{ "WriteOperations", "Number of times this file has been written to." }, 
								{ "ReadBytes", "Total number of bytes that has been read from this file." }, 
								{ "WriteBytes", "Total number of bytes that has been written to this file." }, 
								{ "Name", "File name." }}
						}
					}, {
						typeof (EnvelopeContentV7), 
						new InternalInfo { 
							Type = "File metadata.",
							Members = new Dictionary<string, string>() {
								{ "Size", "File size." }, 
								{ "UsedSize", "???" }, 
								{ "CreateDate", "File creation date." }, 
								{ "CreateDateNano", "Nanosecond part of file creation date." }, 
								{ "ModifyDate", "File modify date." }, 
								{ "ModifyDateNano", "Nanosecond part of file modify date." }, 
								{ "AccessDate", "File access date." }, 
								{ "AccessDateNano", "Nanosecond part of access modify date." }, 
								{ "ScanDate", "File scan date." }, 
								{ "ScanDateNano", "Nanosecond part of file scan date." }, 
								{ "Attributes", "File attributes." }, 
								{ "Mode", "File permissions." }, 
								{ "OwnerSid", "File owner SID." }, 
								{ "GroupSid", "File group SID." }, 
								{ "AclFlags", "???" }, 
								{ "StorageClusterName", "???" }, 
								{ "NameLength", "File name length in bytes." }, 
								{ "SequenceNumber", "???" }, 
								{ "DirectoryCount", "Number of directories below this one." }, 
								{ "FileCount", "Number of files below this one." }, 
								{ "ReadOperations", "Number of times this file has been read from." }, 
								{ "WriteOperations", "Number of times this file has been written to." }, 
								{ "ReadBytes", "Total number of bytes that has been read from this file." }, 
								{ "WriteBytes", "Total number of bytes that has been written to this file." }, 
								{ "StorageLocation", "???" }, 
								{ "Name", "File name." }}
						}
					}, {
						typeof (EnvelopeContentV8), 
						new InternalInfo { 
							Type = "File metadata.",
							Members = new Dictionary<string, string>() {
								{ "Size", "File size." }, 
								{ "UsedSize", "???" }, 
								{ "CreateDate", "File creation date." }, 
								{ "CreateDateNano", "Nanosecond part of file creation date." }, 
								{ "ModifyDate", "File modify date." }, 
								{ "ModifyDateNano", "Nanosecond part of file modify date." }, 
								{ "MetadataDate", "???" }, 
								{ "MetadataDateNano", "???" }, 
								{ "AccessDate", "File access date." }, 
								{ "AccessDateNano", "Nanosecond part of access modify date." }, 
								{ "ScanDate", "File scan date." }, 
								{ "ScanDateProcessed", "???" }, 
								{ "SnapshotDate", "File snapshot date." }, 
								{ "Attributes", "File attributes." }, 
								{ "Mode", "File permissions." }, 
								{ "NumLink", "Number of links in this directory." }, 
								{ "OwnerSid", "File owner SID." }, 
								{ "GroupSid", "File group SID." }, 
								{ "AclFlags", "???" }, 
								{ "StorageClusterName", "???" }, 
								{ "NameLength", "File name length in bytes." }, 
								{ "SequenceNumber", "???" }, 
								{ "DirectoryCount", "Number of directories in this directory." }, 
								{ "FileCount", "Number of files in this directory." }, 
								{ "ReadOperations", "Number of times this file has been read from." }, 
								{ "WriteOperations", "Number of times this file has been written to." }, 
								{ "ReadBytes", "Total number of bytes that has been read from this file." }, 
								{ "WriteBytes", "Total number of bytes that has been written to this file." }, 
								{ "StorageLocation", "???" }, 
								{ "Name", "File name." }}
						}
					}, {
						typeof (EnvelopeSectorDirectory), 
						new InternalInfo { 
							Type = "???",
							Members = new Dictionary<string, string>() {
								{ "SequenceNumberContent", "???" }, 
								{ "Reserved1", "???" }, 
								{ "Reserved2", "???" }, 
								{ "Reserved3", "???" }}
						}
					}, {
						typeof (EnvelopeAcl), 
						new InternalInfo { 
							Type = "File ACL.",
							Members = new Dictionary<string, string>() {
								{ "Header", "ACL metadata." }, 
								{ "Aces", "File ACEs." }}
						}
					}, {
						typeof (EnvelopeAclHeader), 
						new InternalInfo { 
							Type = "ACL metadata.",
							Members = new Dictionary<string, string>() {
								{ "Index", "Index of content sector that describes the file which this ACL belongs to." }, 
								{ "AceCount", "Number of ACEs in this ACL." }} 
						}
					}, {
						typeof (EnvelopeAce), 
						new InternalInfo { 
							Type = "ACE.",
							Members = new Dictionary<string, string>() {
								{ "AceSize", "Size of ACE in bytes." }, 
								{ "Ace", "ACE." }}
						}
					}, {
						typeof (GatewayAce), 
						new InternalInfo { 
							Type = "Access Control Entry.",
							Members = new Dictionary<string, string>() {
								{ "Type", "ACE type." }, 
								{ "Flags", "ACE control flags." }, 
								{ "AccessMask", "User rights access mask." }, 
								{ "Sid", "Trustee SID." }}
						}
					}, {
						typeof (EnvelopeSnapshot), 
						new InternalInfo { 
							Type = "Snapshot metadata.",
							Members = new Dictionary<string, string>() {
								{ "PolicyId", "GUID of the snapshot policy that this snapshot belongs to." }, 
								{ "Type", "Snapshot type." }, 
								{ "SnapshotDate", "Snapshot creation date." }, 
								{ "SnapshotExpireDate", "Snapshot expiration date." }, 
								{ "SeqNumber", "???" }
								}
						}
					}, {
						typeof (EnvelopeSectorSymlink), 
						new InternalInfo { 
							Type = "Symlink sector.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Symlink metadata." }, 
								{ "TargetLength", "Size of target pathname in bytes." }, 
								{ "TargetPath", "Pathname of target." }, 
								{ "TargetId", "GUID of target." }}
						}
					}, {
						typeof (EnvelopeSymlinkHeader), 
						new InternalInfo { 
							Type = "Symlink metadata.",
							Members = new Dictionary<string, string>() {
								{ "Index", "Index of content sector that describes the file which this symlink belongs to." }} 
						}
					}, {
						typeof (EnvelopeSectorExtendedAttribute), 
						new InternalInfo { 
							Type = "Extended attributes sector.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Extended attributes sector metadata." }, 
								{ "Attributes", "Extended attributes." }}
						}
					}, {
						typeof (EnvelopeSectorExtendedAttributeHeader), 
						new InternalInfo { 
							Type = "Extended attributes sector metadata.",
							Members = new Dictionary<string, string>() {
								{ "Index", "Index of content sector that describes the file which this sector belongs to." }, 
								{ "Count", "Number of extended attributes in this sector." }} 
						}
					}, {
						typeof (EnvelopeExtendedAttribute), 
						new InternalInfo { 
							Type = "Extended attribute.",
							Members = new Dictionary<string, string>() {
								{ "Tag", "Extended attribute type." }, 
								{ "NameLength", "Length of name in bytes." }, 
								{ "ValueLength", "Length of value in bytes." }, 
								{ "Name", "Extended attribute name." }, 
								{ "Value", "Extended attribute value." }}
						}
					}, {
						typeof (ExtendedAttributeType), 
						new InternalInfo { 
							Type = "Extended attribute type"}
					}, {
						typeof (EnvelopeSectorFileExtent), 
						new InternalInfo { 
							Type = "File extent sector.",
							Members = new Dictionary<string, string>() {
								{ "Header", "Sector metadata." }, 
								{ "FileExtents", "File extents." }}
						}
					}, {
						typeof (EnvelopeFileExtentHeader), 
						new InternalInfo { 
							Type = "File extent sector metadata.",
							Members = new Dictionary<string, string>() {
								{ "Index", "Index of content sector that describes the file which this sector belongs to." }, 
								{ "Count", "Number of file extents in this sector." }} 
						}
					}, {
						typeof (EnvelopeFileExtent), 
						new InternalInfo { 
							Type = "File extent.",
							Members = new Dictionary<string, string>() {
								{ "ObjectId", "???" }, 
								{ "Offset", "???" }, 
								{ "Size", "???" }}
						}
					}
					};
		}

        /// <summary>
        /// Initialized by the static field initializer before the class is first used, and the
        /// runtime runs that initialization only once. After that the dictionary is only read, and
        /// Dictionary supports concurrent reads as long as nothing writes to it.
        /// </summary>
        private static Dictionary<Type, InternalInfo> myInfo = Initialize();
	}
}
