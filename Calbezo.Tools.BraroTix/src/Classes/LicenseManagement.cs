/*
 * Activates a license through a remote service using one shared client, created once with a basic
 * HTTP binding over transport security. ActivateLicense passes the given string to the service and
 * returns its reply, or null if the call throws, and Stop closes the client only when it is open.
 */
using System;
using System.Windows;
using System.ServiceModel;
using Calbezo.Tools.BraroTix.LicenseService;
using System.Diagnostics;
using System.ServiceModel.Channels;

namespace Calbezo.Tools.BraroTix.Classes
{
    public class LicenseManagement
    {
        private static LicenseServiceClient myClient;
        
        /// <summary>
        /// The static constructor runs before first use, so every call shares this single client.
        /// </summary>
        static LicenseManagement()
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
            EndpointAddress address = new EndpointAddress("https://license.example/LicenseService.svc");
            myClient = new LicenseServiceClient(binding, address);
        }

        public static string ActivateLicense(string theTicket)
        {
            string secret = string.Empty;
            try
            {
                secret = myClient.ActivateLicense(theTicket);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[LicenseManagement::ActivateLicense] " + exception);
                // Null marks a failed call, so callers can tell it apart from an empty reply from
                // the service.
                return null;
            }
            return secret;
        }
        
        public static void Stop()
        {
            if(myClient != null && myClient.State == CommunicationState.Opened)
            {
                myClient.Close();
            }
        }
    }
}
