using System.CodeDom.Compiler;
using System.ServiceModel;
namespace Calbezo.Tools.BraroTix.LicenseService
{
    [ServiceContractAttribute(ConfigurationName="LicenseService.ILicenseService")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    interface ILicenseService
    {

        [OperationContractAttribute(Action="http://tempuri.org/ILicenseService/ActivateLicense", ReplyAction="http://tempuri.org/ILicenseService/ActivateLicenseResponse")]
        string ActivateLicense(string Ticket);
        [OperationContractAttribute(Action="http://tempuri.org/ILicenseService/VerifyLicense", ReplyAction="http://tempuri.org/ILicenseService/VerifyLicenseResponse")]
        bool VerifyLicense(string Ticket);
    }
}
