using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    public sealed partial class FileInfo
    {
        /// <summary>
        /// As the last read from the cluster found it: at GetFileInfo or Refresh.
        /// </summary>
        public bool Exists
        {
            get
            {
                unsafe
                {
                    return ((MeltaNex.FileInfo*)myFileInfo)->Exists();
                }
            }
        }

        public ObjectAttributes Attributes
        {
            get
            {
                unsafe
                {
                    return MeltaNexUtilCLR.APIToSys(((MeltaNex.FileInfo*)myFileInfo)->Attributes());
                }
            }
        }

        /// <summary>
        /// The object this one belongs to: an extent's file, or the folder whose envelope names it.
        /// </summary>
        public Guid ParentID
        {
            get
            {
                unsafe
                {
                    return ((MeltaNex.FileInfo*)myFileInfo)->ParentID();
                }
            }
        }

        /// <summary>
        /// The size in bytes as the last read found it; writes through an open stream do not
        /// change it.
        /// </summary>
        public ulong FileSize
        {
            get
            {
                unsafe
                {
                    return ((MeltaNex.FileInfo*)myFileInfo)->FileSize();
                }
            }
        }

        /// <summary>
        /// Reads the metadata from the cluster again.
        /// </summary>
        public CalbezoError Refresh()
        {
            unsafe
            {
                return MeltaNexUtilCLR.APIToSys(((MeltaNex.FileInfo*)myFileInfo)->Refresh());
            }
        }

        public CalbezoError OpenRead(out FileStream theFileStream)
        {
            return Open(false, out theFileStream);
        }

        /// <summary>
        /// Opens the object for writing in place from its first byte; its tail stays until
        /// SetLength cuts it.
        /// </summary>
        public CalbezoError OpenWrite(out FileStream theFileStream)
        {
            return Open(true, out theFileStream);
        }

        /// <summary>
        /// Stores a new empty object under this id, in place of any object it had, and opens it
        /// for writing.
        /// </summary>
        public CalbezoError Create(out FileStream theFileStream)
        {
            unsafe
            {
                CalbezoError error = MeltaNexUtilCLR.APIToSys(((MeltaNex.FileInfo*)myFileInfo)->Create());
                if (error != CalbezoError.None)
                {
                    theFileStream = null;
                    return error;
                }
            }
            return Open(true, out theFileStream);
        }

        public CalbezoError Delete()
        {
            unsafe
            {
                return MeltaNexUtilCLR.APIToSys(((MeltaNex.FileInfo*)myFileInfo)->Delete());
            }
        }

        /// <summary>
        /// On failure the stream is null and its native part already freed.
        /// </summary>
        private unsafe CalbezoError Open(bool theWritable, out FileStream theFileStream)
        {
            MeltaNex.FileStream* fileStream = (MeltaNex.FileStream*)Marshal.AllocHGlobal(sizeof(MeltaNex.FileStream));
            CalbezoError error = MeltaNexUtilCLR.APIToSys(((MeltaNex.FileInfo*)myFileInfo)->Open(fileStream, theWritable));
            if (error != CalbezoError.None)
            {
                Marshal.FreeHGlobal((IntPtr)fileStream);
                theFileStream = null;
                return error;
            }
            theFileStream = new FileStream(fileStream);
            return error;
        }

        /// <summary>
        /// Frees the native metadata once; later calls find the pointer null and do nothing.
        /// </summary>
        private unsafe void ReleaseNativeFileInfo()
        {
            if (myFileInfo != null)
            {
                Marshal.FreeHGlobal((IntPtr)myFileInfo);
                myFileInfo = null;
            }
        }
    }
}
