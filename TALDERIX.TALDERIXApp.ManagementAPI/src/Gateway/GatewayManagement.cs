/*
 * Keeps the status callback and interval given to Start and hands them to every GatewayCluster
 * that AddCluster creates and starts; it creates no native object of its own. A cluster is taken
 * down with PrepareRemoveCluster and then RemoveCluster.
 */
using System;
using System.Net;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway
{
  unsafe public class GatewayManagement : System.IDisposable
  {
    GatewayStatusDelegate myStatusCallback = null;
    int myStatusInterval;
    void* myInternal  = null;

    public GatewayManagement()
    {
    }

    unsafe void Destroy() // destructor
    {
    }

    unsafe public ManagementErrorCode Start(GatewayStatusDelegate theStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myStatusCallback = theStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      return ManagementErrorCode.None;
    }

    unsafe public void Stop()
    {
    }

    /// <summary>
    /// Before Start the callback is null, and a cluster added then drops every status report in
    /// OnStatus.
    /// </summary>
    public GatewayCluster AddCluster(IPAddress theClusterAddress)
    {
      GatewayCluster cluster = new GatewayCluster();
      cluster.Start(theClusterAddress, myStatusCallback, myStatusInterval);
      return cluster;
    }

    public void PrepareRemoveCluster(GatewayCluster theCluster)
    {
      theCluster.PrepareToStop();
    }

    public void RemoveCluster(GatewayCluster theCluster)
    {
      theCluster.Stop();
      if (theCluster != null)
        theCluster.Dispose();
    }

    protected virtual new void Dispose(bool theDisposing)
    {
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
