/*
 * Holds an untyped native pointer to file metadata and releases it through ReleaseNativeFileInfo,
 * either on Dispose or from the finalizer.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using MeltaNex;
using MeltaNex.sysnet;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    /// <summary>
    /// File metadata
    /// </summary>
    public sealed partial class FileInfo : IDisposable
    {
        /// <summary>
        /// The internal constructor stores this pointer as given, without checking it for null.
        /// </summary>
        private unsafe void* myFileInfo;

        /// <summary>
        /// Destructor, used to free unmanaged memory from unmanaged code.
        /// </summary>
        ~FileInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// Internal use.
        /// </summary>
        internal unsafe FileInfo(void* theFileInfo)
        {
            myFileInfo = theFileInfo;
        }

        #region IDisposable Members

        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both branches make the same release call, so explicit and finalizer disposal behave
            // alike.
            if (A_0)
            {
                ReleaseNativeFileInfo();
                return;
            }
            ReleaseNativeFileInfo();
        }

        public void Dispose()
        {
            Dispose(true);
            // This stops the finalizer from calling ReleaseNativeFileInfo a second time after an
            // explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
