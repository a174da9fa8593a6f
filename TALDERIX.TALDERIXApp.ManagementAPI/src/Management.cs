/*
 * Starts and stops the native management library on one local address, and lists this machine's
 * IPv4 network interfaces in the form NetworkInfo uses. Start allocates the native object and
 * keeps it only if the address check passes; Stop frees it and shuts the library down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  unsafe public class Management : System.IDisposable
  {
    private void* myInternal = (void*)0;

    public Management()
    {
    }

    /// <summary>
    /// Starts the management library on a local interface; an address that is not this machine's
    /// gives UnknownError (the native InitializationFailed has no public code).
    /// </summary>
    unsafe public ManagementErrorCode Start(System.Net.IPAddress theLocalAddress)
    {
      TALDERIXApp_BootstrapCommon.IPAddress address = new TALDERIXApp_BootstrapCommon.IPAddress((uint)CLRHelper.ToServerName(theLocalAddress));
      // The native object is allocated here and freed again if the address check fails, so
      // myInternal only ever holds an object that passed the check.
      ManagementInternal* management = (ManagementInternal*)Module1.@new((ulong)sizeof(ManagementInternal));
      TALDERIXAppManagementErrorCode error = Module1.ManagementCheckAddress(management, &address);
      if (error != TALDERIXAppManagementErrorCode.None)
      {
        Module1.delete(management);
        return CLRHelper.ToError(error);
      }
      myInternal = management;
      return ManagementErrorCode.None;
    }

    /// <summary>
    /// This machine's network interfaces that have an IPv4 address, one entry each.
    /// </summary>
    public static ManagementErrorCode GetNetworkInterfaces(List<NetworkInfo> theInterfaces)
    {
      foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
      {
        IPInterfaceProperties properties = networkInterface.GetIPProperties();
        // Only the first IPv4 unicast address counts, so an interface with several IPv4 addresses
        // reports just its first one.
        UnicastIPAddressInformation unicast = properties.UnicastAddresses.FirstOrDefault(theAddress => theAddress.Address.AddressFamily == AddressFamily.InterNetwork);
        if (unicast == null)
          continue;
        NetworkInfo info = new NetworkInfo();
        info.Name = networkInterface.Name;
        info.Index = properties.GetIPv4Properties().Index;
        // The MAC bytes are folded in order with the first byte highest, so 00-11-22-33-44-55
        // becomes 0x001122334455.
        info.MacAddress = networkInterface.GetPhysicalAddress().GetAddressBytes().Aggregate(0ul, (theValue, theByte) => (theValue << 8) | theByte);
        // Speed can be negative where the platform does not know it; that becomes 0.
        info.LinkSpeed = (UInt64)Math.Max(networkInterface.Speed, 0);
        info.MTU = (UInt16)properties.GetIPv4Properties().Mtu;
        info.Address = ToAddress(unicast.Address);
        info.Netmask = ToAddress(unicast.IPv4Mask);
        // With no IPv4 gateway or DNS server the lookup gives null, which is passed to ToAddress
        // as is.
        info.Gateway = ToAddress(properties.GatewayAddresses.Select(theGateway => theGateway.Address).FirstOrDefault(theAddress => theAddress.AddressFamily == AddressFamily.InterNetwork));
        info.DnsServer = ToAddress(properties.DnsAddresses.FirstOrDefault(theAddress => theAddress.AddressFamily == AddressFamily.InterNetwork));
        // Entries are added to the caller's list, which is not cleared first.
        theInterfaces.Add(info);
      }
      return ManagementErrorCode.None;
    }

    /// <summary>
    /// The address as NetworkInfo holds it (first octet in the lowest byte); 0 for none.
    /// </summary>
    static Int64 ToAddress(System.Net.IPAddress theAddress)
    {
      return CLRHelper.ToIPAddress((uint)CLRHelper.ToServerName(theAddress));
    }

    private void Destroy() // destructor
    {
      Stop();
    }

    unsafe public void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
      // Shutdown runs on every Stop, even when Start never succeeded.
      NativeMethods.Shutdown();
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Stop();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
