/*
 * Wraps single typed values so they can be read from or written to a byte buffer at a given
 * offset, and converted to and from text. SerialValue is the untyped base whose defaults do
 * nothing. SerialValue<T> stores the value in myValue and derives the type name, boxed object and
 * validity from it. Each subclass fixes one binary form and reports its byte count through
 * GetSize. Deserialize implementations catch exceptions, record the message through SetError and
 * return false instead of throwing. Multi-byte numbers go through BitConverter and so use the
 * machine's byte order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// Base defaults: Deserialize reports success without reading, WriteToBin yields an empty
    /// array, GetSize is 0 and IsValid is false. An instance of this class by itself therefore
    /// never counts as valid.
    /// </summary>
    public class SerialValue
    {
        /// <summary>
        /// Null until SetError is called, and nothing here resets it. After one failed Deserialize
        /// the message stays, and IsValid remains false even if a later call succeeds.
        /// </summary>
        private string myError;

        public virtual bool Deserialize(byte[] theBin, uint theIndex)
        {
            return true;
        }
        public virtual bool Deserialize(string theString)
        {
            return true;
        }

        public virtual string WriteToString()
        {
            return "";
        }

        public virtual byte[] WriteToBin()
        {
            return new byte[0];
        }
        public virtual uint GetSize()
        {
            return 0;
        }
        /// <summary>
        /// Returns a type name as a string and hides object.GetType(), so a call through a
        /// SerialValue reference gets this string rather than a System.Type.
        /// </summary>
        public virtual string GetType()
        {
            return "";
        }
        public virtual object GetObject()
        {
            return null;
        }
        public virtual bool IsValid()
        {
            return false;
        }
        public string GetError()
        {
            return myError;
        }
        protected void SetError(string theError)
        {
            myError = theError;
        }
    }

    /// <summary>
    /// Keeps the value in myValue; subclasses add only the binary form, the size and a typed
    /// GetData.
    /// </summary>
    internal abstract class SerialValue<T> : SerialValue
    {
        protected T myValue;

        public abstract T GetData();
        public override string GetType()
        {
            // For example SerialValueUInt32 reports "System.UInt32"; subclasses that need more
            // detail override this again.
            return typeof(T).ToString();
        }
        public override object GetObject()
        {
            return myValue;
        }
        public override bool IsValid()
        {
            // For value types the boxed myValue is never null, so validity depends only on whether
            // an error was recorded. A SerialValueObject built with null is never valid.
            return (GetObject() != null) && (GetError() == null);
        }
    }

    /// <summary>
    /// Holds an arbitrary object with no binary form. It inherits the base Deserialize and
    /// WriteToBin, so it reads nothing, writes an empty array and reports size 0.
    /// </summary>
    internal class SerialValueObject : SerialValue<object>
    {
        public SerialValueObject(object theObject)
        {
            myValue = theObject;
        }

        public override object GetData()
        {
            return myValue;
        }
    }

    internal class SerialValueByte : SerialValue<byte>
    {
        public override byte GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 1;
        }
        /// <summary>
        /// Reads the single byte at theIndex. An index past the end throws
        /// IndexOutOfRangeException, which is caught and turned into false with the message.
        /// </summary>
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                myValue = theBin[theIndex];
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                // byte.Parse accepts decimal text from 0 to 255. "256" or "-1" overflow and "ab"
                // is a format error; both are reported through SetError.
                myValue = byte.Parse( theString );
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return new byte[] { myValue };
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
    }

    /// <summary>
    /// Same one-byte binary form as SerialValueByte, but its text form is a single character
    /// instead of a decimal number: the byte 65 is written as "A", and "A" reads back as 65.
    /// </summary>
    internal class SerialValueByteAscii : SerialValue<byte>
    {
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                myValue = theBin[theIndex];
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                // char.Parse needs a string of exactly one character. In the default unchecked
                // context the cast keeps only the low 8 bits of the UTF-16 code, so for a
                // character above 255 only those bits are stored.
                myValue = (byte)char.Parse(theString);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return new byte[] { myValue };
        }
        public override string WriteToString()
        {
            return ((char)myValue).ToString();
        }

        public override byte GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 1;
        }
    }

    internal class SerialValueUInt32 : SerialValue<UInt32>
    {
        public override UInt32 GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 4;
        }
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // BitConverter needs four bytes starting at theIndex. With fewer left, or an index
                // above int.MaxValue that the cast turns negative, it throws and the method
                // returns false. On a little-endian machine the bytes 01 00 00 00 give 1.
                myValue = BitConverter.ToUInt32(theBin, (int)theIndex);
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                myValue = UInt32.Parse( theString );
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            // Produces the same four bytes that Deserialize(byte[], uint) reads, so writing and
            // then reading returns the original value.
            return BitConverter.GetBytes(myValue);
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
    }

    internal class SerialValueUInt64 : SerialValue<UInt64>
    {
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                myValue = BitConverter.ToUInt64(theBin, (int)theIndex);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                myValue = UInt64.Parse(theString);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return BitConverter.GetBytes(myValue);
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
        public override ulong GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 8;
        }
    }

    internal class SerialValueUInt16 : SerialValue<UInt16>
    {
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                myValue = BitConverter.ToUInt16(theBin, (int)theIndex);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                myValue = UInt16.Parse(theString);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return BitConverter.GetBytes(myValue);
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
        public override ushort GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 2;
        }
    }

    internal class SerialValueGuid : SerialValue<Guid>
    {
        private const uint GUID_SIZE = 16;

        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                var lData = new byte[GUID_SIZE];
                // Copies exactly 16 bytes from theIndex into a fresh buffer, so the Guid
                // constructor always gets a full-length array. If fewer than 16 bytes remain,
                // Array.Copy throws and the method returns false.
                Array.Copy( theBin, theIndex, lData, 0, lData.Length );
                // The Guid(byte[]) constructor and ToByteArray in WriteToBin use the same byte
                // layout, so binary round trips give the same Guid. That layout differs from the
                // order of hex digits in the string form.
                myValue = new Guid(lData);
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                myValue = Guid.Parse( theString );
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return myValue.ToByteArray();
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
        public override Guid GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return GUID_SIZE;
        }
    }

    internal class SerialValueSid : SerialValue<SecurityIdentifier>
    {
        private const uint IDENTIFIER_AUTHORITY_SIZE = 6;
        private const uint SUB_AUTHORITY_SIZE = 15;
        private const uint SID_SIZE = 68;

        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // Copies a fixed 68-byte window, the largest binary SID size. SecurityIdentifier
                // reads the real length from the SID header and ignores the bytes after it, but 68
                // bytes must still be available from theIndex or the copy fails.
                var lData = new byte[SID_SIZE];
                Array.Copy(theBin, theIndex, lData, 0, lData.Length);
                myValue = new SecurityIdentifier(lData, 0);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                myValue = new SecurityIdentifier(theString);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            // GetBinaryForm fills only the SID's own BinaryLength, so the result is always 68
            // bytes with zeros after the SID, matching GetSize.
            var lData = new byte[SID_SIZE];
            myValue.GetBinaryForm(lData, 0);
            return lData;
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }
        public override SecurityIdentifier GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return SID_SIZE;
        }
    }

    internal class SerialValueDateTime : SerialValue<DateTime>
    {
        private const uint SIZE = 8;
        /// <summary>
        /// The binary form is an unsigned count of whole seconds since 1970-01-01 UTC. EPOCH also
        /// stands for "Never" in the text form.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0,0,0, DateTimeKind.Utc); 
        private static readonly DateTime EPOCH32 = new DateTime(2000, 1, 1, 0,0,0, DateTimeKind.Utc); 

        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // For example, 86400 gives 1970-01-02 00:00 UTC. A count too large for DateTime
                // makes AddSeconds throw, which becomes false.
                myValue = EPOCH.AddSeconds(BitConverter.ToUInt64(theBin, (int)theIndex));
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                // "Never" maps to EPOCH, matching WriteToString. Any other text is parsed with the
                // current culture and converted to UTC, with text that has no zone taken as local
                // time.
                if (theString == "Never")
                {
                    myValue = EPOCH;
                }
                else
                {
                    myValue = DateTime.Parse(theString).ToUniversalTime();
                }
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            // The cast to UInt64 drops the fractional part, so a value read back from these bytes
            // has no sub-second part.
            return BitConverter.GetBytes((UInt64)(myValue - EPOCH).TotalSeconds);
        }
        public override string WriteToString()
        {
            if ( myValue == EPOCH )
                return "Never";
            // The text form is local time in the current culture's format, the inverse of the
            // ToUniversalTime step in Deserialize(string).
            return myValue.ToLocalTime().ToString();
        }
        public override DateTime GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 8;
        }
    }

    /// <summary>
    /// Wraps a DateTime in a separate struct type; its default holds DateTime.MinValue.
    /// </summary>
    public struct DateTime32
    {
        public DateTime DateTime;
    }


    internal class SerialValueDateTime32 : SerialValue<DateTime32>
    {
        private const uint SIZE = 4;
        /// <summary>
        /// The 4-byte form counts seconds from 2000-01-01 UTC, so 86400 reads as 2000-01-02 00:00
        /// UTC. The largest count, 4294967295, reaches early 2136.
        /// </summary>
        private static readonly DateTime EPOCH = new DateTime(2000, 1, 1, 0,0,0, DateTimeKind.Utc); 

        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // Assigning to myValue.DateTime updates the struct in place, which works because
                // myValue is a field and not a property.
                myValue.DateTime = EPOCH.AddSeconds( BitConverter.ToUInt32(theBin, (int)theIndex));
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                if (theString == "Never")
                {
                    myValue.DateTime = EPOCH;
                }
                else
                {
                    myValue.DateTime = DateTime.Parse(theString).ToUniversalTime();
                }
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            // Whole seconds since 2000 are written, the inverse of Deserialize(byte[], uint) for
            // dates from 2000 onward.
            return BitConverter.GetBytes((UInt32) (myValue.DateTime - EPOCH).TotalSeconds );
        }
        public override string WriteToString()
        {
            if ( myValue.DateTime == EPOCH )
                return "Never";
            return myValue.DateTime.ToLocalTime().ToString();
        }
        public override DateTime32 GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return 4;
        }
    }

    /// <summary>
    /// Fixed-length byte string. The length given to the constructor sets the size read, written
    /// and reported by GetSize, and myValue is allocated once at that size.
    /// </summary>
    internal class SerialValueStringAscii : SerialValue<byte[]>
    {
        private readonly uint myLength;

        public SerialValueStringAscii(uint theLength)
        {
            myLength = theLength;
            myValue = new byte[myLength];
        }

        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // Copies exactly myValue.Length bytes starting at theIndex. A source with fewer
                // bytes remaining makes the copy throw and the method return false.
                Array.Copy(theBin, theIndex, myValue, 0, myValue.Length);
            }
            catch( Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                // A string whose length differs from the buffer returns false without recording an
                // error, so GetError keeps its earlier value. For example, a 3-character string
                // against a 4-byte buffer is rejected.
                if (theString.Length != myValue.Length)
                    return false;
                for( var i=0; i < myValue.Length; i++)
                {
                    // this cast from char to byte is fine __ because __ we only use 
                    // the string type for ascii and utf-8 strings
                    myValue[i] = (byte)theString[i];
                }
            }
            catch( Exception e )
            {
                SetError( e.Message );
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            var lBytes = new byte[myValue.Length];
            // Returns a copy, so callers can change the result freely. GetData, by contrast,
            // returns the internal array itself, and changes to it alter this value.
            Array.Copy(myValue, lBytes, lBytes.Length);
            return lBytes;
        }
        public override string WriteToString()
        {
            // Encoding.Default depends on the platform and system settings, and any zero bytes in
            // the buffer appear as '\0' characters in the text.
            return System.Text.Encoding.Default.GetString(myValue);
        }
        public override byte[] GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return (uint)myValue.Length;
        }
        public override string GetType()
        {
            // For a 16-byte buffer this gives "asciistring(16)".
            return "asciistring(" + myValue.Length.ToString() + ")";
        }
    }

    /// <summary>
    /// Delegates every conversion to the FileMode value itself. The bool from FromBinary and
    /// FromString is returned as is; only exceptions are turned into false with a message.
    /// </summary>
    internal class SerialValueFileMode : SerialValue<FileMode>
    {
        public SerialValueFileMode(FileMode theMode)
        {
            myValue = theMode;
        }
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                return myValue.FromBinary(theBin, theIndex);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                return myValue.FromString(theString);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
        }
        public override byte[] WriteToBin()
        {
            return myValue.ToBinary();
        }
        public override string WriteToString()
        {
            return myValue.ToString();
        }

        public override FileMode GetData()
        {
 	        return myValue;
        }

        public override uint GetSize()
        {
            return myValue.GetSize();
        }
    }

    internal class SerialValueEnum : SerialValue<Enum>
    {
        private uint mySize;
        /// <summary>
        /// The sample value fixes both the enum type and the binary size for all later reads and
        /// writes. A null argument throws from the constructor, since GetByteSize calls GetType on
        /// it.
        /// </summary>
        public SerialValueEnum(Enum theEnum)
        {
            myValue = theEnum;
            mySize = GetByteSize(myValue);
        }

        public override Enum GetData()
        {
            return myValue;
        }
        public override uint GetSize()
        {
            return mySize;
        }

        public override string GetType()
        {
            // base.GetType() resolves to SerialValue<Enum> and gives "System.Enum", so a
            // byte-backed enum such as SectorType reports "System.Enum(Byte)".
            return base.GetType() + "(" + myValue.GetTypeCode() + ")";
        }
        public override bool Deserialize(byte[] theBin, uint theIndex)
        {
            try
            {
                // Parse uses the current myValue's type, so each read keeps the enum type given to
                // the constructor.
                myValue = Parse(myValue, theBin, theIndex);
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override bool Deserialize(string theString)
        {
            try
            {
                // Enum.Parse accepts a member name or a numeric string, and a number with no
                // matching member still succeeds.
                myValue = Enum.Parse(myValue.GetType(), theString) as Enum;
            }
            catch (Exception e)
            {
                SetError(e.Message);
                return false;
            }
            return true;
        }
        public override byte[] WriteToBin()
        {
            return ToBytes(myValue);
        }
        public override string WriteToString()
        {
            // Converting to the underlying TypeCode makes the text numeric:
            // SectorType.EnvelopeSectorType_Directory is written as "8", not as its name.
            return Convert.ChangeType(myValue, myValue.GetTypeCode()).ToString();
        }

        /// <summary>
        /// Maps the underlying integer type to its byte count. Any other underlying type throws
        /// NotImplementedException, which the constructor does not catch.
        /// </summary>
        private static uint GetByteSize( Enum theEnum )
        {
            Type lUnderlyingType = Enum.GetUnderlyingType(theEnum.GetType());

            if (lUnderlyingType == typeof(byte))
            {
                return 1;
            }

            if (lUnderlyingType == typeof(sbyte))
            {
                return 1;
            }

            if (lUnderlyingType == typeof(short))
            {
                return 2;
            }

            if (lUnderlyingType == typeof(ushort))
            {
                return 2;
            }

            if (lUnderlyingType == typeof(int))
            {
                return 4;
            }

            if (lUnderlyingType == typeof(uint))
            {
                return 4;
            }

            if (lUnderlyingType == typeof(long))
            {
                return 8;
            }

            if (lUnderlyingType == typeof(ulong))
            {
                return 8;
            }

            throw new NotImplementedException("Unsupported underlying enum type '" + lUnderlyingType.ToString() + "'.");
        }

        private static Enum Parse(Enum theEnum, byte[] theBin, uint theIndex)
        {
            Type lUnderlyingType = Enum.GetUnderlyingType(theEnum.GetType());
            Type lEnumType = theEnum.GetType();

            int lIndex = (int)theIndex;

            if (lUnderlyingType == typeof(byte))
                return Enum.ToObject( lEnumType, theBin[lIndex] ) as Enum;

            if (lUnderlyingType == typeof(sbyte))
                return Enum.ToObject(lEnumType, (sbyte)theBin[lIndex]) as Enum;

            if (lUnderlyingType == typeof(short))
                return Enum.ToObject(lEnumType, BitConverter.ToInt16(theBin, lIndex)) as Enum;

            if (lUnderlyingType == typeof(ushort))
                return Enum.ToObject(lEnumType, BitConverter.ToUInt16(theBin, lIndex)) as Enum;

            if (lUnderlyingType == typeof(int))
                return Enum.ToObject(lEnumType, BitConverter.ToInt32(theBin, lIndex)) as Enum;

            if (lUnderlyingType == typeof(uint))
                return Enum.ToObject(lEnumType, BitConverter.ToUInt32(theBin, lIndex)) as Enum;

            if (lUnderlyingType == typeof(long))
                return Enum.ToObject(lEnumType, BitConverter.ToInt64(theBin, lIndex)) as Enum;

            if (lUnderlyingType == typeof(ulong))
                return Enum.ToObject(lEnumType, BitConverter.ToUInt64(theBin, lIndex)) as Enum;

            throw new NotImplementedException("Unsupported underlying enum type '" + lUnderlyingType.ToString() + "'.");
        }

        private static byte[] ToBytes(Enum theEnum)
        {
            Type lUnderlyingType = Enum.GetUnderlyingType(theEnum.GetType());
            // The value goes through its decimal text and back to the underlying type before
            // BitConverter writes it. For example, a byte-backed value 8 becomes "8" and then the
            // single byte 8.
            string lValue = Convert.ChangeType(theEnum, theEnum.GetTypeCode()).ToString();

            if (lUnderlyingType == typeof(byte))
                return new byte[] { byte.Parse(lValue) };

            // unchecked turns a negative sbyte into its two's-complement byte, so -1 is written as
            // 0xFF, the inverse of the sbyte read in Parse.
            if (lUnderlyingType == typeof(sbyte))
                return new byte[] { unchecked((byte)sbyte.Parse(lValue)) };

            if (lUnderlyingType == typeof(short))
                return BitConverter.GetBytes(short.Parse(lValue));

            if (lUnderlyingType == typeof(ushort))
                return BitConverter.GetBytes(ushort.Parse(lValue));

            if (lUnderlyingType == typeof(int))
                return BitConverter.GetBytes(int.Parse(lValue));

            if (lUnderlyingType == typeof(uint))
                return BitConverter.GetBytes(uint.Parse(lValue));

            if (lUnderlyingType == typeof(long))
                return BitConverter.GetBytes(long.Parse(lValue));

            if (lUnderlyingType == typeof(ulong))
                return BitConverter.GetBytes(ulong.Parse(lValue));

            throw new NotImplementedException("Unsupported underlying enum type '" + lUnderlyingType.ToString() + "'.");
        }
    }
}
