// Stand-in for the cluster's servers (see README): the configurations a node holds, the addresses
// of its disks and enclosure and the networks its gateway reports. Not part of the product.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Cluster.Simulation
{
  internal sealed partial class SimulatedNode
  {
    /// <summary>
    /// The configurations the node holds, by the name of the configuration's type, each as its
    /// named values: the last one set, or at first what the node knows from the settings file.
    /// </summary>
    readonly Dictionary<string, Dictionary<string, object>> myConfigs = new Dictionary<string, Dictionary<string, object>>();
    internal short GatewayClusterConfigVersion;
    internal short GatewayServerConfigVersion;
    /// <summary>
    /// The cluster's COS bucket is owned by another cluster (the cosConflict attribute).
    /// </summary>
    internal bool CosConflict;

    /// <summary>
    /// Disks in no slot, new to the node (the spareDisks attribute), and the COS conflict of the settings file.
    /// </summary>
    void ReadSpares(XElement theElement, ulong theDiskSize)
    {
      for (int count = 0; count < ((int?)theElement.Attribute("spareDisks") ?? 0); count++)
        Disks.Add(new SimulatedDisk(TALDERIXApp_Common.DiskSlotType.None, ushort.MaxValue, theDiskSize) { SlotState = TALDERIXApp_Common.DiskSlotState.New, State = TALDERIXApp_Common.DiskState.None });
      CosConflict = (bool?)theElement.Attribute("cosConflict") ?? false;
    }

    /// <summary>
    /// Writes the configuration's values into theConfig, field by field; a server configuration
    /// gives the node's own private and management addresses, whatever the last one set carried.
    /// As the node's own fields hold them, a text the configuration was not given is empty and an
    /// unset console password is zero bytes (its field has room for the SHA-512 crypt string the
    /// console sets).
    /// </summary>
    internal void GetConfig(object theConfig)
    {
      Dictionary<string, object> values;
      if (!myConfigs.TryGetValue(theConfig.GetType().Name, out values))
        values = DefaultConfig(theConfig.GetType().Name);
      Fill(theConfig, values);
      if (!theConfig.GetType().Name.EndsWith("ClusterConfig"))
        Fill(theConfig, new Dictionary<string, object> { { "ServerIp", ClusterSettings.ToAddress(PrivateServerName) }, { "ManagementIp", ClusterSettings.ToAddress(ServerName) } });
      foreach (FieldInfo field in theConfig.GetType().GetFields())
      {
        if (field.GetValue(theConfig) == null && field.FieldType == typeof(string))
          field.SetValue(theConfig, string.Empty);
        else if (field.GetValue(theConfig) == null && field.Name == "ConsolePassword")
          field.SetValue(theConfig, new byte[128]);
      }
    }

    /// <summary>
    /// Keeps the values of theConfig; its version is the one the next status reports.
    /// </summary>
    internal void SetConfig(object theConfig)
    {
      Dictionary<string, object> values = new Dictionary<string, object>();
      foreach (FieldInfo field in theConfig.GetType().GetFields())
      {
        object value = field.GetValue(theConfig);
        values[field.Name] = (value is Array) ? ((Array)value).Clone() : value;
      }
      string kind = theConfig.GetType().Name;
      myConfigs[kind] = values;
      short version = Convert.ToInt16(values.ContainsKey("ClusterConfigVersion") ? values["ClusterConfigVersion"] : values["ConfigVersion"]);
      switch (kind)
      {
        case "ObjectStoreClusterConfig": ClusterConfigVersion = version; break;
        case "ObjectStoreServerConfig": ServerConfigVersion = version; break;
        case "GatewayClusterConfig": GatewayClusterConfigVersion = version; break;
        default: GatewayServerConfigVersion = version; break;
      }
      Write("{0} version {1} set", kind, version);
    }

    /// <summary>
    /// One value of a configuration the node holds (before one is set, what it knows from the
    /// settings file), or null.
    /// </summary>
    internal object ConfigValue(string theKind, string theName)
    {
      Dictionary<string, object> values;
      object value = null;
      if (!myConfigs.TryGetValue(theKind, out values))
        values = DefaultConfig(theKind);
      values.TryGetValue(theName, out value);
      return value;
    }

    /// <summary>
    /// What a node holds before any configuration is set: the version it holds, its cluster's name
    /// and administrator password (from the settings file), address and members (private server
    /// names), and its host name.
    /// </summary>
    Dictionary<string, object> DefaultConfig(string theKind)
    {
      Dictionary<string, object> values = new Dictionary<string, object>();
      SimulatedCluster cluster = SimulatedCluster.Find(ClusterAddress);
      TALDERIXApp_BootstrapCommon.SoftwareComponent component = theKind.StartsWith("Gateway") ? TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway : TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore;
      if (theKind.EndsWith("ClusterConfig"))
      {
        List<uint> members = new List<uint>();
        foreach (SimulatedNode node in SimulatedCluster.AllNodes)
        {
          if (node.ClusterAddress == ClusterAddress && node.Has(component))
            members.Add(node.PrivateServerName);
        }
        string prefix = (component == TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway) ? "Gateway" : "Server";
        values["Primary" + prefix + "Names"] = members.ToArray();
        values["Secondary" + prefix + "Names"] = new uint[0];
        values["ClusterConfigVersion"] = values["ConfigVersion"] = (component == TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway) ? GatewayClusterConfigVersion : ClusterConfigVersion;
        values["Name"] = (cluster == null) ? null : cluster.Name;
        values["AdministratorPassword"] = (cluster == null) ? null : cluster.AdministratorPassword;
        values["ClusterAddress"] = ClusterSettings.ToAddress(ClusterAddress);
        // The gateway serves the object store of its own cluster, named as the console names it
        // (Common.GetServerName of the cluster address: the first octet in the most significant byte).
        values["StorageClusterNames"] = new uint[] { ClusterAddress };
        values["Networks"] = new object[0];
      }
      else
      {
        values["ConfigVersion"] = (component == TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway) ? GatewayServerConfigVersion : ServerConfigVersion;
        values["ServerLabel"] = HostName;
        values["Location"] = new Dictionary<string, object> { { "Location", string.Empty } };
      }
      return values;
    }

    /// <summary>
    /// Sets each field of theObject that the values name; named values become a new object of the
    /// field's type and an empty list of values an empty array.
    /// </summary>
    static void Fill(object theObject, Dictionary<string, object> theValues)
    {
      foreach (FieldInfo field in theObject.GetType().GetFields())
      {
        object value;
        if (!theValues.TryGetValue(field.Name, out value))
          continue;
        if (value is Dictionary<string, object>)
        {
          object inner = Activator.CreateInstance(field.FieldType);
          Fill(inner, (Dictionary<string, object>)value);
          value = inner;
        }
        else if (value is object[])
          value = Array.CreateInstance(field.FieldType.GetElementType(), 0);
        else if (value is Array)
          value = ((Array)value).Clone();
        field.SetValue(theObject, value);
      }
    }

    /// <summary>
    /// The disk of the given host, bus, target and LUN: host and bus 0, the target its place
    /// among the node's disks, LUN 0.
    /// </summary>
    internal SimulatedDisk FindDisk(ushort theHost, ushort theBus, ushort theTarget, ushort theLun)
    {
      if (theHost != 0 || theBus != 0 || theLun != 0 || theTarget >= Disks.Count)
        return null;
      return Disks[theTarget];
    }

    internal byte Target(SimulatedDisk theDisk)
    {
      return (byte)Disks.IndexOf(theDisk);
    }

    /// <summary>
    /// The node's one enclosure holds every disk, in the order of their targets; its own address
    /// is host 1.
    /// </summary>
    internal const byte EnclosureHost = 1;

    internal string EnclosureName
    {
      get { return HostName + " enclosure"; }
    }

    /// <summary>
    /// The interface's flags as the gateway reports them: the interface that holds the node's
    /// private address carries the private network, the one that holds its own address the
    /// management network.
    /// </summary>
    internal TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag GatewayFlags(SimulatedInterface theInterface)
    {
      TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag flags = theInterface.Flags;
      if (theInterface.Address.Contains(ToAddress(PrivateServerName)))
        flags |= TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Private;
      if (theInterface.Address.Contains(ToAddress(ServerName)))
        flags |= TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Management;
      return flags;
    }
  }

  internal sealed partial class SimulatedDisk
  {
    internal byte PrefixStart;
    internal byte PrefixEnd;
    /// <summary>
    /// What the disk reports of itself; set on the copies that a read hands out.
    /// </summary>
    internal byte Target;
    internal string Model;
    internal string Serial;
    internal ulong Used;

    internal SimulatedDisk Copy()
    {
      return (SimulatedDisk)MemberwiseClone();
    }
  }
}
