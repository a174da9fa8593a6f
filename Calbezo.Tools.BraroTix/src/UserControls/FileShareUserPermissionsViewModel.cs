using System;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// One domain member given access to a file share, as a row of the share's user grid.
    /// </summary>
    public class FileShareUserPermissionsViewModel
    {
        private GatewayDomainMember myDomainMember;

        public FileShareUserPermissionsViewModel(GatewayDomainMember theDomainMember)
        {
            myDomainMember = theDomainMember;
        }

        public String Name
        {
            get { return myDomainMember.Name; }
        }

        internal GatewayDomainMember DomainMember
        {
            get { return myDomainMember; }
        }
    }
}
