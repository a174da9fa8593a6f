// Stand-in for the cluster's servers (see README): one simulated node, its disks and its log. Not
// part of the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Cluster.Simulation
{
  /// <summary>
  /// One node of the settings file. Its state is guarded by the node itself (lock (node)).
  /// </summary>
  internal sealed partial class SimulatedNode
  {
    internal uint ServerName;
    internal uint PrivateServerName;
    internal string HostName;
    /// <summary>
    /// The multicast address of the node's cluster as a server name; 0 while it is in none.
    /// </summary>
    internal uint ClusterAddress;
    internal TALDERIXApp_BootstrapCommon.SoftwareComponent Components;
    internal TALDERIXApp_BootstrapCommon.OsType OsType;
    internal ulong FirmwareVersion;
    internal ulong IsoVersion;
    internal ulong KernelVersion;
    internal ulong ObjectStoreVersion;
    internal ulong GatewayVersion;
    internal uint ServiceIssues;
    /// <summary>
    /// How far the node's clock runs ahead of this machine's.
    /// </summary>
    internal TimeSpan ClockOffset;
    internal uint MemoryTotalKb;
    internal uint MemoryFreeKb;
    /// <summary>
    /// The use of the log disk and of the boot disk, as the status reports it (the console alerts
    /// above 217).
    /// </summary>
    internal byte DiskLogPercentUsed;
    internal byte DiskBootPercentUsed;
    /// <summary>
    /// Bit 7: an update runs; bits 0-3: its step.
    /// </summary>
    internal byte UpdateStatus;
    /// <summary>
    /// When a running update may end; it ends at the next discovery that reports it.
    /// </summary>
    internal DateTime UpdateEnd;
    /// <summary>
    /// The firmware package last uploaded, which an update installs; null before any.
    /// </summary>
    internal byte[] FirmwarePackage;
    internal DateTime StartTime;
    /// <summary>
    /// Until when the node restarts after leaving its cluster; discovery does not see it meanwhile.
    /// </summary>
    internal DateTime RestartEnd;
    /// <summary>
    /// False once the node is shut down: it answers nothing.
    /// </summary>
    internal bool PoweredOn = true;
    /// <summary>
    /// The state of the node's object-store part and of its gateway part: each part goes online
    /// and offline on its own.
    /// </summary>
    internal TALDERIXApp_Common.NodeState ObjectStoreState;
    internal TALDERIXApp_Common.NodeState GatewayState;
    internal readonly List<SimulatedDisk> Disks = new List<SimulatedDisk>();
    internal readonly List<string> Log = new List<string>();
    internal short ClusterConfigVersion;
    internal short ServerConfigVersion;
    /// <summary>
    /// Operations served, by kind (the 16 storage operation counters of the status).
    /// </summary>
    internal readonly ulong[] StorageOperations = new ulong[16];
    /// <summary>
    /// Operations of every kind that passed the node's directory.
    /// </summary>
    internal ulong DirectoryOperations;
    /// <summary>
    /// File-system operations the node's gateway served, by kind.
    /// </summary>
    internal readonly ulong[] GatewayOperations = new ulong[Enum.GetValues(typeof(GatewayOperation)).Length];
    /// <summary>
    /// The gateway's reads by size: under 1, 2, 4, 8, 16, 32, 64 and 128 KB, and bigger.
    /// </summary>
    internal readonly ulong[] GatewayReads = new ulong[9];
    internal ulong GatewayReadBytes;
    internal ulong GatewayWriteBytes;

    internal SimulatedNode(XElement theElement)
    {
      ServerName = ClusterSettings.ToServerName(IPAddress.Parse((string)theElement.Attribute("address")));
      PrivateServerName = ClusterSettings.ToServerName(IPAddress.Parse((string)theElement.Attribute("private")));
      HostName = (string)theElement.Attribute("hostname");
      string cluster = (string)theElement.Attribute("cluster");
      ClusterAddress = (cluster == null) ? 0 : ClusterSettings.ToServerName(IPAddress.Parse(cluster));
      // A node of a configured cluster has had its configurations published once.
      if (ClusterAddress != 0)
        ClusterConfigVersion = ServerConfigVersion = GatewayClusterConfigVersion = GatewayServerConfigVersion = 1;
      Components = (TALDERIXApp_BootstrapCommon.SoftwareComponent)Enum.Parse(typeof(TALDERIXApp_BootstrapCommon.SoftwareComponent), (string)theElement.Attribute("roles") ?? "0");
      OsType = (TALDERIXApp_BootstrapCommon.OsType)Enum.Parse(typeof(TALDERIXApp_BootstrapCommon.OsType), (string)theElement.Attribute("os") ?? "Linux");
      FirmwareVersion = ToVersion((string)theElement.Attribute("firmware"));
      IsoVersion = ToVersion((string)theElement.Attribute("iso"));
      KernelVersion = ToVersion((string)theElement.Attribute("kernel"));
      ObjectStoreVersion = ToVersion((string)theElement.Attribute("objectStore"));
      GatewayVersion = ToVersion((string)theElement.Attribute("gateway"));
      string state = (string)theElement.Attribute("state") ?? ((ClusterAddress == 0) ? "Offline" : "Online");
      ObjectStoreState = GatewayState = (TALDERIXApp_Common.NodeState)Enum.Parse(typeof(TALDERIXApp_Common.NodeState), state);
      StartTime = DateTime.UtcNow;
      ulong diskSize = (ulong)((int?)theElement.Attribute("diskSizeGB") ?? 0) * 1000000000ul;
      int storageDisks = (int?)theElement.Attribute("storageDisks") ?? 0;
      for (int slot = 0, prefix = 0; slot < storageDisks; slot++)
      {
        // The prefixes 0-255 split as AutoConfigDiskWindow splits them over disks of one size:
        // each but the last takes one plus its share of what is left less one per disk left; the
        // last takes the rest (4 disks: 64 each).
        int count = (slot == storageDisks - 1) ? 256 - prefix : (256 - prefix - (storageDisks - slot)) / (storageDisks - slot) + 1;
        Disks.Add(new SimulatedDisk(TALDERIXApp_Common.DiskSlotType.Storage, (ushort)slot, diskSize) { PrefixStart = (byte)prefix, PrefixEnd = (byte)(prefix + count - 1) });
        prefix += count;
      }
      for (int slot = 0; slot < ((int?)theElement.Attribute("cacheDisks") ?? 0); slot++)
        Disks.Add(new SimulatedDisk(TALDERIXApp_Common.DiskSlotType.Cache, (ushort)slot, diskSize));
      ReadSpares(theElement, diskSize);
      ReadAlertInputs(theElement);
      Write("Node {0} started, state {1}", HostName, ObjectStoreState);
      WriteOs("System", "{0} started", OsType);
    }

    /// <summary>
    /// What the settings file gives the console's alerts to see: the clock offset in seconds, the
    /// service issues, the memory (16 GB, 8 GB free unless given), the log and boot disk use (none
    /// unless given) and a storage slot whose disk is in error or answers slowly.
    /// </summary>
    void ReadAlertInputs(XElement theElement)
    {
      ClockOffset = TimeSpan.FromSeconds((double?)theElement.Attribute("clockOffset") ?? 0);
      ServiceIssues = (uint)Enum.Parse(typeof(TALDERIXApp_BootstrapCommon.ServiceIssues), (string)theElement.Attribute("serviceIssues") ?? "0");
      MemoryTotalKb = (uint)(((double?)theElement.Attribute("memoryGB") ?? 16) * 1024 * 1024);
      MemoryFreeKb = (uint)(((double?)theElement.Attribute("freeMemoryGB") ?? 8) * 1024 * 1024);
      DiskLogPercentUsed = (byte)((int?)theElement.Attribute("logDiskUsed") ?? 0);
      DiskBootPercentUsed = (byte)((int?)theElement.Attribute("bootDiskUsed") ?? 0);
      int? slot = (int?)theElement.Attribute("errorDisk");
      if (slot != null)
        FindDisk(TALDERIXApp_Common.DiskSlotType.Storage, (ushort)slot).SlotState = TALDERIXApp_Common.DiskSlotState.Error;
      slot = (int?)theElement.Attribute("slowDisk");
      if (slot != null)
        FindDisk(TALDERIXApp_Common.DiskSlotType.Storage, (ushort)slot).LongResponse = true;
    }

    /// <summary>
    /// "major.minor.day.second" as the cluster sends it: major and minor in the top two bytes,
    /// the day in the next 16 bits and the second in the low 32 bits.
    /// </summary>
    static ulong ToVersion(string theVersion)
    {
      if (theVersion == null)
        return 0;
      System.Version version = System.Version.Parse(theVersion);
      return ((ulong)version.Major << 56) | ((ulong)version.Minor << 48) | ((ulong)version.Build << 32) | (uint)version.Revision;
    }

    /// <summary>
    /// Gives the node the versions in the package's ObjectStore, Gateway and Bootstrap
    /// "Linux64/Version" entries (text as in the settings file); a part the package leaves out
    /// keeps its version; a file that is no zip, or a version that does not read, ends the install
    /// there, in the node's log.
    /// </summary>
    internal void InstallPackage()
    {
      try
      {
        using (ZipArchive package = new ZipArchive(new MemoryStream(FirmwarePackage)))
        {
          ObjectStoreVersion = PackageVersion(package, "ObjectStore", ObjectStoreVersion);
          GatewayVersion = PackageVersion(package, "Gateway", GatewayVersion);
          FirmwareVersion = PackageVersion(package, "Bootstrap", FirmwareVersion);
        }
      }
      catch (Exception exception) when (exception is InvalidDataException || exception is FormatException)
      {
        Write("Firmware package unreadable: {0}", exception.Message);
      }
    }

    static ulong PackageVersion(ZipArchive thePackage, string thePart, ulong theVersion)
    {
      ZipArchiveEntry entry = thePackage.GetEntry(thePart + "/Linux64/Version");
      if (entry == null)
        return theVersion;
      using (StreamReader reader = new StreamReader(entry.Open(), System.Text.Encoding.ASCII))
        return ToVersion(reader.ReadToEnd().Trim());
    }

    internal bool Has(TALDERIXApp_BootstrapCommon.SoftwareComponent theComponent)
    {
      return (Components & theComponent) != 0;
    }

    /// <summary>
    /// The state of the part: the gateway part's for Gateway, the object-store part's otherwise.
    /// </summary>
    internal ref TALDERIXApp_Common.NodeState State(TALDERIXApp_BootstrapCommon.SoftwareComponent thePart)
    {
      if (thePart == TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway)
        return ref GatewayState;
      return ref ObjectStoreState;
    }

    /// <summary>
    /// The disk in the given 0-based slot of the given type, or null.
    /// </summary>
    internal SimulatedDisk FindDisk(TALDERIXApp_Common.DiskSlotType theType, ushort theSlot)
    {
      return Disks.Find(theDisk => theDisk.Type == theType && theDisk.Slot == theSlot);
    }

    /// <summary>
    /// Changes whenever a slot of the given type (None: any disk) or the bytes the storage disks
    /// hold change, so a caller knows to read the slots again.
    /// </summary>
    internal Guid DiskChecksum(TALDERIXApp_Common.DiskSlotType theType)
    {
      List<byte> bytes = new List<byte>();
      foreach (SimulatedDisk disk in Disks)
      {
        if (theType == TALDERIXApp_Common.DiskSlotType.None || disk.Type == theType)
          bytes.AddRange(new byte[] { (byte)disk.Slot, (byte)disk.SlotState, (byte)disk.State, (byte)disk.Health, disk.Identify ? (byte)1 : (byte)0 });
      }
      // The storage disks also hold the bytes of the node's copies, which their used space shows.
      SimulatedCluster cluster = SimulatedCluster.Find(ClusterAddress);
      if (theType == TALDERIXApp_Common.DiskSlotType.Storage && cluster != null)
        bytes.AddRange(BitConverter.GetBytes(cluster.HeldBytes(ServerName)));
      return new Guid(MD5.HashData(bytes.ToArray()));
    }

    /// <summary>
    /// Counts an operation the node's gateway served, with the bytes it read or wrote.
    /// </summary>
    internal void Count(GatewayOperation theOperation, ulong theBytes)
    {
      Interlocked.Increment(ref GatewayOperations[(int)theOperation]);
      if (theOperation == GatewayOperation.Read)
      {
        int size = 0;
        while (size < GatewayReads.Length - 1 && theBytes >= (1024ul << size))
          size++;
        Interlocked.Increment(ref GatewayReads[size]);
        Interlocked.Add(ref GatewayReadBytes, theBytes);
      }
      else
        Interlocked.Add(ref GatewayWriteBytes, theBytes);
    }

    /// <summary>
    /// Adds a line to the node's bootstrap system log, as the node's services do for each command
    /// and change; a failed command is an Error line.
    /// </summary>
    internal void Write(string theFormat, params object[] theArguments)
    {
      string text = string.Format(theFormat, theArguments);
      Add(Log, (text.StartsWith("Command ") && text.Contains(" failed: ")) ? "Error" : "Info", "Bootstrap", text);
    }
  }

  /// <summary>
  /// The kinds of StorageOperations that the stand-in serves, with the values of
  /// ManagementAPI.StorageOperationTypes.
  /// </summary>
  internal enum StorageOperation
  {
    GetFileInfo = 1,
    Open = 2,
    Close = 3,
    Create = 4,
    Delete = 6,
    ReadBlock = 7,
    Write = 8,
    OpenReadClose = 0xc,
  }

  /// <summary>
  /// The kinds of file-system operations that a simulated gateway serves. It keeps no cache, so
  /// each goes to the object store: a folder listing or a file's properties read metadata there,
  /// a new folder writes its envelope, an export the folder's metadata, and a read the object.
  /// </summary>
  internal enum GatewayOperation
  {
    Readdir,
    Getattr,
    Setattr,
    Create,
    Read,
  }

  /// <summary>
  /// One disk slot of a node; slots count from 0 per type, as the native layer numbers them.
  /// </summary>
  internal sealed partial class SimulatedDisk
  {
    internal TALDERIXApp_Common.DiskSlotType Type;
    internal ushort Slot;
    internal TALDERIXApp_Common.DiskSlotState SlotState = TALDERIXApp_Common.DiskSlotState.Online;
    internal TALDERIXApp_Common.DiskState State = TALDERIXApp_Common.DiskState.Online;
    internal TALDERIXApp_Common.DiskHealth Health = TALDERIXApp_Common.DiskHealth.Healthy;
    internal ulong Size;
    /// <summary>
    /// The identify LED.
    /// </summary>
    internal bool Identify;
    /// <summary>
    /// The disk answers slowly: the status reports a long response for its slot.
    /// </summary>
    internal bool LongResponse;

    internal SimulatedDisk(TALDERIXApp_Common.DiskSlotType theType, ushort theSlot, ulong theSize)
    {
      Type = theType;
      Slot = theSlot;
      Size = theSize;
    }
  }
}
