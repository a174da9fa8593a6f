using System;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// A Unix file mode (type and permission bits) as stored in content records: 32 bits up to
    /// version 7, 16 bits in version 8. The text form is octal, e.g. "100644" for a regular file
    /// with rw-r--r--. Binary is little-endian like the other values.
    /// </summary>
    public abstract class FileMode
    {
        public uint Value;

        public abstract uint GetSize();

        /// <summary>
        /// Reads GetSize() bytes at theIndex; fewer bytes throw.
        /// </summary>
        public abstract bool FromBinary(byte[] theBin, uint theIndex);

        public abstract byte[] ToBinary();

        /// <summary>
        /// Octal digits only; a value too large for the size throws.
        /// </summary>
        public bool FromString(string theString)
        {
            uint value = Convert.ToUInt32(theString.Trim(), 8);
            if (GetSize() < 4 && value > UInt16.MaxValue)
                throw new OverflowException("File mode " + theString + " does not fit in " + GetSize() + " bytes.");
            Value = value;
            return true;
        }

        public override string ToString()
        {
            return Convert.ToString(Value, 8);
        }
    }

    public class FileMode16 : FileMode
    {
        public override uint GetSize()
        {
            return 2;
        }

        public override bool FromBinary(byte[] theBin, uint theIndex)
        {
            Value = BitConverter.ToUInt16(theBin, (int)theIndex);
            return true;
        }

        public override byte[] ToBinary()
        {
            return BitConverter.GetBytes((UInt16)Value);
        }
    }

    public class FileMode32 : FileMode
    {
        public override uint GetSize()
        {
            return 4;
        }

        public override bool FromBinary(byte[] theBin, uint theIndex)
        {
            Value = BitConverter.ToUInt32(theBin, (int)theIndex);
            return true;
        }

        public override byte[] ToBinary()
        {
            return BitConverter.GetBytes(Value);
        }
    }
}
