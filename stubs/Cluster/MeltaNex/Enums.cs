// Stand-in for the native data-path client library (MeltaNex): its enums. TALDERIXAppAPI casts
// them one to one into its public enums, so they carry the same values. Not part of the product.
using System;

namespace MeltaNex
{
  /// <summary>
  /// The codes the stand-in returns, with the values of TALDERIXAppAPI.CalbezoError.
  /// </summary>
  public enum CalbezoError
  {
    None = 0,
    FileNotFound = 3001,
    InvalidOperation = 3005,
    FailedSession = 3011,
  }

  /// <summary>
  /// The values of TALDERIXAppAPI.FileState; the stand-in keeps no sync state.
  /// </summary>
  public enum FileState
  {
  }

  /// <summary>
  /// The values of TALDERIXAppAPI.FileCoding; the stand-in keeps every object whole.
  /// </summary>
  public enum FileCoding
  {
  }

  /// <summary>
  /// Bits of an object in the store. The console reads 0x01 as an extent (a block of a file)
  /// and 0x08 as an envelope (a file-system record).
  /// </summary>
  [Flags]
  public enum ObjectAttributes : uint
  {
    oaBlock = 0x01,
    oaFile = 0x08,
    oaInitialized = 0x40,
    oaForward = 0x80,
  }
}
