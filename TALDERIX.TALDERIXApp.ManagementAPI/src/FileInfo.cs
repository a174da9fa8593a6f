/*
 * Plain record of a stored file's identity, parent, dates, version, size, state, attributes and
 * coding. The single ServerName is an int, ServerNames holds ulong values, and ServerIP is kept
 * alongside them.
 */
using System;
using System.Net;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class FileInfo
{
	public int ServerName;

	public IPAddress ServerIP;

	public Guid FileID;

	public Guid ParentID;

	public DateTime CreateDate;

	public int MaxCopies;

	public FileAttributes Attributes;

	public FileCoding Coding;

	public DateTime ModifyDate;

	public int VersionNumber;

	public ulong Size;

	public FileState State;

	public ulong[] ServerNames;
}
