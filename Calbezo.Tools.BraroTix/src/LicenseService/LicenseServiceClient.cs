using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace Calbezo.Tools.BraroTix.LicenseService
{
    /// <summary>
    /// Client proxy of the vendor's licence service; each call goes to the service over the
    /// binding and address given.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    partial class LicenseServiceClient : ClientBase<ILicenseService>, ILicenseService
    {
        public LicenseServiceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public string ActivateLicense(string Ticket)
        {
            return base.Channel.ActivateLicense(Ticket);
        }

        public bool VerifyLicense(string Ticket)
        {
            return base.Channel.VerifyLicense(Ticket);
        }
    }
}
