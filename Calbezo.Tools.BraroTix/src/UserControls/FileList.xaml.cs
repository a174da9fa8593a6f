/*
 * Holds one file's metadata as read-only display values, with enums turned into strings and counts
 * into "value(limit)" text for binding. The constructor does the only real work, turning an array
 * of packed 64-bit server entries into one " | "-separated text. In each entry the low 32 bits go
 * to Common.GetIPAddressFromServerName, and the high 32 bits hold a 5-bit count (mask 0x1F) and a
 * flag bit (0x80), read differently depending on the file coding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using System.Net;
using System.Windows.Shell;
using System.IO;
using Calbezo.Tools.BraroTix.Properties;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

namespace Calbezo.Tools.BraroTix.UserControls
{
	public class FileInformation
	{
		private readonly Guid myFileId;
		private readonly String myServer;
		private readonly ulong mySize;
		private readonly TALDERIX.TALDERIXApp.ManagementAPI.FileCoding myFileCoding;
		private readonly DateTime myCreateDate;
		private readonly DateTime myModifyDate;
		private readonly TALDERIX.TALDERIXApp.ManagementAPI.FileAttributes myAttributes;
		private readonly TALDERIX.TALDERIXApp.ManagementAPI.FileState myState;
		private readonly int myMaxCopies;
		private readonly int myMaxVersions;
		private readonly int myLastVersionNumber;
		private readonly int myNumServerNames;
		/// <summary>
		/// Built once in the constructor and never changed afterwards.
		/// </summary>
		private String myServerNames = "";

		public String Server
		{
			get {return myServer;}
		}

		public ulong Size
		{
			get {return mySize;}
		}

		public String Coding
		{
			get {return myFileCoding.ToString();}
		}

		public DateTime CreateDate
		{
			get {return myCreateDate;}
		}

		public DateTime ModifyDate
		{
			get {return myModifyDate;}
		}

		public String Attr
		{
			get {return myAttributes.ToString();}
		}

		public String State
		{
			get {return myState.ToString();}
		}

		public String Ver
		{
			// For example, last version 3 with a maximum of 5 gives "3(5)".
			get {return myLastVersionNumber + "(" + myMaxVersions + ")";}
		}

		public String Copies
		{
			// Counts the entries in the server array, not a stored copy count: 2 entries with a
			// maximum of 3 gives "2(3)".
			get {return myNumServerNames + "(" + myMaxCopies + ")";}
		}

		public String Servers
		{
			get {return myServerNames;}
		}

		public FileInformation(
			Guid theFileId, System.Net.IPAddress theServer, ulong theSize, TALDERIX.TALDERIXApp.ManagementAPI.FileCoding theFileCoding, 
			DateTime theCreateDate, DateTime theModifyDate, TALDERIX.TALDERIXApp.ManagementAPI.FileAttributes theFileAttributes, 
			TALDERIX.TALDERIXApp.ManagementAPI.FileState theFileState, int theMaxCopies, int theMaxVersions, int theLastVersionNumber, ulong[] theServerNames)
		{
			myFileId = theFileId;
			myServer = theServer.ToString();
			mySize = theSize;
			myFileCoding = theFileCoding;
			myCreateDate = theCreateDate;
			myModifyDate = theModifyDate;
			myAttributes = theFileAttributes;
			myState = theFileState;
			myMaxCopies = theMaxCopies;
			myMaxVersions = theMaxVersions;
			myLastVersionNumber = theLastVersionNumber;
			// An empty array leaves Servers empty and gives Copies "0(max)".
			myNumServerNames = theServerNames.Length;
			for (int theI = 0; theI < myNumServerNames; theI++)
			{
				// The separator goes only before a later entry once something has been appended.
				if (myServerNames.Length > 0)
				{
					myServerNames += " | ";
				}
				// Block32Overwrite entries show the address alone, with the high word ignored.
				if (theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block32Overwrite)
				{
					myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF));
				}
				else if (
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_2_4) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_3_6) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_4_8) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_5_15) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_6_18) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_9_27) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_10_30) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_14_42) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_20_30) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_23_69) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_40_60) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_41_82) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_70_105) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_140_210) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_280_420) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Block_560_840))
				{
					// Keeps bits 32 to 36, so counts run 0 to 31; for a high word of 0x03 the
					// entry shows "address(3)".
					ulong theNumCopies = (theServerNames[theI] >> 32) & 0x1F;
					myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF)) + "(" + theNumCopies + ")";
				}
				else if (
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Drain) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainAndDelete))
				{
					// Drain codings show only the flag bit: a high word of 0x05 gives "(1)", and
					// 0x80 gives "(2)".
					if (((theServerNames[theI] >> 32) & 0x0000000000000080) == 0)
					{
						myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF)) + "(1)";
					}
					else
					{
						myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF)) + "(2)";
					}
				}
				else if (
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainLocal) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainLocalAndDelete) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainLocalRemote) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainLocalRemoteAndDelete) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainRandom) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.DrainRandomAndDelete) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.Stream) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.StreamAndDelete) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.StreamLocal) ||
					(theFileCoding == TALDERIX.TALDERIXApp.ManagementAPI.FileCoding.StreamLocalAndDelete))
				{
					// Both fields are read: a high word of 0x84 has the flag set and length 4,
					// giving "(2.4)". Codings in none of the lists append nothing, so with the
					// separator rule Servers stays empty for them.
					ulong theChainLength = (theServerNames[theI] >> 32) & 0x1F;
					if (((theServerNames[theI] >> 32) & 0x0000000000000080) == 0)
					{
						myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF)) + "(1." + theChainLength + ")";
					}
					else
					{
						myServerNames += Classes.Common.GetIPAddressFromServerName((uint)(theServerNames[theI] & 0x00000000FFFFFFFF)) + "(2." + theChainLength + ")";
					}
				}
			}
		}
	}
}
