using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Storage {
	/// <summary>
	/// Status callback for ObjectStore nodes
	/// </summary>
	public delegate void ObjectStoreNodeStatusDelegate(UInt32 theServerName, Int64 theIPAddress, ServerStatus theStatus);
}
