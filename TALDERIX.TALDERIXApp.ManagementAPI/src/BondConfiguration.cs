/*
 * Plain holder of four public bond settings, three bytes and a uint, with no logic.
 */
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class BondConfiguration
{
	public byte Mode;

	public byte XmitHashPolicy;

	public byte LacpRate;

	public uint MiiMon;
}
