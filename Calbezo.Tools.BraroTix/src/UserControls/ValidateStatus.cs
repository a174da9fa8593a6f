using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// OK is 0, the default. All other values are implicit: FileSizeMismatch is 10, SliceMissing is
    /// 13 and MissingObject is 21. Adding a member anywhere but the end shifts the later numbers.
    /// </summary>
    public enum ValidateStatus
    {
        OK,

        TooFewCopies,                           // number of copies is less than num storage nodes
        TooManyCopies,                          // number of copies is more than the number of slices found
        NumCopiesMismatch,                      // the number of copies field is wrong

        AttributeMismatch,                      // attributes mismatch
        CreateDateMismatch,                     // create dates mismatch
        ModifyDateMismatch,                     // modify dates mismatch
        LastVersionNumberMismatch,              // last version number mismatch
        MaxCopiesMismatch,                      // max copies mismatch
        MaxVersionsMismatch,                    // max number of version mismatch
        FileSizeMismatch,                       // file sizes mismatch
        FileStateMismatch,                      // file states mismatch
        ServerNameListMismatch,                 // server names lists mismatch

        SliceMissing,                           // missing the required slice
        InvalidSliceNumber,                     // the total number of slices don't match settings

        MarkedAsErrored,                        // the inode has (at some point in the past) been considered 
                                                // corrupt and is marked as such
        NotDispersed,

        /// <summary>
        /// Value 17. It follows NotDispersed (16).
        /// </summary>
        InvalidServerName,                      // one of the server names is not in the config
        UnknownCoding,                          // the coding is unknown

        Leaked,                                 // the inode is no longer part of the filesystem structure, but is still there
        DuplicatedId,
        MissingObject,

    }

}
