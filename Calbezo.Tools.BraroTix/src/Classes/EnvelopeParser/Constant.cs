namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// The byte base type means a value takes one byte. SerialValueEnum gives it a size of 1.
    /// </summary>
    public enum ExtendedAttributeType : byte
    {
        ExtendedAttributeType_Internal = 0,
        ExtendedAttributeType_System = 1,
        ExtendedAttributeType_User = 2
    }

    /// <summary>
    /// Each value fits in one byte. Snapshot_Old (4) and Snapshot (7) are different values.
    /// </summary>
    public enum SectorType : byte
    {
        EnvelopeSectorType_None = 0,

        EnvelopeSectorType_Content = 1,                         // Sector contains actual file data.
        EnvelopeSectorType_ExtendedAttribute = 2,               // Sector contains ExtendedAttribute data.
        EnvelopeSectorType_Symlink = 3,                         // Sector contains Symlink path data.
        EnvelopeSectorType_Snapshot_Old = 4,                    // Sector contains an old version of snapshot data.
        EnvelopeSectorType_FileExtent = 5,                      // Sector contains number of "link" extents.
        EnvelopeSectorType_Acl = 6,                             // Sector contains Acl data.
        EnvelopeSectorType_Snapshot = 7,                        // Sector contains Snapshot data.
        EnvelopeSectorType_Directory = 8,                       // Sector contains directory data.
    }

    public enum NodeType : byte
    {
        NodeType_None = 0,

        NodeType_Directory = 1,
        NodeType_File = 2,
        NodeType_SymLink = 3,
        NodeType_Link = 4,
    }
}
