/*
 * Wraps a native storage-cluster object in a managed class that can be disposed. A constructor
 * either adopts an existing native pointer or allocates unmanaged memory with Marshal.AllocHGlobal
 * and builds the native cluster there from two converted IP addresses. The properties read the
 * addresses and the default copy count straight through that pointer, so the pointer must be set
 * and not yet released. Explicit disposal and the finalizer both end in ReleaseNativeCluster, and
 * PrepareShutdown is meant to be called before that.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    /// <summary>
    /// The cluster class connects to a storage cluster and exposes its settings.
    /// </summary>
    public sealed partial class CalbezoStorageCluster : IDisposable
    {
        /// <summary>
        /// Every property and PrepareShutdown dereference this native cluster; a constructor sets
        /// it and nothing shown here replaces it.
        /// </summary>
        private unsafe MeltaNex.CalbezoStorageCluster* myCluster;

        /// <summary>
        /// These hooks are static, so all instances share them, and each constructor resets both to
        /// DefaultLogHook, overwriting any hook stored earlier.
        /// </summary>
        static LogHook myDebugLogHook;
        static LogHook myInfoLogHook;

        /// <summary>
        /// Internal pointer constructor
        /// </summary>
        /// <param name="theApiCluster"></param>
        public unsafe CalbezoStorageCluster(MeltaNex.CalbezoStorageCluster* theApiCluster)
        {
            myCluster = theApiCluster;
            myDebugLogHook = DefaultLogHook;
            myInfoLogHook = DefaultLogHook;
        }

        /// <summary>
        /// Connect to the storage cluster.
        /// </summary>
        public unsafe CalbezoStorageCluster(IPAddress theLocalAddress, IPAddress theMulticastAddress)
        {
            myDebugLogHook = DefaultLogHook;
            myInfoLogHook = DefaultLogHook;
            // The memory comes from the unmanaged heap and is sized to the native struct, and the
            // struct is then constructed in place through the pointer.
            MeltaNex.CalbezoStorageCluster* cluster = (MeltaNex.CalbezoStorageCluster*)Marshal.AllocHGlobal(sizeof(MeltaNex.CalbezoStorageCluster));
            *cluster = new MeltaNex.CalbezoStorageCluster(MeltaNexUtilCLR.SysIPAddressToIntAddress(theLocalAddress), 
                MeltaNexUtilCLR.SysIPAddressToIntAddress(theMulticastAddress));
            myCluster = cluster;
        }

        /// <summary>
        /// Destructor, used to free unmanaged memory from unmanaged code.
        /// </summary>
        ~CalbezoStorageCluster()
        {
            Dispose(false);
        }

        private void Cleanup()
        {
            ReleaseNativeCluster();
        }

        public IPAddress LocalAddress
        {
            get
            {
                unsafe
                {
                    return MeltaNexUtilCLR.APIToSys(myCluster->LocalAddress());
                }
            }
        }

        public IPAddress MulticastAddress
        {
            get
            {
                unsafe
                {
                    return MeltaNexUtilCLR.APIToSys(myCluster->MulticastAddress());
                }
            }
        }

        public int DefaultFileCopies
        {
            get
            {
                unsafe
                {
                    return myCluster->DefaultFileCopies();
                }
            }
        }

        public static LogHook DebugLog { get { return myDebugLogHook; } }

        public static LogHook InfoLog { get { return myInfoLogHook; } }


        /// <summary>
        /// Call before you destroy the cluster.
        /// </summary>
        public void PrepareShutdown()
        {
            unsafe
            {
                myCluster->PrepareShutdown();
            }
        }

        /// <summary>
        /// This hook accepts and discards every message, so DebugLog and InfoLog do nothing until
        /// another hook is stored.
        /// </summary>
        private static void DefaultLogHook(Guid theFileID, string theLogFormat, params object[] theLogArgs)
        {

        }

        #region IDisposable Members

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches reach ReleaseNativeCluster: true comes from Dispose() and goes through
            // Cleanup, and false comes from the finalizer.
            if (A_0)
            {
                Cleanup();
                return;
            }
            ReleaseNativeCluster();
        }

        public void Dispose()
        {
            Dispose(true);
            // Skipping the finalizer stops it from calling ReleaseNativeCluster again after an
            // explicit Dispose.
            GC.SuppressFinalize((object)this);
        }

        #endregion
    }
}
