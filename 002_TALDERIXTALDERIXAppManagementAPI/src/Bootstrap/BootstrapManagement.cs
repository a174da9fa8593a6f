using static TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI;
using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap
{
    public class BootstrapManagement : IDisposable
    {
        private BootstrapDiscoveryDelegate myDiscoveryCallback;
        private int myDiscoveryInterval;
        private int myStatusInterval;
        private unsafe void* myInternal;

        public BootstrapManagement()
        {
        }

        private void Destroy()
        {
            this.Stop();
        }

        public unsafe ManagementErrorCode Start(BootstrapDiscoveryDelegate theDiscoveryCallback, int theDiscoveryIntervallInMilliseconds)
        {
            BootstrapManagementInternal* num;
            this.myDiscoveryCallback = theDiscoveryCallback;
            this.myDiscoveryInterval = theDiscoveryIntervallInMilliseconds;
            // The 184-byte native block is constructed in place by bsm, which also receives this
            // instance so that it can call back into OnDiscovery.
            BootstrapManagementInternal* num1 = (BootstrapManagementInternal*)Module1.@new(184ul);
            bool flag = false;
            try
            {
                if (num1 == null)
                {
                    num = null;
                    flag = true;
                }
                else
                {
                    num = Module1.bsm(num1, this, theDiscoveryIntervallInMilliseconds);
                    flag = true;
                }
            }
            finally
            {
                // The flag is set only after bsm returns. If bsm throws, the raw block is freed
                // here, so nothing leaks before myInternal is assigned.
                if (!flag)
                {
                    Module1.delete((void*)num1);
                }
            }
            // The pointer is stored before bsn runs. If bsn reports an error, the native object
            // stays attached, and Stop or Dispose must still be called to release it.
            this.myInternal = (void*)num;
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.bsn(num);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe void Stop()
        {
            // Stop is a no-op until Start has set the pointer. Because the pointer is nulled after
            // delete, a second Stop or Dispose does nothing.
            void* myInternal = this.myInternal;
            if (myInternal != null)
            {
                // bso runs before delete so the native object is torn down while its memory is
                // still valid.
                Module1.bso((BootstrapManagementInternal*)myInternal);
                Module1.delete(this.myInternal);
                this.myInternal = null;
            }
        }

        public unsafe ManagementErrorCode UpdateFirmware(uint theTargetServer)
        {
            // This and the other node commands use the object created by Start. Before Start, or
            // after Stop, the pointer passed here is null.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btk((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode UpdateFirmwareMulticast(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btn((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode UpdateFirmwareEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btm((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode ResetNode(uint theTargetServer, BootstrapResetType theResetType)
        {
            // The managed enum is translated to the native one. The two are separate types, and a
            // direct cast is not used.
            TALDERIXApp_BootstrapCommon.BootstrapResetType bootstrapResetType = CLRHelper.ToBootstrapResetType(theResetType);
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.bto((BootstrapManagementInternal*)this.myInternal, theTargetServer, bootstrapResetType);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode ResetNodeEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btq((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode ShutdownNode(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btr((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode ShutdownNodeEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btt((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode KillNode(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.btu((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode DeleteLogEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.bub((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode GenerateThreadDump(uint theTargetServer, SoftwareComponent theTargetProcess)
        {
            TALDERIXApp_BootstrapCommon.SoftwareComponent softwareComponent = CLRHelper.ToSoftwareComponent(theTargetProcess);
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.bud((BootstrapManagementInternal*)this.myInternal, theTargetServer, softwareComponent);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        internal unsafe void OnDiscovery(int theServerName, int thePrivateServerName, sbyte* theHostName, ulong theBootstrapFirmwareVersion, uint theConfiguredMulticastName, TALDERIXApp_BootstrapCommon.SoftwareComponent theInstalledComponents, ulong theISOVersion, ulong theObjectStoreVersion, ulong theGatewayVersion, ulong theKernelVersion, uint theServiceStatus, byte theUpdateStatus, ulong theNodeTime, ulong theStartTime, TALDERIXApp_BootstrapCommon.OsType theOsType)
        {
            // Without a discovery callback, discovery reports are silently dropped.
            if (this.myDiscoveryCallback != null)
            {
                // Bit 7 of the update status becomes the boolean and bits 0-3 a separate small
                // value. Bits 4-6 are dropped. For example, 0x83 gives true and 3, and 0x05 gives
                // false and 5.
                byte num = (byte)((uint)theUpdateStatus >> 7);
                DateTime dateTime = CLRHelper.ToDateTime(theStartTime);
                DateTime dateTime1 = CLRHelper.ToDateTime(theNodeTime);
                // The server name is passed twice, once as the raw number and once converted to an
                // IP address. The callback gets the node time before the start time, which is the
                // reverse of this method's parameter order, and the kernel version right after the
                // ISO version, as the delegate declares them.
                this.myDiscoveryCallback((uint)theServerName, CLRHelper.ToIPAddress((uint)theServerName), CLRHelper.ToIPAddress((uint)thePrivateServerName), new string(theHostName), theBootstrapFirmwareVersion, CLRHelper.ToIPAddress(theConfiguredMulticastName), CLRHelper.ToSoftwareComponent(theInstalledComponents), theISOVersion, theKernelVersion, theObjectStoreVersion, theGatewayVersion, CLRHelper.ToServiceIssues(theServiceStatus), num != 0, (byte)(theUpdateStatus & 15), dateTime1, dateTime, CLRHelper.ToOsType(theOsType));
            }
        }

        /// <summary>
        /// Only the explicit path releases native state. With disposing false nothing is freed.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Stop();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize has an effect only if a derived class adds a finalizer, since none
            // is declared here.
            GC.SuppressFinalize(this);
        }
    }
}
