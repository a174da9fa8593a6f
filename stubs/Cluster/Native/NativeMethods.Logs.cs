// Stand-in for the native management client library (see README): the bootstrap service's log
// and configuration files, read in pieces by position. Not part of the product.
using System;
using System.Collections.Generic;
using System.Text;
using Cluster.Simulation;
using BootstrapManagementInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.BootstrapManagementInternal;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using LogTarget = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogTarget;
using LogType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.LogType;
using Software = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// A piece of a log that a read request reads from its position.
    /// </summary>
    sealed class LogPiece
    {
      internal ulong myPosition;
      internal byte[] myData;
    }

    /// <summary>
    /// The read requests by cookie, until their End takes the piece.
    /// </summary>
    static readonly Dictionary<ulong, LogPiece> ourLogPieces = new Dictionary<ulong, LogPiece>();

    internal static ErrorCode BootstrapGetLogInfo(BootstrapManagementInternal* self, uint theTargetServer, LogTarget theTarget, LogType theType, SortedDictionary<DateTime, long> theFiles)
    {
      return (ErrorCode)NodeRead(0, theTargetServer, theNode =>
      {
        foreach (KeyValuePair<DateTime, long> file in theNode.LogFiles(theTarget, theType))
          theFiles[file.Key] = file.Value;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// At most theSize bytes of theFile from thePosition; the next position follows them, and
    /// at the end nothing is read.
    /// </summary>
    static byte[] Piece(byte[] theFile, ulong thePosition, uint theSize)
    {
      long start = (long)Math.Min(thePosition, (ulong)theFile.Length);
      byte[] piece = new byte[Math.Min(theSize, theFile.Length - start)];
      Array.Copy(theFile, start, piece, 0, piece.Length);
      return piece;
    }

    static void CopyPiece(byte[] thePiece, byte[] theBuffer, ulong thePosition, uint* theBytesWritten, ulong* theNextPosition)
    {
      Array.Copy(thePiece, theBuffer, Math.Min(thePiece.Length, theBuffer.Length));
      *theBytesWritten = (uint)Math.Min(thePiece.Length, theBuffer.Length);
      *theNextPosition = thePosition + *theBytesWritten;
    }

    static ErrorCode ReadLog(SimulatedNode theNode, LogTarget theTarget, LogType theType, DateTime theDate, ulong thePosition, string theFilter, uint theSize, out byte[] thePiece)
    {
      byte[] file = theNode.LogFile(theTarget, theType, theDate, theFilter);
      thePiece = (file == null) ? null : Piece(file, thePosition, theSize);
      return (file == null) ? ErrorCode.NotFound : ErrorCode.None;
    }

    internal static ErrorCode BootstrapReadLog(BootstrapManagementInternal* self, uint theTargetServer, LogTarget theTarget, LogType theType, DateTime theDate, ulong thePosition, string theFilter, byte[] theBuffer, uint theSize, uint* theBytesWritten, ulong* theNextPosition)
    {
      byte[] piece = null;
      *theBytesWritten = 0;
      *theNextPosition = thePosition;
      ErrorCode error = (ErrorCode)NodeRead(0, theTargetServer, theNode => ReadLog(theNode, theTarget, theType, theDate, thePosition, theFilter, theSize, out piece));
      if (error == ErrorCode.None)
        CopyPiece(piece, theBuffer, thePosition, theBytesWritten, theNextPosition);
      return error;
    }

    /// <summary>
    /// The node reads the piece shortly after; End hands it over with the position after it.
    /// </summary>
    internal static ErrorCode BootstrapReadLogBegin(BootstrapManagementInternal* self, uint theTargetServer, LogTarget theTarget, LogType theType, DateTime theDate, ulong thePosition, string theFilter, uint theSize, ulong* theCookie)
    {
      LogPiece piece = new LogPiece { myPosition = thePosition };
      ulong cookie = 0;
      ErrorCode error = (ErrorCode)NodeRead(0, theTargetServer, theNode =>
      {
        cookie = SimulatedRequest.Begin(theNode, () => (int)ReadLog(theNode, theTarget, theType, theDate, thePosition, theFilter, theSize, out piece.myData));
        lock (ourLogPieces)
          ourLogPieces[cookie] = piece;
        return ErrorCode.Pending;
      });
      *theCookie = cookie;
      return error;
    }

    internal static ErrorCode BootstrapReadLogEnd(BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds, byte[] theBuffer, uint theSize, uint* theBytesWritten, ulong* theNextPosition)
    {
      *theBytesWritten = 0;
      *theNextPosition = 0;
      ErrorCode error = (ErrorCode)EndRequest(theCookie, theTimeoutMilliseconds);
      if (error == ErrorCode.Pending)
        return error;
      LogPiece piece;
      lock (ourLogPieces)
      {
        if (!ourLogPieces.Remove(theCookie, out piece))
          return ErrorCode.NotFound;
      }
      *theNextPosition = piece.myPosition;
      if (error == ErrorCode.None)
        CopyPiece(piece.myData, theBuffer, piece.myPosition, theBytesWritten, theNextPosition);
      return error;
    }

    internal static ErrorCode BootstrapDeleteLog(BootstrapManagementInternal* self, uint theTargetServer, LogTarget theTarget, LogType theType, DateTime[] theDates)
    {
      return NodeCommand(0, theTargetServer, "delete " + theTarget + " " + theType + " logs of " + theDates.Length + " days", theNode =>
      {
        ErrorCode error = ErrorCode.None;
        foreach (DateTime date in theDates)
        {
          if (!theNode.DeleteLog(theTarget, theType, date))
            error = ErrorCode.NotFound;
        }
        return error;
      });
    }

    /// <summary>
    /// A configuration file as the node writes it from the configuration it holds, one name=value
    /// line each: the cluster or the server part of the service, the server part with the node's
    /// own addresses as GetConfig gives them; NotFound where the node does not run the service.
    /// </summary>
    static byte[] ConfigFile(SimulatedNode theNode, TALDERIXApp_BootstrapCommon.ConfigFile theFile)
    {
      bool isGateway = theFile == TALDERIXApp_BootstrapCommon.ConfigFile.Gateway_Cluster || theFile == TALDERIXApp_BootstrapCommon.ConfigFile.Gateway_Server;
      if (theFile == TALDERIXApp_BootstrapCommon.ConfigFile.None || !theNode.Has(isGateway ? Software.Gateway : Software.ObjectStore) || theNode.ClusterAddress == 0)
        return null;
      StringBuilder file = new StringBuilder();
      string kind = isGateway ? "Gateway" : "ObjectStore";
      if (theFile == TALDERIXApp_BootstrapCommon.ConfigFile.ObjectStore_Cluster || theFile == TALDERIXApp_BootstrapCommon.ConfigFile.Gateway_Cluster)
      {
        file.AppendFormat("Name={0}\n", theNode.ConfigValue(kind + "ClusterConfig", "Name"));
        file.AppendFormat("ClusterAddress={0}\n", theNode.ConfigValue(kind + "ClusterConfig", "ClusterAddress"));
        file.AppendFormat("ConfigVersion={0}\n", isGateway ? theNode.GatewayClusterConfigVersion : theNode.ClusterConfigVersion);
      }
      else
      {
        file.AppendFormat("ServerLabel={0}\n", theNode.ConfigValue(kind + "ServerConfig", "ServerLabel"));
        file.AppendFormat("ManagementIp={0}\n", ClusterSettings.ToAddress(theNode.ServerName));
        file.AppendFormat("ServerIp={0}\n", ClusterSettings.ToAddress(theNode.PrivateServerName));
        file.AppendFormat("ConfigVersion={0}\n", isGateway ? theNode.GatewayServerConfigVersion : theNode.ServerConfigVersion);
      }
      return Encoding.UTF8.GetBytes(file.ToString());
    }

    internal static ErrorCode BootstrapReadConfigFile(BootstrapManagementInternal* self, uint theTargetServer, TALDERIXApp_BootstrapCommon.ConfigFile theFile, ulong thePosition, byte[] theBuffer, uint theSize, uint* theBytesWritten, ulong* theNextPosition)
    {
      byte[] file = null;
      *theBytesWritten = 0;
      *theNextPosition = thePosition;
      ErrorCode error = (ErrorCode)NodeRead(0, theTargetServer, theNode =>
      {
        file = ConfigFile(theNode, theFile);
        return (file == null) ? ErrorCode.NotFound : ErrorCode.None;
      });
      if (error == ErrorCode.None)
        CopyPiece(Piece(file, thePosition, theSize), theBuffer, thePosition, theBytesWritten, theNextPosition);
      return error;
    }
  }
}
