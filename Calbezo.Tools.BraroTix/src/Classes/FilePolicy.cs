/*
 * Holds one file layout policy in editable form for the UI. ConvertFileLayoutPolicies copies the
 * first metadata item in, turning day and second counts into TimeSpans. When the Age flag is set,
 * it takes the age-specific coding and tier instead of the plain ones. The Age, Retention, Worm
 * and Encryption enable switches are bits in myFlags. The tier, encoding and pattern switches are
 * derived from whether those values differ from their "no rule" values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.Classes
{
    class FilePolicy
    {
        private string myPolicyName;

        private ObjectTier myObjectTier;
        
        private TimeSpan myAge;
        
        private string myPattern;
        
        private ObjectEncoding myObjectEncoding;

        private TimeSpan myRetentionModify;

        private TimeSpan myRetentionAccess;

        private bool myWorm;

        private bool myEncryption;

        private TimeSpan myWormAutoCommit;

        /// <summary>
        /// A bit set read and written by the Is*Enable properties. Replacing it through Flags
        /// changes all four switches at once.
        /// </summary>
        private FileLayoutPolicyMetadataItemFlag myFlags;

        public string PolicyName 
        {
            get { return myPolicyName;}
            set
            {
                myPolicyName = value;
            }
        }
        public ObjectTier Tier
        {
            get {return myObjectTier; }
            set { myObjectTier = value; }
        }
        
        public TimeSpan Age 
        { 
            get { return myAge; } 
            set { myAge = value; } 
        }
        
        public TimeSpan RetentionModify
        {
            get { return myRetentionModify; }
            set { myRetentionModify = value; }
        }

        public TimeSpan RetentionAccess
        {
            get { return myRetentionAccess; }
            set { myRetentionAccess = value; }
        }

        public bool Worm
        {
            get { return myWorm; }
            set { myWorm = value; }
        }

        public bool Encryption
        {
            get { return myEncryption; }
            set { myEncryption = value; }
        }

        public TimeSpan WormAutoCommit
        {
            get { return myWormAutoCommit; }
            set { myWormAutoCommit = value; }
        }

        public string Pattern
        {
            get { return myPattern; }
            set
            {
                myPattern = value;
            }
        }
 
        public ObjectEncoding FileCoding
        { 
            get { return myObjectEncoding; }
            set
            {
                myObjectEncoding = value;
            }
        }

        /// <summary>
        /// Empty, whitespace-only, null or "*" means no pattern filter; "*.log" counts as enabled.
        /// </summary>
        public bool IsPatternEnable
        {
            get
            {
                return !string.IsNullOrWhiteSpace(myPattern) && !myPattern.Equals("*");
            }
        }

        public bool IsAgeEnable
        {
            get
            {
                return (myFlags & FileLayoutPolicyMetadataItemFlag.Age) == FileLayoutPolicyMetadataItemFlag.Age;
            }
            set
            {
                // Sets or clears only the Age bit and leaves the other flags as they are.
                myFlags = value ? myFlags | FileLayoutPolicyMetadataItemFlag.Age : myFlags & (~FileLayoutPolicyMetadataItemFlag.Age);
            }
        }

        public bool IsFileEncodingEnable
        {
            get
            {
                return myObjectEncoding != ObjectEncoding.Default;
            }
        }

        public bool IsTierEnable
        {
            get
            {
                return myObjectTier != ObjectTier.Any;
            }
        }

        public bool IsRetentionEnable
        {
            get
            {
                return (myFlags & FileLayoutPolicyMetadataItemFlag.Retention) == FileLayoutPolicyMetadataItemFlag.Retention;
            }
            set
            {
                myFlags = value ? myFlags | FileLayoutPolicyMetadataItemFlag.Retention : myFlags & (~FileLayoutPolicyMetadataItemFlag.Retention);
            }
        }
        
        /// <summary>
        /// The setter also copies the value into myWorm, but setting Worm directly does not touch
        /// the flag. Worm and IsWormEnable can therefore differ if only Worm is set.
        /// </summary>
        public bool IsWormEnable
        {
            get
            {
                return (myFlags & FileLayoutPolicyMetadataItemFlag.Worm ) == FileLayoutPolicyMetadataItemFlag.Worm;
            }
            set
            {
                myWorm = value;
                myFlags = value ? myFlags | FileLayoutPolicyMetadataItemFlag.Worm : myFlags & (~FileLayoutPolicyMetadataItemFlag.Worm);
                
            }
        }

        /// <summary>
        /// As with IsWormEnable, the setter updates both myEncryption and the Encryption bit, while
        /// the Encryption setter changes only the bool.
        /// </summary>
        public bool IsEncryptionEnable
        {
            get
            {
                return (myFlags & FileLayoutPolicyMetadataItemFlag.Encryption) == FileLayoutPolicyMetadataItemFlag.Encryption;
            }
            set
            {
                myEncryption = value;
                myFlags = value ? myFlags | FileLayoutPolicyMetadataItemFlag.Encryption : myFlags & (~FileLayoutPolicyMetadataItemFlag.Encryption);
            }
        }

        public FileLayoutPolicyMetadataItemFlag Flags 
        {
            get { return myFlags;}
            set{myFlags = value;} 
        }

        /// <summary>
        /// Flags starts with no bits and PolicyName starts as null. Tier Tier0 makes IsTierEnable
        /// true, and Default makes IsFileEncodingEnable false.
        /// </summary>
        public FilePolicy()
        {
            myObjectTier = ObjectTier.Tier0;
            myPattern = string.Empty;
            myAge = TimeSpan.Zero;
            myObjectEncoding = ObjectEncoding.Default;
            myRetentionModify = TimeSpan.Zero;
            myRetentionAccess = TimeSpan.Zero;
            myWormAutoCommit = TimeSpan.Zero;
            myWorm = false;
            myEncryption = false;
        }

        /// <summary>
        /// Reads only Items[0], and any later items are ignored. Flags is assigned first because
        /// the FileCoding and Tier lines read IsAgeEnable from it. Worm and Encryption are not
        /// assigned here, so their state comes only from the bits in Flags.
        /// </summary>
        public void ConvertFileLayoutPolicies(FileLayoutPolicyMetadata theMetadata)
        {
            Flags = theMetadata.Items[0].Flag;
            PolicyName = theMetadata.Items[0].Name;
            Pattern = theMetadata.Items[0].Pattern;
            // Whole days: an item Age of 30 becomes a 30-day TimeSpan.
            Age = TimeSpan.FromDays(theMetadata.Items[0].Age);
            // With the Age bit set, the age-specific coding replaces the plain FileCoding; the
            // Tier line below does the same for tier.
            FileCoding = this.IsAgeEnable ? theMetadata.Items[0].AgeFileCoding : theMetadata.Items[0].FileCoding;
            Tier = this.IsAgeEnable ? theMetadata.Items[0].AgeTier : theMetadata.Items[0].Tier;
            RetentionModify = TimeSpan.FromDays(theMetadata.Items[0].RetentionModifyDays);
            RetentionAccess = TimeSpan.FromDays(theMetadata.Items[0].RetentionAccessDays);
            // Counted in seconds rather than days, unlike the retention values: 3600 becomes one
            // hour.
            WormAutoCommit = TimeSpan.FromSeconds(theMetadata.Items[0].WormAutoCommitSeconds);
        }
    }
}
