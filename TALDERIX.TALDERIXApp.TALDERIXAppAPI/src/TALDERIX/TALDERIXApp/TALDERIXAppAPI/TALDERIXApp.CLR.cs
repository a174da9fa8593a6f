/*
 * Converts values between MeltaNex API types and System or local types, using enum casts, flag
 * remapping, IPv4 addresses packed into a uint, and seconds counted from a UTC Unix epoch. The
 * private constructor blocks instances, and the static constructor sets the epoch before any
 * method runs.
 */
using System;
using System.Net;
using MeltaNex;

namespace TALDERIX.TALDERIXApp.TALDERIXAppAPI
{
    internal class MeltaNexUtilCLR
    {
        // MARK: UnixEpoch variable
        static DateTime UnixEpoch;

        public static MeltaNex.FileCoding SysToAPI(FileCoding theFileCoding)
        {
            return (MeltaNex.FileCoding)theFileCoding;
        }

        public static uint SysIPAddressToIntAddress(IPAddress theIPAddress)
        {
            Byte[] addressBytes = theIPAddress.GetAddressBytes();
            return ((uint)addressBytes[0] << 0) | ((uint)addressBytes[1] << 8) | ((uint)addressBytes[2] << 16) | ((uint)addressBytes[3] << 24);
        }

        public static DateTime APIToSys(long theDateTime)
        {
            // The input is whole seconds, and each second is 10,000,000 ticks, so 86400 yields one
            // day past the epoch, in UTC.
            return UnixEpoch.AddTicks(theDateTime * 10000000L);
        }

        public static ObjectAttributes APIToSys(MeltaNex.ObjectAttributes theAttributes)
        {
            ObjectAttributes oAttributes = (ObjectAttributes)0;

            // Only these four flags carry over, so any other bits are dropped. oaInitialized maps
            // to oaInitialled.
            if (((UInt32)theAttributes & (UInt32)MeltaNex.ObjectAttributes.oaInitialized) != 0)
                oAttributes |= ObjectAttributes.oaInitialled;

            if (((UInt32)theAttributes & (UInt32)MeltaNex.ObjectAttributes.oaForward) != 0)
                oAttributes |= ObjectAttributes.oaForward;

            if (((UInt32)theAttributes & (UInt32)MeltaNex.ObjectAttributes.oaFile) != 0)
                oAttributes |= ObjectAttributes.oaFile;

            if (((UInt32)theAttributes & (UInt32)MeltaNex.ObjectAttributes.oaBlock) != 0)
                oAttributes |= ObjectAttributes.oaBlock;

            return oAttributes;

        }

        public static FileState APIToSys(MeltaNex.FileState theState)
        {
            return (FileState)theState;
        }

        public static CalbezoError APIToSys(MeltaNex.CalbezoError theError)
        {
            return (CalbezoError)theError;
        }

        public static IPAddress APIToSys(UInt32 theIPAddress)
        {
            return new IPAddress(theIPAddress);
        }

        static MeltaNexUtilCLR()
        {
            UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, new System.Globalization.GregorianCalendar(), DateTimeKind.Utc);
        }

        private MeltaNexUtilCLR()
        {
        }
    }
}
