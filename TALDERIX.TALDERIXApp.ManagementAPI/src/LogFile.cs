/*
 * Describes a log file by its date and its length as a long.
 */
using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class LogFile
{
	public DateTime Date;

	public long Length;
}
