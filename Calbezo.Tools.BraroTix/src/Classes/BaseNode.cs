using System;
using System.Collections.Generic;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// Common part of every node in the system tree: its name, its parent, its alerts and the two
    /// checksums the main window compares to decide whether to redraw (UpdateChecksum) or rebuild
    /// (RebuildChecksum) the tree. Setting a checksum to 0 or -1 forces the next comparison to
    /// differ.
    /// </summary>
    internal class BaseNode : IComparable
    {
        private string myName;

        internal string Name
        {
            get { return myName; }
            set { myName = value; }
        }

        internal BaseNode ParentNode;

        internal List<AlertReason> AlertReasons = new List<AlertReason>();

        internal long UpdateChecksum;
        internal long RebuildChecksum;

        /// <summary>
        /// This node's own alerts only; the derived nodes add those of their parts.
        /// </summary>
        internal bool HasAlert
        {
            get { return AlertReasons.Count > 0; }
        }

        /// <summary>
        /// Orders nodes by Name; the derived nodes order by their own key.
        /// </summary>
        public virtual int CompareTo(object theObject)
        {
            BaseNode baseNode = theObject as BaseNode;
            return string.Compare(Name, baseNode == null ? null : baseNode.Name, StringComparison.Ordinal);
        }
    }
}
