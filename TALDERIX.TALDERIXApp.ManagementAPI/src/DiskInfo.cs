/*
 * Plain record for one disk, with no logic. It holds byte-sized address parts for the disk and for
 * its enclosure, slot and array indexes, state, slot state and health, capacity and used space as
 * longs, a rotational flag, model, serial and a data Guid.
 */
using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class DiskInfo
{
	public byte AdapterType;

	public ushort Slot;

	public byte ArrayIndex;

	public byte DiskHost;

	public byte DiskBus;

	public byte DiskTarget;

	public byte DiskLun;

	public byte EnclosureHost;

	public byte EnclosureBus;

	public byte EnclosureTarget;

	public byte EnclosureLun;

	public byte EnclosureIndex;

	public byte PrefixStart;

	public byte PrefixEnd;

	public DiskState State;

	public DiskSlotState SlotState;

	public DiskHealth Health;

	public Guid DataId;

	public long Capacity;

	public long UsedSpace;

	public bool IsRotational;

	public string Model;

	public string Serial;
}
