using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    /// <summary>
    /// An open object. Writes stay in the stream until Close stores them in the cluster; Revert
    /// drops them.
    /// </summary>
    public sealed class FileStream : IDisposable
    {
        private unsafe MeltaNex.FileStream* myFileStream;

        /// <summary>
        /// Destructor, used to free unmanaged memory from unmanaged code.
        /// </summary>
        ~FileStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// Internal use. The wrapper takes over the release of the pointer.
        /// </summary>
        internal unsafe FileStream(MeltaNex.FileStream* theFileStream)
        {
            myFileStream = theFileStream;
        }

        public long Length
        {
            get
            {
                unsafe
                {
                    return myFileStream->Length();
                }
            }
        }

        /// <summary>
        /// Reads from the current position; 0 bytes read marks the end of the object.
        /// </summary>
        public unsafe int Read(byte[] theBuffer, int theOffset, int theCount)
        {
            fixed (byte* buffer = theBuffer)
            {
                return myFileStream->Read(buffer + theOffset, theCount);
            }
        }

        /// <summary>
        /// Writes at the current position; a stream opened for reading refuses with
        /// InvalidOperation.
        /// </summary>
        public unsafe CalbezoError Write(byte[] theBuffer, int theOffset, int theCount)
        {
            fixed (byte* buffer = theBuffer)
            {
                return MeltaNexUtilCLR.APIToSys(myFileStream->Write(buffer + theOffset, theCount));
            }
        }

        /// <summary>
        /// Cuts the object, or extends it with zeros.
        /// </summary>
        public CalbezoError SetLength(long theLength)
        {
            unsafe
            {
                return MeltaNexUtilCLR.APIToSys(myFileStream->SetLength(theLength));
            }
        }

        /// <summary>
        /// Drops every write not yet stored and starts again at the first byte.
        /// </summary>
        public CalbezoError Revert()
        {
            unsafe
            {
                return MeltaNexUtilCLR.APIToSys(myFileStream->Revert());
            }
        }

        /// <summary>
        /// Stores the writes in the cluster and releases the stream. A second Close does nothing.
        /// </summary>
        public CalbezoError Close()
        {
            unsafe
            {
                if (myFileStream == null)
                {
                    return CalbezoError.None;
                }
                CalbezoError error = MeltaNexUtilCLR.APIToSys(myFileStream->Close());
                Marshal.FreeHGlobal((IntPtr)myFileStream);
                myFileStream = null;
                return error;
            }
        }

        #region IDisposable Members

        [HandleProcessCorruptedStateExceptions]
        private void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Both paths close the stream, so writes not yet stored reach the cluster.
            Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
