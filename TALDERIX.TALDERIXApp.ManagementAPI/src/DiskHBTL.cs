/*
 * Plain holder of a disk's host, bus, target and LUN, one byte each.
 */
namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class DiskHBTL
{
	public byte DiskHost;

	public byte DiskBus;

	public byte DiskTarget;

	public byte DiskLun;
}
