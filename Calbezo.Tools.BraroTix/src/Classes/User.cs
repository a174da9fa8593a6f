/*
 * Pairs a gateway domain member with the ID of its domain and a metadata object. The two-argument
 * constructor supplies a new empty metadata object, and only the metadata can be replaced after
 * construction.
 */
using System;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class User
    {
        public Guid DomainID
        {
            get;
            private set;
        }
        public GatewayDomainMember GatewayDomainMember
        {
            get;
            private set;
        }
        public GatewayDomainMemberMetadata GatewayDomainMemberMetadata
        {
            get;
            set;
        }

        internal User(Guid theDomainId, GatewayDomainMember theGatewayDomainMember)
        {
            DomainID = theDomainId;
            GatewayDomainMember = theGatewayDomainMember;
            GatewayDomainMemberMetadata = new GatewayDomainMemberMetadata();
        }

        internal User(Guid theDomainId, GatewayDomainMember theGatewayDomainMember, GatewayDomainMemberMetadata theMetadata)
        {
            DomainID = theDomainId;
            GatewayDomainMember = theGatewayDomainMember;
            // Unlike the two-argument constructor, this one stores the given metadata as passed,
            // including null.
            GatewayDomainMemberMetadata = theMetadata;
        }
    }
}
