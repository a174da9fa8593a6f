/*
 * A plain mutable holder for one file-system root: the storage cluster it belongs to, domain and
 * root identifiers, an enabled flag and gateway domain flags, with no checks or logic of its own.
 */
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class FileSystemRoot
    {
        /// <summary>
        /// Fields start at their defaults until set: 0, Guid.Empty, false and the zero value of the
        /// flags enum.
        /// </summary>
        private Int64 myStorageCluster;
        private Guid myDomainID;
        private Guid myRootID;
        private bool myEnable;
        private GatewayDomainFlags myDomainFlags;

        internal Int64 StorageCluster
        {
            get { return myStorageCluster; }
            set { myStorageCluster = value; }
        }

        internal Guid DomainID
        {
            get { return myDomainID; }
            set { myDomainID = value; }
        }

        internal Guid RootID
        {
            get { return myRootID; }
            set { myRootID = value; }
        }

        internal bool Enable
        {
            get { return myEnable; }
            set { myEnable = value; }
        }

        internal GatewayDomainFlags DomainFlags
        {
            get { return myDomainFlags; }
            set { myDomainFlags = value; }
        }

        internal FileSystemRoot()
        {
        }
    }
}
