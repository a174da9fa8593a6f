/*
 * Represents one named entry in a tree of file system nodes, linked upward to its parent and to a
 * file system root. Its name, node type, parent, ID and root are set once by the constructor and
 * never change. The share and policy flags and the Policy field stay writable so they can be
 * filled in after the node exists.
 */
using System;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class FileSystemNode
    {
        private readonly string myName;
        private readonly Guid myGatewayFileSystemID;
        private readonly FileSystemNodeType myFileSystemNodeType;
        /// <summary>
        /// Links point only upward, because the node keeps no list of its children.
        /// </summary>
        private readonly FileSystemNode myParentFileSystemNode;
        private readonly FileSystemRoot myFileSystemRoot;

        internal string Name
        {
            get
            {
                return myName;
            }
        }

        internal Guid ID
        {
            get
            {
                return myGatewayFileSystemID;
            }
        }

        internal FileSystemNodeType FileSystemNodeType
        {
            get
            {
                return myFileSystemNodeType;
            }
        }

        internal FileSystemNode ParentFileSystemNode
        {
            get
            {
                return myParentFileSystemNode;
            }
        }

        internal FileSystemRoot FileSystemRoot
        {
            get
            {
                return myFileSystemRoot;
            }
        }

        /// <summary>
        /// Nothing here keeps these flags in step with the Policy field; each is set on its own.
        /// </summary>
        internal bool HasFileShare { get; set; }
        internal bool HasAsyncReplShare { get; set; }
        internal bool HasPolicy { get; set; }
        internal bool HasSnapshotPolicy { get; set; }
        internal bool HasFileLayoutPolicy { get; set; }
        internal bool HasQuotaPolicy { get; set; }
        internal bool HasAntivirusPolicy { get; set; }
        internal bool HasBackupPolicy { get; set; }

        internal Policy Policy;

        internal FileSystemNode(string theName, FileSystemNodeType theFileSystemNodeType, FileSystemNode theParentFileSystemNode, Guid theGatewayFileSystemID, FileSystemRoot theFileSystemRoot)
        {
            myName = theName;
            myFileSystemNodeType = theFileSystemNodeType;
            myParentFileSystemNode = theParentFileSystemNode;
            myGatewayFileSystemID = theGatewayFileSystemID;
            myFileSystemRoot = theFileSystemRoot;
        }

        /// <summary>
        /// Only the name is returned, so two nodes with the same name under different parents print
        /// alike.
        /// </summary>
        public override string ToString()
        {
            return myName;
        }
    }
}
