/*
 * Plain record of an enclosure's slot count, slot base, host, bus, target, LUN and name.
 */
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class EnclosureInfo
{
	public uint NumberOfSlots;

	public byte SlotBase;

	public byte Host;

	public byte Bus;

	public byte Target;

	public byte Lun;

	public string Name;
}
