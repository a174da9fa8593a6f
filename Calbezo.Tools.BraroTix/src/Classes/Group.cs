/*
 * Wraps a gateway domain group with its storage cluster and domain id for display, copying the
 * group's name at construction and raising PropertyChanged whenever the selection flag is set, so
 * a bound view can track which groups are selected.
 */
using System;
using System.ComponentModel;

namespace Calbezo.Tools.BraroTix.Classes
{
  /// <summary>
  /// Wrapper class around the GatewayDomainGroup
  /// </summary>
  internal class Group : INotifyPropertyChanged
  {
    private long myStorageCluster;
    private Guid myDomainId;

    public long StorageCluster => myStorageCluster;
    public Guid DomainID => myDomainId;

    public string Name { get; private set; }

    public bool IsSelected
    {
      get { return myIsSelected; }
      set
      {
        myIsSelected = value;
        // Raised on every set, even when the value is unchanged.
        this.NotifyPropertyChanged("IsSelected");
      }
    }

    private bool myIsSelected { get; set; }

    public TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGroup GatewayDomainGroup => myGatewayDomainGroup;

    private TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGroup myGatewayDomainGroup;

    internal Group(long theStorageCluster, Guid theDomainId, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGroup theGatewayDomainGroup)
    {
      this.myStorageCluster = theStorageCluster;
      this.myDomainId = theDomainId;
      this.myGatewayDomainGroup = theGatewayDomainGroup;

      // A null group yields an empty name; Name is assigned only here, so it keeps this value.
      this.Name = (theGatewayDomainGroup == null ? string.Empty : theGatewayDomainGroup.Name);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName)
    {
      // Skips the call when there are no subscribers, since invoking a null event delegate would
      // throw.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
