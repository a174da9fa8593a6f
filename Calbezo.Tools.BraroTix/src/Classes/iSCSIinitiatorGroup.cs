/*
 * Wraps a gateway iSCSI initiator group together with the storage cluster id and the domain id it
 * belongs to. The three values are fixed when the object is built. Name is copied once from the
 * group and can then be changed on its own.
 */
using System;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class iSCSIinitiatorGroup
    {

        public long StorageCluster { get { return myStorageCluster; } }
        private long myStorageCluster;

        public System.Guid DomainID { get { return myDomainId; } }
        private System.Guid myDomainId;

        public TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayISCSIInitiatorGroup ISCSIinitiatorGroup { get { return myiSCSIinitiatorGroup; } }
        private TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayISCSIInitiatorGroup myiSCSIinitiatorGroup;

        public String Name { get; set; }

        internal iSCSIinitiatorGroup(long theStorageCluster, Guid theDomainId, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayISCSIInitiatorGroup theInitiatorGroup)
        {
            myStorageCluster = theStorageCluster;
            myDomainId = theDomainId;
            myiSCSIinitiatorGroup = theInitiatorGroup;
            // A null group gives an empty name. Later assignments to Name are not written to the
            // wrapped group.
            Name = (theInitiatorGroup == null) ? String.Empty : theInitiatorGroup.Name;
        }

    }
}
