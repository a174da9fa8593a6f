/*
 * Plain data holders for an iSCSI target and the logical units it exposes. iSCSItarget builds its
 * IQN from the shared prefix in Common, the lowercased domain name and the target name. Logical
 * units are kept in a list owned by the target.
 */
using System;
using System.Collections.Generic;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
    class LogicalUnit
    {
        public Guid ID { get; set; }
        public ushort LUN { get; set; }
        public ulong Size { get; set; }
        public string Comment { get; set; }

        internal LogicalUnit()
        {
        }

        internal LogicalUnit(Guid theID, ushort theLUN)
        {
            ID = theID;
            LUN = theLUN;
        }
    }

    class iSCSItarget
    {
        public string Name { get; set; }
        /// <summary>
        /// For example, with prefix "p", domain "Sales" and name "t1", IQN is "psales.t1".
        /// DomainName must be set before reading it, since ToLower on null throws.
        /// </summary>
        public string IQN { get { return Common.IqnIscsiTargetName + DomainName.ToLower() + "." + Name; } }
        public Guid ID { get; set; }
        public Guid InitiatorGroupID { get; set; }
        internal Guid DomainID { get; set; }
        internal string DomainName { get; set; }
        public bool AllowAnon { get; set; }
        public bool AllowMpio { get; set; }
        internal ObjectEncoding ObjectEncoding { get; set; }
        internal ObjectTier ObjectTier { get; set; }

        /// <summary>
        /// Created once and exposed without a setter, so callers add and remove units in this same
        /// list.
        /// </summary>
        private List<LogicalUnit> myLogicalUnits = new List<LogicalUnit>();

        internal List<LogicalUnit> LogicalUnits
        {
            get
            {
                return myLogicalUnits;
            }
        }

        internal iSCSItarget()
        {
        }

        internal iSCSItarget(string theName, Guid theID, Guid theInitiatorGroupID,
            Guid theDomainID, string theDomainName, bool theAllowAnon, bool theAllowMpio, 
            ObjectEncoding theObjectEncoding, ObjectTier theObjectTier)
        {
            Name = theName;
            ID = theID;
            InitiatorGroupID = theInitiatorGroupID;
            DomainID = theDomainID;
            DomainName = theDomainName;
            AllowAnon = theAllowAnon;
            AllowMpio = theAllowMpio;
            ObjectEncoding = theObjectEncoding;
            ObjectTier = theObjectTier;
        }

        /// <summary>
        /// Only domain fields are filled, and anonymous access starts allowed. Name stays null
        /// until set, so the IQN ends in ".".
        /// </summary>
        internal iSCSItarget(Guid theDomainID, string theDomainName)
        {
            DomainID = theDomainID;
            DomainName = theDomainName;
            AllowAnon = true;
        }
    }
}
