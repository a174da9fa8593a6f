/*
 * Models one disk for display and comparison: state, capacity, a host, bus, target, lun address,
 * and an enclosure address and slot, turned into text by the string properties. Identity rests on
 * the four address bytes alone. Equals, both CompareTo overloads and the default ordering use only
 * those bytes, so nodes at the same address count as the same disk whatever else differs.
 * GetHashCodeSum folds descriptive and state fields into one number. DiskNodeInvertSizeComparison
 * orders disks by capacity instead.
 */
using System;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.Classes
{
	internal class DiskNode : BaseNode, IEquatable<DiskNode>, IComparable<DiskNode> 
	{
		internal DiskState DiskState;
		internal DiskSlotState SlotState;
		internal DiskHealth Health;
		internal DiskSlotType DiskType;
		/// <summary>
		/// Capacity in bytes; Size formats it and DiskNodeInvertSizeComparison orders by it.
		/// </summary>
		internal long Total;
		internal long Used;
		internal byte DiskPrefixStart;
		internal byte DiskPrefixEnd;
		internal bool Touched;
        internal bool Identify;
	    private string myModel;

	    public new string Name
	    {
	        get { return base.Name; }
	        set { base.Name = value; }
	    }

		[System.ComponentModel.DisplayName("HBTL")]
	    public string DiskHbtlString { get { return string.Format("{0}:{1}:{2}:{3} ", myHost, myBus, myTarget, myLun); } }

		[System.ComponentModel.DisplayName("E-HBTL")]
		public string EnclosureHbtlString { get { return string.Format("{0}:{1}:{2}:{3} ", myEnclosureHost, myEnclosureBus, myEnclosureTarget, myEnclosureLun); } }

		[System.ComponentModel.DisplayName("Slot")]
		public string EnclosureSlotString
		{
			get
			{
				// An all-zero enclosure address is taken as no enclosure and shows the
				// not-available text; otherwise the stored slot is shown plus one, e.g. stored 0
				// shows as 1.
				if (myEnclosureHost == 0 && myEnclosureBus == 0 && myEnclosureTarget == 0 && myEnclosureLun == 0)
				{
					return Common.NOT_AVAILABLE;
				}
				return (myEnclosureSlot + 1).ToString();
			}
		}

	    public string Model { get { return myModel; } set { myModel = value; } }
	    public string Size { get { return Common.GetCapacityString(Total, Common.CapacityUnit.Byte); } }

        [System.ComponentModel.DisplayName("Used space")]
        public string UsedSpace { get { return Common.GetCapacityString(Used, Common.CapacityUnit.Byte); } }
	    public DiskSlotState State { get { return SlotState; } }
	    internal bool IsOnline { get { return SlotState == DiskSlotState.Online; } }
	    /// <summary>
	    /// Renders the two prefix bytes as start-end, e.g. 3 and 7 give "3-7".
	    /// </summary>
	    public string Prefix { get { return string.Format("{0}-{1}", DiskPrefixStart, DiskPrefixEnd); } }

	    public string SerialNumber
	    {
	        get
	        {
	            // Null or empty serials read back as the not-available text, so the getter never
	            // returns an empty string.
	            if (!string.IsNullOrEmpty(mySerialNumber))
	            {
	                return mySerialNumber;
	            }
	            return Common.NOT_AVAILABLE;
	        }
	        set
	        {
	            // Trim is called on the value, so assigning null throws; a whitespace-only serial
	            // becomes empty and then reads as not available.
	            mySerialNumber = value.Trim();
	        }
	    }
	    internal byte Host { get { return myHost; } set { myHost = value; } }
		internal byte Bus{ get { return myBus; } set { myBus = value; } }
		internal byte Target { get { return myTarget; } set { myTarget = value; } }
		internal byte Lun { get { return myLun; } set { myLun = value; } }
		internal byte Slot { get { return mySlot; } set { mySlot = value; } }
        
		internal bool IsRotational { get { return myIsRotational; } set { myIsRotational = value; } }
		
		internal byte EnclosureHost { get { return myEnclosureHost; } set { myEnclosureHost = value; } }
		internal byte EnclosureBus { get { return myEnclosureBus; } set { myEnclosureBus = value; } }
		internal byte EnclosureTarget { get { return myEnclosureTarget; } set { myEnclosureTarget = value; } }
		internal byte EnclosureLun { get { return myEnclosureLun; } set { myEnclosureLun = value; } }
		internal byte EnclosureSlot { get { return myEnclosureSlot; } set { myEnclosureSlot = value; } }
		/// <summary>
		/// Packs the enclosure address into one number with host in the top byte down to lun in the
		/// bottom, e.g. 1:2:3:4 gives 0x01020304.
		/// </summary>
		internal UInt32 EnclosureHBTL { get { return (UInt32)myEnclosureHost << 24 | (UInt32)myEnclosureBus << 16 | (UInt32)myEnclosureTarget << 8 | (UInt32)myEnclosureLun; } }
		/// <summary>
		/// Divides by 1000 twice, so this is decimal megabytes with the remainder dropped, e.g.
		/// 2,500,700,000 bytes gives 2500.
		/// </summary>
		internal int UsedMB { get { return (int)(Used / 1000 / 1000); } }

		private string mySerialNumber;
		private byte myHost;
		private byte myBus;
		private byte myTarget;
		private byte myLun;
		private byte mySlot;
		private bool myIsRotational;
		private byte myEnclosureHost;
		private byte myEnclosureBus;
		private byte myEnclosureTarget;
		private byte myEnclosureLun;
		private byte myEnclosureSlot;

        /// <summary>
        /// Name, serial and model start as empty strings, so GetHashCodeSum and the string
        /// properties can call methods on them; the serial reads as not available until set.
        /// </summary>
        public DiskNode(DiskSlotType theDiskType)
        {
            Name = string.Empty;
            DiskType = theDiskType;
            SerialNumber = string.Empty;
			Model = string.Empty;
        }

		#region IComparable Members
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
		public override int CompareTo(object theObject)
		{
			DiskNode disk = theObject as DiskNode;
			int cmpVal;
			cmpVal = myHost.CompareTo(disk.Host);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myBus.CompareTo(disk.Bus);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myTarget.CompareTo(disk.Target);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myLun.CompareTo(disk.Lun);
			if (cmpVal != 0)
				return cmpVal;
			return 0;
		}
		#endregion

		/// <summary>
		/// Adds the hash codes of model, name, capacity, slot and the four address bytes, plus the
		/// three state enums as integers; used space, serial and enclosure fields are not part of
		/// the sum.
		/// </summary>
		public Int64 GetHashCodeSum()
		{
			return Model.GetHashCode() + Name.GetHashCode() + Total.GetHashCode() + Slot.GetHashCode() +
				Host.GetHashCode() + Bus.GetHashCode() + Target.GetHashCode() + Lun.GetHashCode() + 
				(Int32)DiskState + (Int32)SlotState + (Int32)Health ;
		}

		// Implement IEquatable<Disk> interface members.
		public bool Equals(DiskNode theOtherDiskNode)
		{
			// Matches CompareTo returning 0: model, serial, capacity and state play no part.
			return ((Host == theOtherDiskNode.Host) && (Bus == theOtherDiskNode.Bus) && (Target == theOtherDiskNode.Target) && (Lun == theOtherDiskNode.Lun)) ;
		}

		/// <summary>
		/// Orders by host, then bus, then target, then lun; e.g. 0:1:9:0 sorts before 0:2:0:0
		/// because bus decides before target is looked at.
		/// </summary>
		public int CompareTo(DiskNode theDiskNode)
		{
			int cmpVal;
			cmpVal = myHost.CompareTo(theDiskNode.Host);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myBus.CompareTo(theDiskNode.Bus);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myTarget.CompareTo(theDiskNode.Target);
			if (cmpVal != 0)
				return cmpVal;
			cmpVal = myLun.CompareTo(theDiskNode.Lun);
			if (cmpVal != 0)
				return cmpVal;
			return 0;
		}

		/// <summary>
		/// Name, disk type and address separated by spaces, e.g. host 2, bus 0, target 5, lun 0
		/// ends the text with 2:0:5:0.
		/// </summary>
		public override string ToString()
		{
		    return Name + " " + DiskType + " " + Host + ":" + Bus + ":" + Target + ":" + Lun;
		}

		/// <summary>
		/// Produces exactly the same text as ToString.
		/// </summary>
		public string ToVerboseString()
		{
			return Name + " " + DiskType + " " + Host + ":" + Bus + ":" + Target + ":" + Lun;
		}

		/// <summary>
		/// Null disks sort after all others. Non-null disks sort by Total, larger first.
		/// </summary>
		public static int DiskNodeInvertSizeComparison(DiskNode theDisk1, DiskNode theDisk2)
		{
			if (theDisk1 == null && theDisk2 == null)
			{
				return 0;
			}
			else if(theDisk1 != null && theDisk2 == null)
			{
				return -1;
			}
			else if (theDisk1 == null && theDisk2 != null)
			{
				return 1;
			}
			else
			{
				//	Comparing the numeric 'Total' behind 'Size', since the formatted 
				//	'Size' text does not order by magnitude
				int compareResult = theDisk1.Total.CompareTo(theDisk2.Total);
				// The signs are swapped so larger totals sort first: 4,000,000,000,000 bytes
				// against 2,000,000,000,000 compares as 1 and is returned as -1.
				if (compareResult == 1)
				{
					return -1;
				}
				else if (compareResult == -1)
				{
					return 1;
				}
				return 0;
			}

		}


    }
}
