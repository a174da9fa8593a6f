// Stand-in for Telerik UI for WPF, which no registry serves (see README): the zip archive of
// Telerik.Windows.Zip, handing on to SharpZipLib, which reads and writes password-protected
// (ZipCrypto) entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Telerik.Windows.Zip
{
    public enum ZipArchiveMode
    {
        Create,
        Read
    }

    public enum CompressionLevel
    {
        Level9 = 9
    }

    /// <summary>
    /// The header of a compressed stream; zip entries hold raw deflate data, so it is only kept.
    /// </summary>
    public enum CompressedStreamHeader
    {
        ZLib
    }

    public class DeflateSettings
    {
        public CompressionLevel CompressionLevel { get; set; }

        public CompressedStreamHeader HeaderType { get; set; }
    }

    /// <summary>
    /// The password of the traditional zip encryption.
    /// </summary>
    public class DefaultEncryptionSettings
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// A zip archive on a stream, read or created; created entries are written one after the other.
    /// </summary>
    public class ZipArchive : IDisposable
    {
        private readonly ZipFile myZipFile;
        private readonly ZipOutputStream myZipOutput;

        public ZipArchive(Stream theStream)
            : this(theStream, ZipArchiveMode.Read, false, null, null, null)
        {
        }

        public ZipArchive(Stream theStream, ZipArchiveMode theMode, bool theLeaveOpen, Encoding theEntryNameEncoding, DeflateSettings theCompressionSettings, DefaultEncryptionSettings theEncryptionSettings)
        {
            string aPassword = theEncryptionSettings == null ? null : theEncryptionSettings.Password;
            if (theMode == ZipArchiveMode.Read)
            {
                myZipFile = new ZipFile(theStream, theLeaveOpen);
                myZipFile.Password = aPassword;
            }
            else
            {
                myZipOutput = new ZipOutputStream(theStream);
                myZipOutput.IsStreamOwner = !theLeaveOpen;
                myZipOutput.Password = aPassword;
                if (theCompressionSettings != null)
                {
                    myZipOutput.SetLevel((int)theCompressionSettings.CompressionLevel);
                }
            }
        }

        public IEnumerable<ZipArchiveEntry> Entries
        {
            get { return myZipFile.Cast<ZipEntry>().Select(theEntry => new ZipArchiveEntry(myZipFile, null, theEntry)); }
        }

        /// <summary>
        /// The entry of the given name, or null.
        /// </summary>
        public ZipArchiveEntry GetEntry(string theName)
        {
            ZipEntry aEntry = myZipFile.GetEntry(theName);
            return aEntry == null ? null : new ZipArchiveEntry(myZipFile, null, aEntry);
        }

        /// <summary>
        /// Starts a new entry; it is complete when disposed.
        /// </summary>
        public ZipArchiveEntry CreateEntry(string theName)
        {
            ZipEntry aEntry = new ZipEntry(theName);
            aEntry.DateTime = DateTime.Now;
            myZipOutput.PutNextEntry(aEntry);
            return new ZipArchiveEntry(null, myZipOutput, aEntry);
        }

        public void Dispose()
        {
            if (myZipFile != null)
            {
                myZipFile.Close();
            }
            if (myZipOutput != null)
            {
                myZipOutput.Dispose();
            }
        }
    }

    public class ZipArchiveEntry : IDisposable
    {
        private readonly ZipFile myZipFile;
        private readonly ZipOutputStream myZipOutput;
        private readonly ZipEntry myEntry;

        internal ZipArchiveEntry(ZipFile theZipFile, ZipOutputStream theZipOutput, ZipEntry theEntry)
        {
            myZipFile = theZipFile;
            myZipOutput = theZipOutput;
            myEntry = theEntry;
        }

        public string FullName
        {
            get { return myEntry.Name; }
        }

        /// <summary>
        /// The uncompressed size.
        /// </summary>
        public long Length
        {
            get { return myEntry.Size; }
        }

        /// <summary>
        /// The entry's content: decrypted and inflated when reading, or the stream to write it to.
        /// </summary>
        public Stream Open()
        {
            if (myZipFile != null)
            {
                return myZipFile.GetInputStream(myEntry);
            }
            return new EntryStream(myZipOutput);
        }

        public void Dispose()
        {
            if (myZipOutput != null)
            {
                myZipOutput.CloseEntry();
            }
        }

        /// <summary>
        /// Writes into the archive and leaves it open when closed.
        /// </summary>
        private class EntryStream : Stream
        {
            private readonly Stream myArchive;

            public EntryStream(Stream theArchive)
            {
                myArchive = theArchive;
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Write(byte[] theBuffer, int theOffset, int theCount)
            {
                myArchive.Write(theBuffer, theOffset, theCount);
            }

            public override void Flush()
            {
            }

            public override int Read(byte[] theBuffer, int theOffset, int theCount)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long theOffset, SeekOrigin theOrigin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long theLength)
            {
                throw new NotSupportedException();
            }
        }
    }
}
