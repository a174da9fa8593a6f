using System;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
	/// <summary>
	/// Signature of a logging callback: a file ID, a composite format string and its arguments, so
	/// a caller can route log lines per file.
	/// </summary>
	public delegate void LogHook(System.Guid theFileID, string theLogFormat, params object[] theLogArgs);

	/// <summary>
	/// Codes are grouped by thousands; each ErrorCat value marks the start of its range, so the
	/// category of a code is its value rounded down to the thousand, e.g. 3005 falls under
	/// ErrorCatInfo.
	/// </summary>
	public enum CalbezoError
	{
		None = 0,
		ErrorCatError = 1000,
		ApplicationError = 1001,
		BadCRC = 1002,
		BadStorageFile = 1003,
		ErrorCatWarn = 2000,
		ErrorCatInfo = 3000,
		FileNotFound = 3001,
		InvalidArgument = 3002,
		InvalidDiskState = 3003,
		InvalidFileHandle = 3004,
		InvalidOperation = 3005,
		InvalidServiceState = 3006,
		InvalidSessionState = 3007,
		InvalidVersion = 3008,
		Interrupted = 3009,
		InvalidFileState = 3010,
		FailedSession = 3011,
		OperationTimeout = 3012,
		ServerBusy = 3013,
		NoClusterAgreement = 3014,
		BufferTooSmall = 3015,
		ErrorCatIO = 4000,
		IOFailure = 4001,
		ErrorCatDebug = 5000,
		All = 6000
	}

	/// <summary>
	/// Flags of an object in the store, with the cluster's bits: the console reads oaBlock (0x01)
	/// as an extent and oaFile (0x08) as an envelope.
	/// </summary>
	[Flags]
	public enum ObjectAttributes
	{
		oaInitialled = 0x40,
		oaForward = 0x80,
		oaFile = 0x08,
		oaBlock = 0x01,
	}

	/// <summary>
	/// Values are distinct single bits, so states can be combined with bitwise OR and tested with
	/// AND.
	/// </summary>
	public enum FileState
	{
		/// <summary>
		/// File needs no resync
		/// </summary>
		NONE = 0x0,
		/// <summary>
		/// All data has been written to the Storage
		/// </summary>
		SAVE_OK = 0x01,
		/// <summary>
		/// The file needs a resync of it's data (e.g., new chunks have been written).
		/// </summary>
		OUT_OF_SYNC = 0x02,
		/// <summary>
		/// The File has been marked for deletion
		/// </summary>
		MARKED_FOR_DELETION = 0x04,
		/// <summary>
		/// Delete local copy, servers should not hold a copy of this file.
		/// </summary>
		DELETE_LOCAL_COPY = 0x08,
		/// <summary>
		/// File is incomplete (e.g., a file was under writing, but the host lost connection).
		/// </summary>
		INCOMPLETE = 0x10,
		/// <summary>
		/// Server met some other internal problem.
		/// </summary>
		ERRORED = 0x20,
	}

	/// <summary>
	/// Numbers are grouped by family rather than listed in order: 1x and 4x are RAID5, 2x CRS, 3x
	/// and 5x RAID6. The two numbers in a name appear to be data and total pieces, e.g. RAID6_4_6
	/// leaves two for parity.
	/// </summary>
	public enum FileCoding
	{
		FileCoding_Copies                    =  0,
		FileCoding_DefaultErasure            =  1,
		FileCoding_RAID5_2_3                 = 11,
		FileCoding_RAID5_4_5                 = 12,
		FileCoding_RAID5_6_7                 = 13,
		FileCoding_RAID5_8_9                 = 14,
		FileCoding_RAID5_10_11               = 15,
		FileCoding_RAID5_12_13               = 16,
		FileCoding_RAID5_3_4                 = 41,
		FileCoding_RAID5_5_6                 = 42,
		FileCoding_CRS_9_12                  = 21,
		FileCoding_CRS_10_16                 = 22,
		FileCoding_RAID6_2_4                 = 31,
		FileCoding_RAID6_4_6                 = 32,
		FileCoding_RAID6_6_8                 = 33,
		FileCoding_RAID6_8_10                = 34,
		FileCoding_RAID6_10_12               = 35,
		FileCoding_RAID6_12_14               = 36,
		FileCoding_RAID6_3_5                 = 51,
		FileCoding_RAID6_5_7                 = 52,
	}
}
