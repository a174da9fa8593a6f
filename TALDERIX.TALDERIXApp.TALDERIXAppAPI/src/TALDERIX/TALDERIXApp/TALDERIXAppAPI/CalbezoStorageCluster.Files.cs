using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    public sealed partial class CalbezoStorageCluster
    {
        /// <summary>
        /// True once the native cluster is released.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                unsafe
                {
                    return myCluster == null;
                }
            }
        }

        /// <summary>
        /// The metadata of an object, read from the cluster. A missing object gives a FileInfo
        /// whose Exists is false. The caller disposes it.
        /// </summary>
        public unsafe FileInfo GetFileInfo(Guid theFileID)
        {
            MeltaNex.FileInfo* fileInfo = (MeltaNex.FileInfo*)Marshal.AllocHGlobal(sizeof(MeltaNex.FileInfo));
            *fileInfo = myCluster->GetFileInfo(theFileID);
            return new FileInfo(fileInfo);
        }

        /// <summary>
        /// Frees the native cluster once; later calls find the pointer null and do nothing.
        /// </summary>
        private unsafe void ReleaseNativeCluster()
        {
            if (myCluster != null)
            {
                Marshal.FreeHGlobal((IntPtr)myCluster);
                myCluster = null;
            }
        }
    }
}
