/*
 * Converts values between the public management types and the native cluster, gateway and
 * boot-service layouts, in both directions wherever a pair of overloads exists. Single-choice
 * enums go through switches whose default picks a fixed value, so an unlisted enum value never
 * throws. Flag sets are rebuilt one bit at a time from zero, so any bit without its own line is
 * dropped. Addresses, times and error codes get arithmetic conversions; the pointer overloads
 * either read a native struct or write through a pointer the caller supplies. The status and
 * network-config methods resolve the simulated node that a native struct names, then copy its
 * fields while holding a lock on that node.
 */
using System;
using System.Net;
using System.IO;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
    /// <summary>
    /// This class holds static conversions between the public management types and the cluster,
    /// gateway and boot-service layouts. Flag sets are copied bit by bit, so the two sides may
    /// number their values differently. Single-choice values go through a switch with a fixed
    /// fallback.
    /// </summary>
    class CLRHelper : IDisposable
    {
        /// <summary>
        /// The constructor is private, so no code outside this class can create an instance. Every
        /// conversion is static.
        /// </summary>
        private CLRHelper()
        {
        }

        private void ReleaseManagedResources()
        {
        }

        /// <summary>
        /// Each public mode is matched by name, so the numeric values of the public and cluster
        /// enums need not agree. A mode added to either enum needs a case here, or it takes the
        /// ReadWrite fallback.
        /// </summary>
        internal static TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode
        ToCacheMode(TALDERIX.TALDERIXApp.ManagementAPI.CacheMode theCacheMode)
        {
            switch (theCacheMode)
            {
                // ReadWrite gives the same result as the default branch, so after conversion a
                // valid ReadWrite and an out-of-range input cannot be told apart.
                case TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.ReadWrite: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeReadWrite;
                case TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Write: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeWrite;
                case TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Disabled: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeDisabled;
                // An out-of-range public value falls back to ReadWrite, a usable mode, rather than
                // an error. A bad input therefore turns into a real setting.
                default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeReadWrite;
            }
        }

        /// <summary>
        /// ReadWrite, Write and Disabled round-trip unchanged. An unknown cluster mode comes back
        /// as ReadWrite, and converting that forward gives pmIL_CacheModeReadWrite, not the
        /// original unknown value.
        /// </summary>
        internal static TALDERIX.TALDERIXApp.ManagementAPI.CacheMode
        ToCacheMode(TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode theCacheMode)
        {
            switch (theCacheMode)
            {
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeReadWrite: return CacheMode.ReadWrite;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeWrite: return CacheMode.Write;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.CacheMode.pmIL_CacheModeDisabled: return CacheMode.Disabled;
                // An unknown internal mode is reported as ReadWrite, mirroring the fallback above.
                default: return CacheMode.ReadWrite;
            }
        }

        /// <summary>
        /// The same millisecond count is read here as a point in time, while ToTimeSpan(ulong)
        /// reads it as a length. Zero gives the epoch itself.
        /// </summary>
        internal static DateTime
        ToDateTime(
            ulong theTimeInMilliseconds
        )
        {
            // The input counts milliseconds since midnight, 1 January 1970 UTC, and the result
            // keeps DateTimeKind.Utc. Example: 86400000 gives 2 January 1970, 00:00 UTC.
            DateTime baseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // AddMilliseconds takes a double and rounds to the nearest whole millisecond. Inputs
            // beyond about 253402300799999 (the end of year 9999) throw
            // ArgumentOutOfRangeException.
            return baseDate.AddMilliseconds(theTimeInMilliseconds);
        }
        
        /// <summary>
        /// The result goes out through the ref parameter: any IPAddress the caller passed in is
        /// replaced by a new instance, never modified.
        /// </summary>
        internal unsafe static void
        ToIPAddress(
            TALDERIXApp_Common.IPAddress* theSource,
            ref IPAddress theDestination
        )
        {
            // The native address is read through the pointer, which must refer to a valid
            // cluster-layout address for the length of the call. The IPAddress constructor below
            // then applies its range check to the value.
            long theAddress = TALDERIXApp_Common.NEs.ipToLong(theSource);
            
            // The IPAddress(long) constructor throws ArgumentOutOfRangeException for values below
            // zero or above 0xFFFFFFFF. Whatever ipToLong returns must therefore already be in
            // that range, with the first octet in the lowest byte.
            theDestination = new IPAddress(theAddress);
        }

        internal static void 
        ToIPAddress
        (
			uint theSource,
			ref IPAddress theDestination
        )
        {
            // The source holds the first octet in its most significant byte. The shift moves the
            // 32 bits into the upper half of the long. On a little-endian host, the 64-bit byte
            // swap then puts them, reversed, into the lower half, which is the layout the
            // IPAddress constructor reads. Example: 0xC0A80001 becomes 0xC0A8000100000000, then
            // 0x000000000100A8C0, which is 192.168.0.1. The upper four bytes end up zero, so the
            // value stays inside the range the constructor accepts.
            theDestination = new IPAddress(
                    IPAddress.HostToNetworkOrder((long)theSource << 32));
        }

        /// <summary>
        /// The boot-service and cluster pointer types differ, so the compiler picks this overload
        /// or the next one from the argument's type. Both return the reader's long unchanged.
        /// </summary>
        internal unsafe static long
        ToIPAddress(
            TALDERIXApp_BootstrapCommon.IPAddress* theAddress
        )
        {
            // This returns the raw value from the boot-service layout without building an
            // IPAddress, so no range check is applied here.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Bootstrap.NEs.ipToLong(theAddress);      
        }

        /// <summary>
        /// A caller can pass this long to new IPAddress(long) and get the same address the ref
        /// overload would have built from the same pointer.
        /// </summary>
        internal unsafe static long
        ToIPAddress(
            TALDERIXApp_Common.IPAddress* theAddress
        )
        {
            // The raw value comes from the cluster layout. This is the same call the ref overload
            // makes before it constructs an IPAddress.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.NEs.ipToLong(theAddress);
        }

        /// <summary>
        /// On a big-endian host HostToNetworkOrder returns its input unchanged, so the 32 bits
        /// would stay in the upper half of the long. The little-endian examples in this class
        /// depend on the host's byte order.
        /// </summary>
        internal static long
        ToIPAddress(
            uint theSource
        )
        {
            // This is the same arithmetic as the overload above, but it returns the raw long that
            // would be handed to the IPAddress constructor. Example on a little-endian host:
            // 0xC0A80001 gives 0x0100A8C0. No IPAddress is built here, so no range check takes
            // place.
            return IPAddress.HostToNetworkOrder((long)theSource << 32);
        }

        internal static int
        ToServerName(
            long theAddress
        )
        {
            // This inverts the uint-based ToIPAddress. Only the low 32 bits of the long are kept,
            // and on a little-endian host their bytes are reversed, so the first octet moves into
            // the most significant byte. Example: 0x0100A8C0 gives 0xC0A80001. Any bits above the
            // low 32 are discarded by the cast.
            return IPAddress.NetworkToHostOrder((int)theAddress);
        }

        internal static int
        ToServerName(
            IPAddress theAddress
        )
        {
            // A null address gives 0 rather than an exception, so callers can pass an unset
            // address straight through.
            if (theAddress == null)
                return 0;

            // GetAddressBytes returns the octets in network order, first octet first: four bytes
            // for IPv4 and sixteen for IPv6. Only the first four are read below.
            byte[] bytes = theAddress.GetAddressBytes();
            return (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3];
        }

        internal unsafe static TALDERIXApp_Common.TimeSpan*
        ToTimeSpan(
            TALDERIXApp_Common.TimeSpan* s,
            TimeSpan theTime
        )
        {
            // The cast truncates toward zero, so sub-second parts are dropped. Example: 90.9
            // seconds is stored as 90 and negative -1.5 as -1. A span longer than int.MaxValue
            // seconds, about 68 years, does not fit, and an unchecked double-to-int cast then
            // gives an unspecified value.
            TALDERIXApp_Common.NEs.set_seconds(s, (int)theTime.TotalSeconds);
            // The same pointer that was filled in is returned, so the call can be used inline as
            // an argument. The pointer must refer to writable storage owned by the caller.
            return s;
        }

        /// <summary>
        /// Used for durations rather than points in time. Zero gives TimeSpan.Zero, and 60000 gives
        /// one minute.
        /// </summary>
        internal static TimeSpan
        ToTimeSpan(
            ulong theTimeInMilliseconds
        )
        {
            // FromMilliseconds takes a double and rounds to whole milliseconds. Example: 1500
            // gives 1.5 seconds. Inputs above about 922337203685477 (the TimeSpan maximum) throw
            // OverflowException.
            return TimeSpan.FromMilliseconds(theTimeInMilliseconds);
        }

        /// <summary>
        /// No method in this class writes the boot-service TimeSpan. Only the cluster layout is
        /// written, by ToTimeSpan(s, theTime) above, so this overload only reads.
        /// </summary>
        internal unsafe static TimeSpan
        ToTimeSpan(
            TALDERIXApp_BootstrapCommon.TimeSpan* theTime
        )
        {
            // The boot-service value carries whole seconds only, so the result never has a
            // fractional part. Example: 3600 gives one hour.
            return TimeSpan.FromSeconds(TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Bootstrap.NEs.get_seconds(theTime));
        }

        /// <summary>
        /// This is the reader paired with ToTimeSpan(s, theTime). Writing a one-hour span through
        /// that method and reading it back here gives exactly one hour, because whole seconds pass
        /// through unchanged.
        /// </summary>
        internal unsafe static TimeSpan
        ToTimeSpan(
            TALDERIXApp_Common.TimeSpan* theTime
        )
        {
            // The cluster value carries whole seconds only, so any fraction set by the writer
            // above has already been lost. Example: a 90.9 second span written earlier reads back
            // as 90 seconds.
            return TimeSpan.FromSeconds(TALDERIXApp_Common.NEs.get_seconds(theTime));
        }

        /// <summary>
        /// Builds the gateway option set from the public one bit by bit, starting from zero. Each
        /// of the six public options has one line, so the result carries at most those six internal
        /// bits, whatever else the input holds.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.AntivirusPolicyOption
        ToAntivirusPolicyOption(
            AntivirusPolicyOption theOption
        	)
        {
            // The mask is an int and is cast once at the end, so every internal option value ORed
            // in must fit in the gateway enum's underlying type.
            int mask = 0;

            // AlertEmail corresponds to the internal bit named Yes. Each flag is tested
            // separately, so the numeric values in the two enums need not match. A bit with no
            // line here is dropped. If a flag ever used the sign bit of a signed underlying type,
            // the AND would give a negative value and the greater-than-zero test would treat the
            // flag as clear.
            mask |= (((theOption & AntivirusPolicyOption.AlertEmail) > 0) ? (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.Yes : 0);
            // Example: AlertEmail together with AlertSnmp sets the internal Yes and AlertSnmp
            // bits. An input of zero leaves mask at 0, the gateway enum's zero value.
            mask |= (((theOption & AntivirusPolicyOption.AlertSnmp) > 0) ? (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.AlertSnmp : 0);
            mask |= (((theOption & AntivirusPolicyOption.AlertOnWarnings) > 0) ? (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.AlertWarnings : 0);
            mask |= (((theOption & AntivirusPolicyOption.BackgroundScanIgnoreDefinitionChange) > 0) ?(int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.BackgroundScanIgnoreDefinitionChange : 0);
            // DeleteInfected keeps its name on both sides. Only AlertEmail, AlertOnWarnings and
            // FollowAntivirusProvider change name in this table.
            mask |= (((theOption & AntivirusPolicyOption.DeleteInfected) > 0) ? (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.DeleteInfected : 0);
            // FollowAntivirusProvider corresponds to the internal bit named FollowAntivirus.
            mask |= (((theOption & AntivirusPolicyOption.FollowAntivirusProvider) > 0) ? (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.FollowAntivirus : 0);

            // The cast does not check that mask is a defined member. The result is just the union
            // of the bits set above.
            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption)mask;
        }

        /// <summary>
        /// The reverse table reads the same six internal bits. Any other internal bit is dropped
        /// and never reaches the public value.
        /// </summary>
        internal static AntivirusPolicyOption
        ToAntivirusPolicyOption(
            TALDERIXApp_GatewayCommon.AntivirusPolicyOption theOption
        	)
        {
            // new AntivirusPolicyOption() is the enum's zero value, so the result starts with no
            // options set.
            AntivirusPolicyOption mask = new AntivirusPolicyOption();

            // The internal bit named Yes becomes AlertEmail. This mirrors the mapping in the other
            // direction, so these six flags survive a round trip unchanged.
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.Yes) > 0) ? AntivirusPolicyOption.AlertEmail : 0);
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.AlertSnmp) > 0) ? AntivirusPolicyOption.AlertSnmp : 0);
            // The internal AlertWarnings bit becomes the public AlertOnWarnings flag.
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.AlertWarnings) > 0) ?AntivirusPolicyOption.AlertOnWarnings : 0);
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.BackgroundScanIgnoreDefinitionChange) > 0) ? AntivirusPolicyOption.BackgroundScanIgnoreDefinitionChange: 0);
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.DeleteInfected) > 0) ? AntivirusPolicyOption.DeleteInfected : 0);
            // Each test reads only theOption, so the order of these six lines does not affect the
            // result.
            mask |= (((theOption & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyOption.FollowAntivirus) > 0) ? AntivirusPolicyOption.FollowAntivirusProvider: 0);

            return (mask);
        }

        /// <summary>
        /// Single days go through a switch rather than bit tests. Unlike the option sets above, a
        /// value that names more than one day is not split into its parts.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.AntivirusPolicyDay
        ToAntivirusPolicyDay(
            AntivirusPolicyDay theDay
        )
        {
            // This maps exactly one day. A value that is not a single listed member, such as two
            // days combined or None, gives None.
            switch (theDay)
            {
                // Each public day maps by name to the internal day of the same name, so the two
                // enums may number their days differently.
                case AntivirusPolicyDay.Monday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Monday;
                case AntivirusPolicyDay.Tuesday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Tuesday;
                case AntivirusPolicyDay.Wednesday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Wednesday;
                case AntivirusPolicyDay.Thursday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Thursday;
                case AntivirusPolicyDay.Friday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Friday;
                case AntivirusPolicyDay.Saturday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Saturday;
                case AntivirusPolicyDay.Sunday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Sunday;
                default: break;
            }

            // Reached for None and for every value without a case, so None round-trips to None.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.None;
        }

        /// <summary>
        /// This mirrors the public-to-internal day mapping, so the seven named days survive a round
        /// trip unchanged.
        /// </summary>
        internal static AntivirusPolicyDay
        ToAntivirusPolicyDay(
            TALDERIXApp_GatewayCommon.AntivirusPolicyDay theDay
        )
        {
            // Exactly one internal day maps to one public day. Anything else, including combined
            // values, gives None.
            switch (theDay)
            {
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Monday: return AntivirusPolicyDay.Monday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Tuesday: return AntivirusPolicyDay.Tuesday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Wednesday: return AntivirusPolicyDay.Wednesday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Thursday: return AntivirusPolicyDay.Thursday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Friday: return AntivirusPolicyDay.Friday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Saturday: return AntivirusPolicyDay.Saturday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyDay.Sunday: return AntivirusPolicyDay.Sunday;
                default: break;
            }

            // Reached for an internal None and for any value without a case.
            return AntivirusPolicyDay.None;
        }

        /// <summary>
        /// This is a single interval unit, not a set, so the switch chooses exactly one result.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType
        ToAntivirusPolicyIntervalType(
            AntivirusPolicyIntervalType theType
        )
        {
            // Hours, Days and Weeks map by name. Any other value, including None, gives None.
            switch (theType)
            {
                // Example: Days converts to the internal Days and comes back as Days. None and any
                // unlisted value both become None.
                case AntivirusPolicyIntervalType.Hours: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Hours;
                case AntivirusPolicyIntervalType.Days: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Days;
                case AntivirusPolicyIntervalType.Weeks: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Weeks;
                default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.None;
            }
        }

        /// <summary>
        /// This is the reverse of the interval mapping above, with the same None fallback, so
        /// Hours, Days and Weeks survive a round trip.
        /// </summary>
        internal static AntivirusPolicyIntervalType
        ToAntivirusPolicyIntervalType(
            TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType theType
        )
        {
            switch (theType)
            {
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Hours: return AntivirusPolicyIntervalType.Hours;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Days: return AntivirusPolicyIntervalType.Days;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.AntivirusPolicyIntervalType.Weeks: return AntivirusPolicyIntervalType.Weeks;
                // Any internal interval without a case is reported as None, including one that has
                // no public counterpart.
                default: return AntivirusPolicyIntervalType.None;
            }
        }

        /// <summary>
        /// Only one public level is translated, so the result is either Enforce or the zero value.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.AntivirusSecurityLevel
        ToAntivirusSecurityLevel(
            AntivirusSecurityLevel theLevel
        )
        {
            // The conditional has type byte, because Enforce is cast to byte and the literal 0
            // fits in a byte. It widens back to int when ORed into mask, so Enforce must fit in
            // eight bits.
            int mask = 0;

            // RequireScan is the only public level carried over, and it becomes the internal
            // Enforce bit. Any other bit in the input is dropped, and with no flags the result is
            // zero.
            mask |= (((theLevel & AntivirusSecurityLevel.RequireScan) > 0)
                    ? (byte)TALDERIXApp_GatewayCommon.AntivirusSecurityLevel.Enforce : 0);

            // Example: RequireScan gives Enforce. An input without RequireScan gives the gateway
            // zero value.
            return (TALDERIXApp_GatewayCommon.AntivirusSecurityLevel)mask;
        }

        internal static AntivirusSecurityLevel
        ToAntivirusSecurityLevel(
            TALDERIXApp_GatewayCommon.AntivirusSecurityLevel theLevel
        )
        {
            // Starts at the public zero value, so an internal level without Enforce comes back
            // with no flags.
            AntivirusSecurityLevel mask = new AntivirusSecurityLevel ();

            // Only Enforce is read back. Other internal bits produce no public flag.
            mask |= (((theLevel & TALDERIXApp_GatewayCommon.AntivirusSecurityLevel.Enforce) > 0) ? AntivirusSecurityLevel.RequireScan : 0);

            return (mask);
        }

        /// <summary>
        /// Each public priority maps by name, so the numeric values on the two sides need not
        /// agree.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.BackupPolicyPriority
        ToBackupPolicyPriority(
            BackupPolicyPriority thePriority
        )
        {
            // An unknown priority gives None rather than a default level.
            switch (thePriority)
            {
                // Low, Medium and High are the only cases. A public None has no case of its own
                // and reaches the default, which also gives None.
                case BackupPolicyPriority.Low: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.Low;
                case BackupPolicyPriority.Medium: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.Medium;
                case BackupPolicyPriority.High: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.High;
                default:return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.None; 
            }
        }

        /// <summary>
        /// This is the reverse of the priority mapping above, so the three levels survive a round
        /// trip.
        /// </summary>
        internal static BackupPolicyPriority
        ToBackupPolicyPriority(
            TALDERIXApp_GatewayCommon.BackupPolicyPriority thePriority
        )
        {
            switch (thePriority)
            {
                // An internal Low comes back as the public Low, and likewise for Medium and High.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.Low: return BackupPolicyPriority.Low;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.Medium: return BackupPolicyPriority.Medium;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.BackupPolicyPriority.High: return BackupPolicyPriority.High;
                // An unknown internal priority is reported as None.
                default:return TALDERIX.TALDERIXApp.ManagementAPI.BackupPolicyPriority.None; 
            }
        }

        /// <summary>
        /// Translates a reset request for the boot service. This class has no reverse conversion,
        /// so Invalid never comes back from here as a public value.
        /// </summary>
        internal static TALDERIXApp_BootstrapCommon.BootstrapResetType
        ToBootstrapResetType(
            BootstrapResetType theType
        )
        {
            switch (theType)
            {
                // Each of the seven reset types maps by name. The kill and restart variants stay
                // separate values on both sides.
                case BootstrapResetType.Reset: return TALDERIXApp_BootstrapCommon.BootstrapResetType.Reset;
                case BootstrapResetType.HardReset: return TALDERIXApp_BootstrapCommon.BootstrapResetType.HardReset;
                case BootstrapResetType.KillGateway: return TALDERIXApp_BootstrapCommon.BootstrapResetType.KillGateway;
                case BootstrapResetType.KillObjectStore: return TALDERIXApp_BootstrapCommon.BootstrapResetType.KillObjectStore;
                case BootstrapResetType.KillBootstrap: return TALDERIXApp_BootstrapCommon.BootstrapResetType.KillBootstrap;
                case BootstrapResetType.RestartGateway: return TALDERIXApp_BootstrapCommon.BootstrapResetType.RestartGateway;
                case BootstrapResetType.RestartObjectStore: return TALDERIXApp_BootstrapCommon.BootstrapResetType.RestartObjectStore;
                // Reset types map by name. Any other value becomes Invalid, which the boot service
                // receives as is.
                default:return TALDERIXApp_BootstrapCommon.BootstrapResetType.Invalid; 
            }
        }

        /// <summary>
        /// Chooses one configuration file for the boot service. This class has no reverse
        /// conversion for it.
        /// </summary>
        internal static TALDERIXApp_BootstrapCommon.ConfigFile
        ToConfigFile(
            ConfigFile theFile
        )
        {
            switch (theFile)
            {
                // The four public selectors map by name to their boot-service counterparts.
                case ConfigFile.ObjectStore_Cluster: return TALDERIXApp_BootstrapCommon.ConfigFile.ObjectStore_Cluster;
                case ConfigFile.ObjectStore_Server: return TALDERIXApp_BootstrapCommon.ConfigFile.ObjectStore_Server;
                case ConfigFile.Gateway_Cluster: return TALDERIXApp_BootstrapCommon.ConfigFile.Gateway_Cluster;
                case ConfigFile.Gateway_Server: return TALDERIXApp_BootstrapCommon.ConfigFile.Gateway_Server;
                // An unknown file selector becomes None.
                default: return TALDERIXApp_BootstrapCommon.ConfigFile.None;
            }
        }

        /// <summary>
        /// Builds the cluster flag set from the public one with independent bit tests.
        /// </summary>
        internal static TALDERIXApp_Common.ClusterConfigFlags
        ToClusterConfigFlags(
            ClusterConfigFlags theFlags
        )
        {
            // Three flags are carried over. Other bits in the public value are dropped, and zero
            // gives zero.
            int mask = 0;

            // Example: UseLocation with LatitudeAlphanumeric sets those two internal bits and
            // leaves LongitudeAlphanumeric clear.
            mask |= (((theFlags & ClusterConfigFlags.UseLocation) > 0) ?
                    (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ClusterConfigFlags.UseLocation : 0);
            mask |= (((theFlags & ClusterConfigFlags.LatitudeAlphanumeric) > 0) ?
                    (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ClusterConfigFlags.LatitudeAlphanumeric : 0);
            mask |= (((theFlags & ClusterConfigFlags.LongitudeAlphanumeric) > 0) ?
                    (int)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ClusterConfigFlags.LongitudeAlphanumeric : 0);

            // The cast does not check the mask, so the result holds exactly the bits ORed in
            // above.
            return (TALDERIXApp_Common.ClusterConfigFlags)mask;
        }

        /// <summary>
        /// Reads the three cluster bits back into the public flag set.
        /// </summary>
        internal static ClusterConfigFlags
        ToClusterConfigFlags(
            TALDERIXApp_Common.ClusterConfigFlags theFlags
        )
        {
            // This mirrors the conversion above, so these three flags survive a round trip.
            ClusterConfigFlags mask = new ClusterConfigFlags();

            // Each internal bit is tested on its own, so an internal value with only
            // LongitudeAlphanumeric gives only that public flag.
            mask |= (((theFlags & TALDERIXApp_Common.ClusterConfigFlags.UseLocation) > 0) ?
                    ClusterConfigFlags.UseLocation : 0);
            mask |= (((theFlags & TALDERIXApp_Common.ClusterConfigFlags.LatitudeAlphanumeric) > 0) ?
                    ClusterConfigFlags.LatitudeAlphanumeric : 0);
            mask |= (((theFlags & TALDERIXApp_Common.ClusterConfigFlags.LongitudeAlphanumeric) > 0) ?
                    ClusterConfigFlags.LongitudeAlphanumeric : 0);

            return mask;
        }

        /// <summary>
        /// Maps the public cluster flags into the raw 64-bit form of the gateway layout.
        /// </summary>
        internal static ulong
        ToClusterFlags(
            ClusterFlags theFlags
        )
        {
            // The internal form is a plain 64-bit mask, so the result is returned as ulong rather
            // than an enum. Only the two alert-ignore bits are carried over.
            ulong mask = 0;
            // The public bit is read against the public enum and written as the gateway value
            // widened to ulong, so the two enums may number these flags differently.
            mask |= (((theFlags & ClusterFlags.IgnoreIGMPQuerierAlerts) > 0) ?
                    (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.ClusterFlags.IgnoreIGMPQuerierAlerts : 0);

            mask |= (((theFlags & ClusterFlags.IgnoreSSHAlerts) > 0)
                 ? (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.ClusterFlags.IgnoreSSHAlerts : 0);
            // A zero input gives 0. ToClusterFlags(ulong) below reads this raw form back.
            return mask;
        }

        /// <summary>
        /// Reads the raw 64-bit mask, which the caller supplies as a plain ulong rather than as the
        /// gateway enum.
        /// </summary>
        internal static ClusterFlags
        ToClusterFlags(
            ulong theFlags
        )
        {
            // The raw mask is tested against the gateway enum values cast to ulong. Bits other
            // than the two alert-ignore flags are ignored.
            ClusterFlags mask = new ClusterFlags();

            // Example: a raw value with both alert-ignore bits plus some unlisted bits gives
            // exactly IgnoreIGMPQuerierAlerts | IgnoreSSHAlerts.
            mask |= (((theFlags & (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.ClusterFlags.IgnoreIGMPQuerierAlerts) > 0) ?
                    ClusterFlags.IgnoreIGMPQuerierAlerts : 0);
            mask |= (((theFlags & (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.ClusterFlags.IgnoreSSHAlerts) > 0)
                 ? ClusterFlags.IgnoreSSHAlerts : 0);
            return mask;
        }

        /// <summary>
        /// Converts internal to public only. ToDiskInfo calls it for each disk's health.
        /// </summary>
        internal static DiskHealth
        ToDiskHealth(
            TALDERIXApp_Common.DiskHealth theHealth
        )
        {
            switch (theHealth)
            {
                // An internal None maps to the public None, the same result an unknown value gets.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.None: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.None;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.Healthy: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.Healthy;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.Failing: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.Failing;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.Failed: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.Failed;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.PendingFailure: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.PendingFailure;
                // Degraded is the last named state. A health value added to the internal enum
                // needs a case here, or it reads as None.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskHealth.Degraded: return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.Degraded;
                default: break;
            }

            // An unknown internal health value is reported as None, not Healthy.
            return TALDERIX.TALDERIXApp.ManagementAPI.DiskHealth.None;
        }

        /// <summary>
        /// Converts the public disk provider mode for the cluster layout.
        /// </summary>
        internal static TALDERIXApp_Common.DiskProviderMode
        ToDiskProviderMode(
            DiskProviderMode theMode
        )
        {
            switch (theMode)
            {
                // Native is also the fallback, so a valid Native and an unlisted value produce the
                // same internal mode.
                case DiskProviderMode.Native: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskProviderMode.Native;
                case DiskProviderMode.Disabled: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskProviderMode.Disabled;
                default: break;
            }

            // An unknown public mode is sent as Native, not Disabled.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskProviderMode.Native;
        }

        /// <summary>
        /// This is the reverse of the provider mode mapping above. Both directions fall back to
        /// Native.
        /// </summary>
        internal static DiskProviderMode
        ToDiskProviderMode(
            TALDERIXApp_Common.DiskProviderMode theMode
        )
        {
            switch (theMode)
            {
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskProviderMode.Native: return DiskProviderMode.Native;
                // Disabled is the only mode that comes back as anything other than Native.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskProviderMode.Disabled: return DiskProviderMode.Disabled;
                default: break;
            }

            // An unknown internal mode is reported as Native.
            return TALDERIX.TALDERIXApp.ManagementAPI.DiskProviderMode.Native;
        }

        /// <summary>
        /// Converts the public slot type for the cluster layout.
        /// </summary>
        internal static TALDERIXApp_Common.DiskSlotType
        ToDiskSlotType(
            DiskSlotType theType
        )
        {
            switch (theType)
            {
                // None, Storage and Cache map by name. An explicit None and an unlisted value both
                // give None.
                case DiskSlotType.None: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.None;
                case DiskSlotType.Storage: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.Storage;
                case DiskSlotType.Cache: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.Cache;
                default: break;
            }

            // Reached for any public slot type without a case.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.None;
        }

        /// <summary>
        /// ToServerStatus uses the same three internal slot types to pick disk checksums, and
        /// ToDiskInfo uses them to decide IsRotational.
        /// </summary>
        internal static DiskSlotType
        ToDiskSlotType(
            TALDERIXApp_Common.DiskSlotType theType
        )
        {
            switch (theType)
            {
                // None, Storage and Cache round-trip unchanged through this overload and the one
                // above.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.None: return DiskSlotType.None;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.Storage: return DiskSlotType.Storage;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType.Cache: return DiskSlotType.Cache;
                default: break;
            }

            // An unknown internal slot type is reported as None.
            return DiskSlotType.None;
        }

        /// <summary>
        /// Converts internal to public only. ToDiskInfo uses it for each disk's State.
        /// </summary>
        internal static DiskState
        ToDiskState(
            TALDERIXApp_Common.DiskState theState
        )
        {
            switch (theState)
            {
                // Five named states map by name. An explicit None and an unknown value both give
                // None.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskState.None: return DiskState.None;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskState.Online: return DiskState.Online;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskState.Offline: return DiskState.Offline;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskState.Missing: return DiskState.Missing;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskState.Retired: return DiskState.Retired;
                default: break;
            }

            // An unknown internal disk state is reported as None.
            return DiskState.None;
        }

        /// <summary>
        /// Converts internal to public only. ToDiskInfo uses it for each disk's SlotState.
        /// </summary>
        internal static DiskSlotState
        ToDiskSlotState(
            TALDERIXApp_Common.DiskSlotState theSlotState
        )
        {
            switch (theSlotState)
            {
                // Eight slot states map by name. Empty is also the fallback, so an unknown state
                // reads as an empty slot.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Empty: return DiskSlotState.Empty;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.New: return DiskSlotState.New;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Error: return DiskSlotState.Error;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Online: return DiskSlotState.Online;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Offline: return DiskSlotState.Offline;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Initializing: return DiskSlotState.Initializing;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Checking: return DiskSlotState.Checking;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState.Pending: return DiskSlotState.Pending;
                default: break;
            }

            // An unknown internal slot state is reported as Empty.
            return DiskSlotState.Empty;
        }

        internal static TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode
        ToError(
            TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode theError
        )
        {
            // Only the listed internal codes are translated. Any other value becomes UnknownError
            // instead of throwing, so callers always receive a public code. The mapping is one-way
            // and many-to-one.
            switch (theError)
            {
                // None maps to None, which the pointer overload below turns into the shared
                // ManagementError.None.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None: return ManagementErrorCode.None;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.NetworkFailed: return ManagementErrorCode.NetworkFailed;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.OperationFailed: return ManagementErrorCode.OperationFailed;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.TransportError: return ManagementErrorCode.TransportError;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidDiskState: return ManagementErrorCode.InvalidDiskState;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidArgument: return ManagementErrorCode.InvalidArgument;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidNodeState: return ManagementErrorCode.InvalidNodeState;
                // This is correct, it only divides up the otherwise same error conditions
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidVersion1:
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidVersion2: return ManagementErrorCode.InvalidVersion;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidCredentials: return ManagementErrorCode.InvalidCredentials;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.AlreadyExists: return ManagementErrorCode.AlreadyExists;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.NotFound: return ManagementErrorCode.NotFound;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.StorageIsOffline: return ManagementErrorCode.StorageIsOffline;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.Timeout: return ManagementErrorCode.Timeout;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.AlreadyJoined: return ManagementErrorCode.AlreadyJoined;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.NotJoined: return ManagementErrorCode.NotJoined;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.ServerIssue: return ManagementErrorCode.ServerIssue;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.NotEmpty: return ManagementErrorCode.NotEmpty;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.TimeSkew: return ManagementErrorCode.TimeSkew;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.ReadOnly: return ManagementErrorCode.ReadOnly;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.JoinDnsEntryMissing: return ManagementErrorCode.JoinDnsEntryMissing;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidHostname: return ManagementErrorCode.InvalidHostname;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InsufficientPrivileges: return ManagementErrorCode.InsufficientPrivileges;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.JoinQuotaExceeded: return ManagementErrorCode.JoinQuotaExceeded;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.Rebooting: return ManagementErrorCode.Rebooting;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.Pending: return ManagementErrorCode.Pending;
                // Breaking out instead of returning leaves a single fallback return below for
                // every unmatched code.
                default: break;
            }

            // This is reached for every internal code without a case above.
            return ManagementErrorCode.UnknownError;
        }

        /// <summary>
        /// Casting an int to an enum never throws in C#, even for an undefined value. Every int
        /// therefore reaches the switch, and unmatched ones land in its default.
        /// </summary>
        internal static TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode
        ToError(
            int theError
        )
        {
            // The native functions return their code as an int; any value outside the enum gives
            // UnknownError, as above.
            return ToError((TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode)theError);
        }

        /// <summary>
        /// Only myCode is read from the native error, so theError must point at a readable error
        /// struct.
        /// </summary>
        internal unsafe static ManagementError
        ToError(
            TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError
        )
        {
            // Success gives the shared ManagementError.None, which callers compare by reference;
            // a failure gets its own object with the code's name as the message.
            ManagementErrorCode code = ToError(theError->myCode);
            // Only None takes this short path. UnknownError and every other code go on to allocate
            // a new ManagementError.
            if (code == ManagementErrorCode.None)
                return ManagementError.None;
            // Example: an internal Timeout gives a ManagementError with code Timeout and message
            // "Timeout". An unmapped code gives code UnknownError and message "UnknownError".
            return new ManagementError(code, code.ToString());
        }

        internal static FileAttributes
        ToFileAttribute(
            TALDERIXApp_Common.ObjectAttributes theAttibute
        )
        {
            // This is a one-way conversion of four object attribute bits into the public file
            // attributes. Extent becomes FileExtent. Unlisted bits are dropped.
            FileAttributes mask = new FileAttributes();

            // Example: an object that is Encrypted and Compressed gives Encrypted | Compressed. An
            // object with none of the four bits gives the zero value.
            mask |= (((theAttibute & TALDERIXApp_Common.ObjectAttributes.Extent) > 0) ? FileAttributes.FileExtent : 0);
            mask |= (((theAttibute & TALDERIXApp_Common.ObjectAttributes.Envelope) > 0) ? FileAttributes.Envelope : 0);
            mask |= (((theAttibute & TALDERIXApp_Common.ObjectAttributes.Encrypted) > 0) ? FileAttributes.Encrypted : 0);
            mask |= (((theAttibute & TALDERIXApp_Common.ObjectAttributes.Compressed) > 0) ? FileAttributes.Compressed : 0);

            return mask;
        }

        /// <summary>
        /// Chooses one storage coding. Each case maps a public name to the internal value of the
        /// same scheme.
        /// </summary>
        internal static TALDERIXApp_Common.FileCoding
        ToFileCoding(
            FileCoding theCoding
        )
        {
            switch (theCoding)
            {
                // DefaultErasure maps to DefaultErasure, while an unlisted value goes to Copies
                // below, so a bad input does not turn into the default erasure setting.
                case FileCoding.DefaultErasure: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.DefaultErasure;
                case FileCoding.Copies: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Copies;
                // The public RAID names map to the internal Raid spelling, one case per scheme.
                case FileCoding.RAID5_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_2_3;
                case FileCoding.RAID5_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_3_4;
                case FileCoding.RAID5_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_4_5;
                case FileCoding.RAID5_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_5_6;
                case FileCoding.RAID5_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_6_7;
                case FileCoding.RAID5_8_9: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_8_9;
                case FileCoding.RAID5_10_11: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_10_11;
                case FileCoding.RAID5_12_13: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid5_12_13;


                // The RAID6 codings follow the same pattern as the RAID5 ones above.
                case FileCoding.RAID6_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_2_4;
                case FileCoding.RAID6_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_3_5;
                case FileCoding.RAID6_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_4_6;
                case FileCoding.RAID6_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_5_7;
                case FileCoding.RAID6_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_6_8;
                case FileCoding.RAID6_8_10: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_8_10;
                case FileCoding.RAID6_10_12: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_10_12;
                case FileCoding.RAID6_12_14: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Raid6_12_14;

                // The single-number Metro codings come first and the paired ones follow, in the
                // same order in both directions.
                case FileCoding.Metro_1: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_1;
                case FileCoding.Metro_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_3;

                case FileCoding.Metro_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_2_3;
                case FileCoding.Metro_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_3_4;
                case FileCoding.Metro_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_4_5;
                case FileCoding.Metro_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_5_6;
                case FileCoding.Metro_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_6_7;

                case FileCoding.Metro_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_2_4;
                case FileCoding.Metro_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_4_6;
                case FileCoding.Metro_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_6_8;
                case FileCoding.Metro_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_3_5;
                case FileCoding.Metro_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Metro_5_7;
            }

            // An unlisted public coding is sent as Copies instead of failing. Since C# enums
            // accept any integer through a cast, this path can be reached.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.FileCoding.Copies;
        }

        /// <summary>
        /// This is the reverse of the coding table above, entry for entry, so every listed coding
        /// survives a round trip.
        /// </summary>
        internal static FileCoding
        ToFileCoding(
            TALDERIXApp_Common.FileCoding theCoding
        )
        {
            switch (theCoding)
            {
                // An internal Copies and an unknown internal coding both come back as Copies, so
                // the two cannot be told apart afterwards.
                case TALDERIXApp_Common.FileCoding.DefaultErasure: return FileCoding.DefaultErasure;
                case TALDERIXApp_Common.FileCoding.Copies: return FileCoding.Copies;
                case TALDERIXApp_Common.FileCoding.Raid5_2_3: return FileCoding.RAID5_2_3;
                case TALDERIXApp_Common.FileCoding.Raid5_3_4: return FileCoding.RAID5_3_4;
                case TALDERIXApp_Common.FileCoding.Raid5_4_5: return FileCoding.RAID5_4_5;
                case TALDERIXApp_Common.FileCoding.Raid5_5_6: return FileCoding.RAID5_5_6;
                case TALDERIXApp_Common.FileCoding.Raid5_6_7: return FileCoding.RAID5_6_7;
                case TALDERIXApp_Common.FileCoding.Raid5_8_9: return FileCoding.RAID5_8_9;
                case TALDERIXApp_Common.FileCoding.Raid5_10_11: return FileCoding.RAID5_10_11;
                case TALDERIXApp_Common.FileCoding.Raid5_12_13: return FileCoding.RAID5_12_13;

                case TALDERIXApp_Common.FileCoding.Raid6_2_4: return FileCoding.RAID6_2_4;
                case TALDERIXApp_Common.FileCoding.Raid6_3_5: return FileCoding.RAID6_3_5;
                case TALDERIXApp_Common.FileCoding.Raid6_4_6: return FileCoding.RAID6_4_6;
                case TALDERIXApp_Common.FileCoding.Raid6_5_7: return FileCoding.RAID6_5_7;
                case TALDERIXApp_Common.FileCoding.Raid6_6_8: return FileCoding.RAID6_6_8;
                case TALDERIXApp_Common.FileCoding.Raid6_8_10: return FileCoding.RAID6_8_10;
                case TALDERIXApp_Common.FileCoding.Raid6_10_12: return FileCoding.RAID6_10_12;
                case TALDERIXApp_Common.FileCoding.Raid6_12_14: return FileCoding.RAID6_12_14;

                case TALDERIXApp_Common.FileCoding.Metro_1: return FileCoding.Metro_1;
                case TALDERIXApp_Common.FileCoding.Metro_3: return FileCoding.Metro_3;

                case TALDERIXApp_Common.FileCoding.Metro_2_3: return FileCoding.Metro_2_3;
                case TALDERIXApp_Common.FileCoding.Metro_3_4: return FileCoding.Metro_3_4;
                case TALDERIXApp_Common.FileCoding.Metro_4_5: return FileCoding.Metro_4_5;
                case TALDERIXApp_Common.FileCoding.Metro_5_6: return FileCoding.Metro_5_6;
                case TALDERIXApp_Common.FileCoding.Metro_6_7: return FileCoding.Metro_6_7;

                case TALDERIXApp_Common.FileCoding.Metro_2_4: return FileCoding.Metro_2_4;
                case TALDERIXApp_Common.FileCoding.Metro_4_6: return FileCoding.Metro_4_6;
                case TALDERIXApp_Common.FileCoding.Metro_6_8: return FileCoding.Metro_6_8;
                case TALDERIXApp_Common.FileCoding.Metro_3_5: return FileCoding.Metro_3_5;
                case TALDERIXApp_Common.FileCoding.Metro_5_7: return FileCoding.Metro_5_7;
            }

            // An unlisted internal coding is reported as Copies.
            return FileCoding.Copies;
        }

        internal static TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag
        ToFileLayoutPolicyMetadataItemFlag(
            FileLayoutPolicyMetadataItemFlag theFlag
        )
        {
            // The mask is 16 bits wide, matching the cast to the gateway enum at the end. Each of
            // the five metadata flags is tested on its own.
            ushort mask = 0;

            // Example: Worm with Retention sets those two internal bits and nothing else. An input
            // with none of the five flags gives 0.
            mask |= (((theFlag & FileLayoutPolicyMetadataItemFlag.Age) > 0) ?
                (ushort)TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Age : (ushort)0);
            mask |= (((theFlag & FileLayoutPolicyMetadataItemFlag.Worm) > 0) ?
                (ushort)TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Worm : (ushort)0);
            mask |= (((theFlag & FileLayoutPolicyMetadataItemFlag.Retention) > 0) ?
                (ushort)TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Retention : (ushort)0);
            mask |= (((theFlag & FileLayoutPolicyMetadataItemFlag.Compression) > 0) ?
                (ushort)TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Compression : (ushort)0);
            mask |= (((theFlag & FileLayoutPolicyMetadataItemFlag.Encryption) > 0) ?
                (ushort)TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Encryption : (ushort)0);

            return (TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag)mask;
        }

        internal static FileLayoutPolicyMetadataItemFlag
        ToFileLayoutPolicyMetadataItemFlag(
            TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag theFlag
        )
        {
            // This mirrors the conversion above for the same five flags. Other internal bits are
            // dropped.
            FileLayoutPolicyMetadataItemFlag mask = new FileLayoutPolicyMetadataItemFlag();

            // Example: an internal value with Age and Encryption gives Age | Encryption.
            mask |= (((theFlag & TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Age) > 0) ?
                FileLayoutPolicyMetadataItemFlag.Age : 0);
            mask |= (((theFlag & TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Worm) > 0) ?
                FileLayoutPolicyMetadataItemFlag.Worm : 0);
            mask |= (((theFlag & TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Retention) > 0) ?
                FileLayoutPolicyMetadataItemFlag.Retention : 0);
            mask |= (((theFlag & TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Compression) > 0) ?
                FileLayoutPolicyMetadataItemFlag.Compression : 0);
            mask |= (((theFlag & TALDERIXApp_GatewayCommon.FileLayoutPolicyMetadataItemFlag.Encryption) > 0) ?
                FileLayoutPolicyMetadataItemFlag.Encryption : 0);

            return mask;
        }

        internal static FileState
        ToFileState(
            TALDERIXApp_Common.FileState theState
        )
        {
            // This is a one-way conversion. Several state bits can be set at once, and each one is
            // copied separately. A zero input yields no state flags.
            FileState mask = new FileState();

            // Example: a file that is at risk and updating gives AT_RISK | UPDATING. The names
            // match on both sides.
            mask |= (((theState & TALDERIXApp_Common.FileState.AT_RISK) > 0) ? FileState.AT_RISK : 0);
            mask |= (((theState & TALDERIXApp_Common.FileState.OUT_OF_SYNC) > 0) ? FileState.OUT_OF_SYNC : 0);
            mask |= (((theState & TALDERIXApp_Common.FileState.MARKED_FOR_DELETION) > 0) ? FileState.MARKED_FOR_DELETION : 0);
            mask |= (((theState & TALDERIXApp_Common.FileState.DELETE_LOCAL_COPY) > 0) ? FileState.DELETE_LOCAL_COPY : 0);
            mask |= (((theState & TALDERIXApp_Common.FileState.UPDATING) > 0) ? FileState.UPDATING : 0);
            mask |= (((theState & TALDERIXApp_Common.FileState.ERRORED) > 0) ? FileState.ERRORED : 0);

            return mask;
        }

        internal static TALDERIXApp_Common.ObjectStoreLogLevel
        ToObjectStoreLogLevel(
            ObjectStoreLogLevel theLevel
        )
        {
            ulong loglevelMask = 0;

            return (TALDERIXApp_Common.ObjectStoreLogLevel)loglevelMask;
        }

        internal static ObjectStoreLogLevel
        ToObjectStoreLogLevel(
            TALDERIXApp_Common.ObjectStoreLogLevel theLevel
        )
        {
            ObjectStoreLogLevel mask = new ObjectStoreLogLevel();

            return mask;
        }

        internal unsafe static void
        ToLogTarget(
            LogTarget theSource,
            TALDERIXApp_BootstrapCommon.LogTarget* theDestination
        )
        {
            // The result is written through the caller's pointer, which must refer to writable
            // storage. An unknown target writes None, so the destination is always overwritten.
            switch (theSource)
            {
                // Each case stores one value and breaks, so exactly one store happens per call and
                // no case falls through into the next.
                case LogTarget.Bootstrap:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogTarget.Bootstrap;
                    break;
                case LogTarget.ObjectStore:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogTarget.ObjectStore;
                    break;
                case LogTarget.Gateway:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogTarget.Gateway;
                    break;
                case LogTarget.OS:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogTarget.OS;
                    break;
                // The default also covers a public None, so None and an unlisted target are
                // written the same way.
                default:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogTarget.None;
                    break;
            }
        }

        internal static TALDERIXApp_Common.LogTarget
        ToLogTarget(
            LogTarget theTarget
        )
        {
            // This matches the pointer overload above but returns the cluster-layout value.
            // Unknown targets give None.
            switch (theTarget)
            {
                // Bootstrap, ObjectStore, Gateway and OS map by name, the same four targets the
                // pointer overload handles.
                case LogTarget.Bootstrap:
                    return TALDERIXApp_Common.LogTarget.Bootstrap;
                case LogTarget.ObjectStore:
                    return TALDERIXApp_Common.LogTarget.ObjectStore;
                case LogTarget.Gateway:
                    return TALDERIXApp_Common.LogTarget.Gateway;
                case LogTarget.OS:
                    return TALDERIXApp_Common.LogTarget.OS;
                // A public None reaches this default too.
                default:
                    return TALDERIXApp_Common.LogTarget.None;
            }
        }

        internal unsafe static void
        ToLogType(
            LogType theSource,
            TALDERIXApp_BootstrapCommon.LogType* theDestination
        )
        {
            // The result is written through the caller's pointer. An unknown type writes None, so
            // the destination is always overwritten.
            switch (theSource)
            {
                // Three log types map by name. Each case ends with break, so one store happens per
                // call.
                case LogType.System:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogType.System;
                    break;
                case LogType.Traffic:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogType.Traffic;
                    break;
                case LogType.Statistics:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogType.Statistics;
                    break;
                // A public None reaches this default too, so the destination receives None.
                default:
                    *theDestination = TALDERIXApp_BootstrapCommon.LogType.None;
                    break;
            }
        }

        internal static TALDERIXApp_Common.LogType
        ToLogType(
            LogType theType
        )
        {
            // This returns the cluster-layout value. An unknown type gives None.
            switch (theType)
            {
                // System, Traffic and Statistics are the cases. This overload and the pointer one
                // cover the same three types.
                case LogType.System:
                    return TALDERIXApp_Common.LogType.System;
                case LogType.Traffic:
                    return TALDERIXApp_Common.LogType.Traffic;
                case LogType.Statistics:
                    return TALDERIXApp_Common.LogType.Statistics;

                default:
                    return TALDERIXApp_Common.LogType.None;
            }
        }

        internal static LogType
        ToLogType(
            TALDERIXApp_Common.LogType theType
        )
        {
            // This is the only internal-to-public log type conversion. Unknown internal types give
            // None.
            switch (theType)
            {
                // The three cluster-layout types map back by name, so they survive a round trip
                // with ToLogType(LogType).
                case TALDERIXApp_Common.LogType.System:
                    return LogType.System;
                case TALDERIXApp_Common.LogType.Traffic:
                    return LogType.Traffic;
                case TALDERIXApp_Common.LogType.Statistics:
                    return LogType.Statistics;

                default:
                    return LogType.None;
            }
        }

        internal unsafe static void
        ToMemberPermissions(
            MemberPermissions theSource,
            TALDERIXApp_GatewayCommon.MemberPermissions* thePermissions
        )
        {
            // The mask is built as 64 bits and written through the caller's pointer in one store
            // at the end. The destination is never left partly updated. A permission with no line
            // here is not passed on.
            ulong mask = 0;

            // Example: GetShare with GetPolicy sets just those two internal bits. An empty input
            // writes 0.
            mask |= (((theSource & MemberPermissions.SetShare) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetShare : 0);
            mask |= (((theSource & MemberPermissions.GetShare) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetShare : 0);
            mask |= (((theSource & MemberPermissions.SetPolicy) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetPolicy : 0);
            mask |= (((theSource & MemberPermissions.GetPolicy) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetPolicy : 0);
            mask |= (((theSource & MemberPermissions.TakeSnapshot) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.TakeSnapshot : 0);
            mask |= (((theSource & MemberPermissions.SetUserGroup) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetUserGroup : 0);
            mask |= (((theSource & MemberPermissions.GetUserGroup) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetUserGroup : 0);
            mask |= (((theSource & MemberPermissions.SetIscsi) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetIscsi : 0);
            mask |= (((theSource & MemberPermissions.GetIscsi) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetIscsi : 0);
            mask |= (((theSource & MemberPermissions.GetSystemReports) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetSystemReports : 0);
            mask |= (((theSource & MemberPermissions.GetFilesystemReports) > 0) ?
                     (ulong)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetFilesystemReports : 0);

            *thePermissions = (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions)mask;
        }

        internal static MemberPermissions
        ToMemberPermissions(
            TALDERIXApp_GatewayCommon.MemberPermissions thePermissions
        )
        {
            // This mirrors the conversion above bit for bit, so the eleven listed permissions
            // survive a round trip. Other internal bits are dropped.
            MemberPermissions mask = new MemberPermissions();

            // Example: an internal value with SetShare and TakeSnapshot gives SetShare |
            // TakeSnapshot.
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetShare) > 0) ?
                    MemberPermissions.SetShare : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetShare) > 0) ?
                     MemberPermissions.GetShare : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetPolicy) > 0) ?
                     MemberPermissions.SetPolicy : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetPolicy) > 0) ?
                     MemberPermissions.GetPolicy : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.TakeSnapshot) > 0) ?
                     MemberPermissions.TakeSnapshot : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetUserGroup) > 0) ?
                     MemberPermissions.SetUserGroup : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetUserGroup) > 0) ?
                     MemberPermissions.GetUserGroup : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.SetIscsi) > 0) ?
                     MemberPermissions.SetIscsi : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetIscsi) > 0) ?
                     MemberPermissions.GetIscsi : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetSystemReports) > 0) ?
                     MemberPermissions.GetSystemReports : 0);
            mask |= (((thePermissions & TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.MemberPermissions.GetFilesystemReports) > 0) ?
                     MemberPermissions.GetFilesystemReports : 0);

            return (mask);
        }

        /// <summary>
        /// Reads the interface flags of the gateway layout into the public set, starting from zero.
        /// </summary>
        internal static NetworkInfoFlag
        ToNetworkInfoFlag(
            TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag theFlags
        )
        {
            // Eight bits are tested, one line each, so an interface with none of them has no
            // public flags.
            NetworkInfoFlag mask = new NetworkInfoFlag();

            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Alias) > 0) ?
                NetworkInfoFlag.Alias : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Bridged) > 0) ?
                NetworkInfoFlag.Bridged : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Master) > 0) ?
                NetworkInfoFlag.Master : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Slave) > 0) ?
                NetworkInfoFlag.Slave : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.VLAN) > 0) ?
                NetworkInfoFlag.VLAN : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Private) > 0) ?
                NetworkInfoFlag.Private : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Public) > 0) ?
                NetworkInfoFlag.Public : 0);
            mask |= (((theFlags & TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag.Management) > 0) ?
                NetworkInfoFlag.Management : 0);

            return mask;
        }

        /// <summary>
        /// Reads the interface flags of the boot-service layout. The argument's type picks between
        /// this overload and the gateway one.
        /// </summary>
        internal static NetworkInfoFlag
        ToNetworkInfoFlag(
            TALDERIXApp_BootstrapCommon.NetworkInfoFlag theFlags
        )
        {
            NetworkInfoFlag mask = new NetworkInfoFlag();

            // The boot-service layout is mapped for five bits only. Private, Public and Management
            // are taken from the gateway layout alone, so a value converted from the boot-service
            // form never carries them.
            mask |= (((theFlags & TALDERIXApp_BootstrapCommon.NetworkInfoFlag.Alias) > 0) ?
                NetworkInfoFlag.Alias : 0);
            mask |= (((theFlags & TALDERIXApp_BootstrapCommon.NetworkInfoFlag.Bridged) > 0) ?
                NetworkInfoFlag.Bridged : 0);
            mask |= (((theFlags & TALDERIXApp_BootstrapCommon.NetworkInfoFlag.Master) > 0) ?
                NetworkInfoFlag.Master : 0);
            mask |= (((theFlags & TALDERIXApp_BootstrapCommon.NetworkInfoFlag.Slave) > 0) ?
                NetworkInfoFlag.Slave : 0);
            mask |= (((theFlags & TALDERIXApp_BootstrapCommon.NetworkInfoFlag.VLAN) > 0) ?
                NetworkInfoFlag.VLAN : 0);

            return mask;
        }

        internal unsafe static void
        ToNetworkInterfaceIPFlags(
            NetworkInterfaceIPFlags theSource,
            TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags* theFlags
        )
        {
            // The four bits are gathered into a uint and stored through the pointer once.
            // TakeOnline is not part of this layout and is ignored.
            uint mask = 0;

            // Example: IP | DNS writes the boot-service IP and DNS bits. A public value with only
            // TakeOnline writes 0.
            mask |= (((theSource & NetworkInterfaceIPFlags.IP) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags.IP : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.Gateway) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags.Gateway : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.DNS) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags.DNS : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.MTU) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags.MTU : 0);

            *theFlags = (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags)mask;
        }

        internal unsafe static void
        ToGatewayNetworkInterfaceIPFlags(
            NetworkInterfaceIPFlags theSource,
            TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags* theFlags
        )
        {
            // This is the gateway layout of the same interface flags. Besides the four IP
            // settings, it carries TakeOnline.
            uint mask = 0;

            // Example: IP | MTU | TakeOnline writes those three gateway bits, and zero writes 0.
            mask |= (((theSource & NetworkInterfaceIPFlags.IP) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags.IP : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.Gateway) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags.Gateway : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.DNS) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags.DNS : 0);
            mask |= (((theSource & NetworkInterfaceIPFlags.MTU) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags.MTU : 0);
            // TakeOnline exists only in the gateway flag layout. The boot-service variant above
            // has no such bit, so there the flag is dropped.
            mask |= (((theSource & NetworkInterfaceIPFlags.TakeOnline) > 0) ?
                    (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags.TakeOnline : 0);

            *theFlags = (TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags)mask;
        }

        internal static NodeState
        ToNodeState(
            TALDERIXApp_Common.NodeState theState
        )
        {
            // States map one-to-one except Unreachable, which is folded into Offline.
            switch (theState)
            {
                case TALDERIXApp_Common.NodeState.Offline: return NodeState.Offline;
                case TALDERIXApp_Common.NodeState.Stopping: return NodeState.Stopping;
                case TALDERIXApp_Common.NodeState.Starting: return NodeState.Starting;
                case TALDERIXApp_Common.NodeState.Online: return NodeState.Online;
                case TALDERIXApp_Common.NodeState.TakingOnline: return NodeState.TakingOnline;
                case TALDERIXApp_Common.NodeState.TakingOffline: return NodeState.TakingOffline;
                // An unreachable node is reported as offline
                case TALDERIXApp_Common.NodeState.Unreachable: return NodeState.Offline;
                // Paused keeps its name. Only Unreachable and the fallback change the state.
                case TALDERIXApp_Common.NodeState.Paused: return NodeState.Paused;
                default: break;
            }

            // An out-of-range state is also reported as offline, the same as Unreachable. Callers
            // cannot tell an unknown state from a real offline node.
            return NodeState.Offline;
        }

        /// <summary>
        /// The part that object-store and gateway status share, with the state of the node's part
        /// that reports. The native status names the node; it is read under the node's lock, so the
        /// copy shows one moment of it.
        /// </summary>
        private static void
        ToNodeStatus(
            Cluster.Simulation.SimulatedNode theNode,
            TALDERIXApp_Common.NodeState theState,
            NodeStatus theDestination
        )
        {
            // The public state comes from the node-state mapping above, so a part whose state is
            // Unreachable shows as Offline.
            theDestination.State = ToNodeState(theState);
            // DateTime subtraction ignores Kind, so this gives a true uptime only if StartTime is
            // held in UTC. Example: a start at 10:00 UTC read at 12:30 UTC gives 2 hours 30
            // minutes.
            theDestination.Uptime = DateTime.UtcNow - theNode.StartTime;
        }

        internal unsafe static void
        ToServerStatus(
            TALDERIXApp_Common.ServerStatus* theSource,
            ref ServerStatus theDestination
        )
        {
            // myNode is resolved to the simulated node through NativeMethods.Target. Unlike
            // ToGatewayNetworkConfig, no GCHandle is freed in this method.
            Cluster.Simulation.SimulatedNode node = NativeMethods.Target<Cluster.Simulation.SimulatedNode>(theSource->myNode);
            // Every read below happens inside this lock. The copy therefore shows one state of the
            // node, as long as code that changes the node takes the same lock.
            lock (node)
            {
                // The object-store state drives the shared node part. The gateway overload passes
                // GatewayState instead.
                ToNodeStatus(node, node.ObjectStoreState, theDestination.Node);
                // The object-store configuration versions are copied here. The gateway overload
                // copies its versions from differently named fields.
                theDestination.ClusterConfigVersion = node.ClusterConfigVersion;
                theDestination.ServerConfigVersion = node.ServerConfigVersion;
                // The same ClusterAddress later serves as the key for SimulatedCluster.Find, so
                // the reported multicast address and the cluster counted below are the same one.
                theDestination.ClusterMulticastIp = ToIPAddress(node.ClusterAddress);
                // StartTime is copied as is. ToNodeStatus subtracted this same value from the
                // current time to get the uptime.
                theDestination.StartTime = node.StartTime;
                theDestination.Version = node.ObjectStoreVersion;
                theDestination.MemoryTotalKb = node.MemoryTotalKb;
                theDestination.MemoryFreeKb = node.MemoryFreeKb;
                theDestination.DiskLogPercentUsed = node.DiskLogPercentUsed;
                theDestination.DiskBootPercentUsed = node.DiskBootPercentUsed;
                // One checksum per slot type, None, Storage and Cache, each computed by the node
                // over its disks of that type.
                theDestination.UnusedDiskChecksum = node.DiskChecksum(TALDERIXApp_Common.DiskSlotType.None);
                theDestination.StorageDiskSlotChecksum = node.DiskChecksum(TALDERIXApp_Common.DiskSlotType.Storage);
                theDestination.CacheDiskSlotChecksum = node.DiskChecksum(TALDERIXApp_Common.DiskSlotType.Cache);
                // Copies as many elements as the node's array holds.
                // theDestination.StorageOperations must be at least that long, or Array.Copy
                // throws ArgumentException.
                Array.Copy(node.StorageOperations, theDestination.StorageOperations, node.StorageOperations.Length);
                theDestination.DirectoryOperations = node.DirectoryOperations;
                // The metadata of the objects the node holds; a drain empties it.
                Cluster.Simulation.SimulatedCluster cluster = Cluster.Simulation.SimulatedCluster.Find(node.ClusterAddress);
                // When Find returns null the count is 0 rather than an exception. Otherwise the
                // count of what HeldBy returns for this node's server name is widened to ulong.
                theDestination.FileMetadataCached = (cluster == null) ? 0 : (ulong)cluster.HeldBy(node.ServerName).Count;
                // Online is asked about the boot-service ObjectStore component. It gives the
                // number of active server names, or 0 when no cluster matches.
                theDestination.NumberOfActiveServerNames = (cluster == null) ? (ushort)0 : cluster.Online(TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore);
                // Bit 0 of a storage slot's entry: the disk answers slowly.
                Array.Clear(theDestination.DiskStatus);
                // Every disk in the node is visited, but only storage disks marked LongResponse
                // change an entry. All other entries stay 0 after the clear above.
                foreach (Cluster.Simulation.SimulatedDisk disk in node.Disks)
                {
                    // disk.Slot indexes DiskStatus directly, so for a storage disk it must be
                    // below the array's length. Example: a slow storage disk in slot 2 sets
                    // DiskStatus[2] to 1.
                    if (disk.Type == TALDERIXApp_Common.DiskSlotType.Storage && disk.LongResponse)
                        theDestination.DiskStatus[disk.Slot] = 1;
                }
            }
        }

        internal unsafe static void
        ToServerStatus(
            TALDERIXApp_GatewayCommon.GatewayServerStatus* theSource,
            ref Gateway.GatewayServerStatus theDestination
        )
        {
            // The gateway status names its node the same way the object-store status does.
            Cluster.Simulation.SimulatedNode node = NativeMethods.Target<Cluster.Simulation.SimulatedNode>(theSource->myNode);
            // Everything below is read under the node's lock, as in the object-store overload.
            lock (node)
            {
                // GatewayState, not ObjectStoreState, drives the shared node part here.
                ToNodeStatus(node, node.GatewayState, theDestination.Node);
                // The gateway versions come from their own node fields, separate from the
                // object-store versions.
                theDestination.ClusterConfigVersion = node.GatewayClusterConfigVersion;
                theDestination.ServerConfigVersion = node.GatewayServerConfigVersion;
                theDestination.ClusterMulticastIp = ToIPAddress(node.ClusterAddress);
                theDestination.StartTime = node.StartTime;
                theDestination.Version = node.GatewayVersion;
                theDestination.MemoryTotalKb = node.MemoryTotalKb;
                theDestination.MemoryFreeKb = node.MemoryFreeKb;
                theDestination.DiskLogPercentUsed = node.DiskLogPercentUsed;
                theDestination.DiskBootPercentUsed = node.DiskBootPercentUsed;
                theDestination.UnusedDiskChecksum = node.DiskChecksum(TALDERIXApp_Common.DiskSlotType.None);
                theDestination.CacheDiskSlotChecksum = node.DiskChecksum(TALDERIXApp_Common.DiskSlotType.Cache);
                // The node's COS conflict flag is passed through as is.
                theDestination.IsCOSStorageInConflict = node.CosConflict;
                Cluster.Simulation.SimulatedCluster cluster = Cluster.Simulation.SimulatedCluster.Find(node.ClusterAddress);
                // Each of these three counts is 0 when Find finds no cluster for the node's
                // address.
                theDestination.NumberOfActiveGatewayNames = (cluster == null) ? (ushort)0 : cluster.Online(TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway);
                theDestination.NumberOfActiveStorageNames = (cluster == null) ? (ushort)0 : cluster.Online(TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore);
                theDestination.NumberOfActiveDomains = (cluster == null) ? (ushort)0 : (ushort)cluster.Domains.Count;
                // The simulated gateway keeps no cache: each operation misses it and goes to the
                // object store, a folder listing or a file's properties as a metadata read, an
                // export as a metadata write and a new folder as a write of its envelope.
                ulong[] operations = node.GatewayOperations;
                // Each counter is picked by casting a GatewayOperation member to an index, so
                // GatewayOperations must hold an entry for every member used here.
                theDestination.Filesystem_Readdir = operations[(int)Cluster.Simulation.GatewayOperation.Readdir];
                theDestination.Filesystem_Getattr = operations[(int)Cluster.Simulation.GatewayOperation.Getattr];
                theDestination.Filesystem_Setattr = operations[(int)Cluster.Simulation.GatewayOperation.Setattr];
                theDestination.Filesystem_Create = operations[(int)Cluster.Simulation.GatewayOperation.Create];
                theDestination.Filesystem_Read = operations[(int)Cluster.Simulation.GatewayOperation.Read];
                // Indexes 0 to 8 of GatewayReads feed the nine size buckets in order, from reads
                // under 1 KB up to the Big bucket, so the array must hold at least nine entries.
                theDestination.TransferRead_Less1kb = node.GatewayReads[0];
                theDestination.TransferRead_Less2kb = node.GatewayReads[1];
                theDestination.TransferRead_Less4kb = node.GatewayReads[2];
                theDestination.TransferRead_Less8kb = node.GatewayReads[3];
                theDestination.TransferRead_Less16kb = node.GatewayReads[4];
                theDestination.TransferRead_Less32kb = node.GatewayReads[5];
                theDestination.TransferRead_Less64kb = node.GatewayReads[6];
                theDestination.TransferRead_Less128kb = node.GatewayReads[7];
                theDestination.TransferRead_Big = node.GatewayReads[8];
                // Read misses equal the read counter copied above, so this line must run after
                // Filesystem_Read is set.
                theDestination.CacheStatistics.ReadCacheMisses = theDestination.Filesystem_Read;
                // Both byte totals come straight from the node, and the COS byte totals below
                // repeat them.
                theDestination.CacheStatistics.TotalReadBytes = node.GatewayReadBytes;
                theDestination.CacheStatistics.TotalWriteBytes = node.GatewayWriteBytes;
                // COS read operations equal the filesystem read count, one object-store read for
                // each gateway read.
                theDestination.CosTotalReadOperations = theDestination.Filesystem_Read;
                theDestination.CosTotalReadBytes = node.GatewayReadBytes;
                // Example: 5 folder listings and 7 property reads give 12 metadata reads.
                theDestination.CosTotalReadMetadataOperations = theDestination.Filesystem_Readdir + theDestination.Filesystem_Getattr;
                // COS write operations count only the create calls.
                theDestination.CosTotalWriteOperations = theDestination.Filesystem_Create;
                theDestination.CosTotalWriteBytes = node.GatewayWriteBytes;
                // COS metadata writes count the Setattr calls. These derived lines read fields set
                // earlier in this block, so they must stay after them.
                theDestination.CosTotalWriteMetadataOperations = theDestination.Filesystem_Setattr;
            }
        }

        /// <summary>
        /// Adds each copy of a disk as the node reports it; slots count from 1 here and from 0
        /// natively, so a disk in no slot (65535) gives 0.
        /// </summary>
        internal static void
        ToDiskInfo(
            System.Collections.Generic.List<Cluster.Simulation.SimulatedDisk> theSources,
            System.Collections.Generic.List<DiskInfo> theDestinations
        )
        {
            // Appends one DiskInfo per source disk, in list order. Entries already in
            // theDestinations are kept, and an empty source list adds nothing.
            foreach (Cluster.Simulation.SimulatedDisk source in theSources)
            {
                DiskInfo diskInfo = new DiskInfo();
                // Example: native slot 0 becomes 1 and slot 11 becomes 12. The sum is computed as
                // an int, and the ushort cast turns 65536 into 0.
                diskInfo.Slot = (ushort)(source.Slot + 1);
                // DiskTarget and EnclosureIndex both receive source.Target.
                diskInfo.DiskTarget = source.Target;
                // EnclosureHost is a static member of SimulatedNode, so every disk reports the
                // same host.
                diskInfo.EnclosureHost = Cluster.Simulation.SimulatedNode.EnclosureHost;
                diskInfo.EnclosureIndex = source.Target;
                diskInfo.PrefixStart = source.PrefixStart;
                diskInfo.PrefixEnd = source.PrefixEnd;
                // State, slot state and health each go through the internal-to-public mappings
                // above, each with its own fallback for unknown values.
                diskInfo.State = ToDiskState(source.State);
                diskInfo.SlotState = ToDiskSlotState(source.SlotState);
                diskInfo.Health = ToDiskHealth(source.Health);
                diskInfo.Capacity = (long)source.Size;
                diskInfo.UsedSpace = (long)source.Used;
                // Only cache disks count as non-rotational. Storage disks and disks with slot type
                // None report IsRotational as true.
                diskInfo.IsRotational = source.Type != TALDERIXApp_Common.DiskSlotType.Cache;
                diskInfo.Model = source.Model;
                diskInfo.Serial = source.Serial;
                theDestinations.Add(diskInfo);
            }
        }

        /// <summary>
        /// The interfaces and networks of the gateway node that theInfo names, read under the node's
        /// lock, and its public addresses of each domain (thePublicIPs); both names are released
        /// afterwards.
        /// </summary>
        internal unsafe static void
        ToGatewayNetworkConfig(
            TALDERIXApp_Common.GatewayNodeInfo* theInfo,
            TALDERIXApp_Common.GatewayNodePublicIPs* thePublicIPs,
            Gateway.GatewayNetworkConfig theDestination
        )
        {
            // The native info carries a GCHandle as an IntPtr, which is turned back into a handle
            // to reach the node.
            System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(theInfo->myNode);
            Cluster.Simulation.SimulatedNode node = (Cluster.Simulation.SimulatedNode)handle.Target;
            // The handle is freed right after its target is read, so myNode can be converted only
            // once and the caller must not pass the same struct again. Reading Target after Free
            // would throw.
            handle.Free();
            // The public IP list arrives the same way and is released the same way.
            handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(thePublicIPs->myPublicIPs);
            // The target must be a list of Guid and object pairs. A target of any other type
            // throws InvalidCastException.
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Guid, object>> publicIPs = (System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Guid, object>>)handle.Target;
            handle.Free();
            // Fresh lists replace whatever the destination held, so a second call does not append
            // to an earlier result.
            theDestination.Interfaces = new System.Collections.Generic.List<Gateway.GatewayNetworkInfo>();
            theDestination.Networks = new System.Collections.Generic.List<Gateway.GatewayNetwork>();
            theDestination.PublicIPs = new System.Collections.Generic.List<Gateway.GatewayPublicIP>();
            // The domain information holds addresses as IPAddress.Address does (the first octet
            // in the lowest byte), the public IPs as server names.
            foreach (System.Collections.Generic.KeyValuePair<Guid, object> information in publicIPs)
            {
                // Each value must be a GatewayDomainGatewayMetadata. A value of another type
                // throws InvalidCastException.
                Gateway.GatewayDomainGatewayMetadata metadata = (Gateway.GatewayDomainGatewayMetadata)information.Value;
                Gateway.GatewayPublicIP publicIP = new Gateway.GatewayPublicIP();
                // The pair's key becomes the domain id.
                publicIP.DomainId = information.Key;
                publicIP.HostName = metadata.ComputerName;
                // Example: a Dns of 0x0100A8C0 passes through ToServerName to 0xC0A80001 and is
                // stored as 3232235521, the server name for 192.168.0.1.
                publicIP.Dns = (uint)ToServerName(metadata.Dns);
                // Each address in an item is converted the same way as Dns, and NetworkId is kept.
                // The new array has one item per metadata item, in the same order.
                publicIP.IPs = Array.ConvertAll(metadata.IPs, theItem => new Gateway.GatewayPublicIPItem { NetworkId = theItem.NetworkId, PublicIP = (uint)ToServerName(theItem.PublicIP), PublicNetmask = (uint)ToServerName(theItem.PublicNetmask), FilesystemNetmask = (uint)ToServerName(theItem.FilesystemNetmask), Gateway = (uint)ToServerName(theItem.Gateway) });
                theDestination.PublicIPs.Add(publicIP);
            }
            // The public IPs come from the caller's list and are copied before the lock is taken.
            // Only the node's interfaces and networks are read under it.
            lock (node)
            {
                // Interfaces are copied in the order node.Interfaces holds them.
                foreach (Cluster.Simulation.SimulatedInterface source in node.Interfaces)
                {
                    Gateway.GatewayNetworkInfo networkInfo = new Gateway.GatewayNetworkInfo();
                    networkInfo.Name = source.Name;
                    // Index is the count before Add, so entries are numbered 0, 1, 2 in
                    // node.Interfaces order. These are the same positions IndexOf returns for the
                    // networks below.
                    networkInfo.Index = theDestination.Interfaces.Count;
                    networkInfo.ParentIndex = source.ParentIndex;
                    // The flags come from the node's gateway view of this interface and are mapped
                    // to the public set.
                    networkInfo.Flags = ToNetworkInfoFlag(node.GatewayFlags(source));
                    networkInfo.MacAddress = source.MacAddress;
                    networkInfo.LinkSpeed = source.LinkSpeed;
                    networkInfo.MTU = source.MTU;
                    networkInfo.BondMode = source.BondMode;
                    networkInfo.BondXmitHashPolicy = source.BondXmitHashPolicy;
                    networkInfo.BondLacpRate = source.BondLacpRate;
                    networkInfo.BondMiiMon = source.BondMiiMon;
                    networkInfo.IsLinkDown = source.IsLinkDown;
                    networkInfo.VlanId = source.VlanId;
                    networkInfo.Gateway = source.Gateway;
                    networkInfo.DnsServer = source.DnsServer;
                    // Address and Netmask are copied into new lists, so later changes to the
                    // node's lists do not show in the result.
                    networkInfo.Address = new System.Collections.Generic.List<long>(source.Address);
                    networkInfo.Netmask = new System.Collections.Generic.List<long>(source.Netmask);
                    theDestination.Interfaces.Add(networkInfo);
                }
                // Each entry pairs a network id with an interface name.
                foreach (System.Collections.Generic.KeyValuePair<int, string> network in node.Networks)
                {
                    Gateway.GatewayNetwork gatewayNetwork = new Gateway.GatewayNetwork();
                    gatewayNetwork.NetworkId = network.Key;
                    // FindInterface looks up the name, and IndexOf turns the result into a
                    // position in node.Interfaces. List.IndexOf returns -1 for an item not in the
                    // list, so an unknown name gives -1.
                    gatewayNetwork.InterfaceIndex = node.Interfaces.IndexOf(node.FindInterface(network.Value));
                    theDestination.Networks.Add(gatewayNetwork);
                }
            }
        }

        /// <summary>
        /// Only Primary and Secondary exist, and both directions fall back to Primary.
        /// </summary>
        internal static TALDERIXApp_Common.ServerDatacenter
        ToServerDatacenter(
            ServerDatacenter theDatacenter
        )
        {
            switch (theDatacenter)
            {
                // A valid Primary and an unlisted value give the same internal datacenter.
                case ServerDatacenter.Primary: return TALDERIXApp_Common.ServerDatacenter.Primary;
                case ServerDatacenter.Secondary: return TALDERIXApp_Common.ServerDatacenter.Secondary;
                default: break;
            }

            // An unknown public datacenter is sent as Primary. There is no None value to fall back
            // to.
            return TALDERIXApp_Common.ServerDatacenter.Primary;
        }

        internal static ServerDatacenter
        ToServerDatacenter(
            TALDERIXApp_Common.ServerDatacenter theDatacenter
        )
        {
            switch (theDatacenter)
            {
                // Primary and Secondary round-trip unchanged.
                case TALDERIXApp_Common.ServerDatacenter.Primary: return ServerDatacenter.Primary;
                case TALDERIXApp_Common.ServerDatacenter.Secondary: return ServerDatacenter.Secondary;
                default: break;
            }

            // An unknown internal datacenter is reported as Primary.
            return ServerDatacenter.Primary;
        }

        /// <summary>
        /// Chooses one tier, with seven values mapped by name.
        /// </summary>
        internal static TALDERIXApp_Common.ObjectTier
        ToObjectTier(
            ObjectTier theTier
        )
        {
            switch (theTier)
            {
                // Any is also the fallback, so a valid Any and an unlisted input give the same
                // internal tier.
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Any: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Any;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Default;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier0: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier0;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier1: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier1;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier2: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier2;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier3;
                case TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier4;
                // An unknown public tier is sent as Any, the least restrictive choice, not as
                // Default.
                default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Any;
            }
        }

        /// <summary>
        /// This is the reverse of the tier mapping above, with the same Any fallback.
        /// </summary>
        internal static ObjectTier
        ToObjectTier(
            TALDERIXApp_Common.ObjectTier theTier
        )
        {

            switch (theTier)
            {
                // The seven internal tiers come back unchanged, so each one survives a round trip.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Any: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Any;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Default: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Default;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier0: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier0;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier1: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier1;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier2: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier2;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier3: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier3;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectTier.Tier4: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Tier4;
                // An unknown internal tier is reported as Any.
                default: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier.Any;
            }
        }

        /// <summary>
        /// Chooses one object encoding. Each case maps a public name to the internal value of the
        /// same scheme.
        /// </summary>
        internal static TALDERIXApp_Common.ObjectEncoding
        ToObjectEncoding(
            ObjectEncoding theCoding
        )
        {
            switch (theCoding)
            {
                case ObjectEncoding.Default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Default;
                case ObjectEncoding.Copies_1: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Copies_1;
                // Copies_3 is both a listed value and the fallback, so a valid Copies_3 and an
                // out-of-range input produce the same internal encoding.
                case ObjectEncoding.Copies_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Copies_3;
                case ObjectEncoding.Copies_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Copies_5;

                // The public RAID names map to the internal Raid spelling.
                case ObjectEncoding.RAID5_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_2_3;
                case ObjectEncoding.RAID5_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_3_4;
                case ObjectEncoding.RAID5_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_4_5;
                case ObjectEncoding.RAID5_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_5_6;
                case ObjectEncoding.RAID5_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_6_7;
                case ObjectEncoding.RAID5_8_9: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid5_8_9;

                case ObjectEncoding.RAID6_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_2_4;
                case ObjectEncoding.RAID6_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_3_5;
                case ObjectEncoding.RAID6_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_4_6;
                case ObjectEncoding.RAID6_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_5_7;
                case ObjectEncoding.RAID6_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_6_8;
                case ObjectEncoding.RAID6_8_10: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Raid6_8_10;

                case ObjectEncoding.Metro_1: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_1;
                case ObjectEncoding.Metro_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_3;

                case ObjectEncoding.Metro_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_2_3;
                case ObjectEncoding.Metro_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_3_4;
                case ObjectEncoding.Metro_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_4_5;
                case ObjectEncoding.Metro_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_5_6;
                case ObjectEncoding.Metro_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_6_7;

                // The order of the cases has no effect, since each value matches at most one case.
                case ObjectEncoding.Metro_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_2_4;
                case ObjectEncoding.Metro_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_3_5;
                case ObjectEncoding.Metro_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_4_6;
                case ObjectEncoding.Metro_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_5_7;
                case ObjectEncoding.Metro_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Metro_6_8;

                // An unlisted public encoding is sent as Copies_3. That is a concrete layout, not
                // Default, so a bad value still chooses a replication scheme.
                default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ObjectEncoding.Copies_3;
            }
        }

        /// <summary>
        /// This is the reverse of the encoding table above, entry for entry.
        /// </summary>
        internal static ObjectEncoding
        ToObjectEncoding(
            TALDERIXApp_Common.ObjectEncoding theCoding
        )
        {
            switch (theCoding)
            {
                // Every listed internal encoding maps back to the public value it came from, so
                // each survives a round trip.
                case TALDERIXApp_Common.ObjectEncoding.Default: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Default;
                case TALDERIXApp_Common.ObjectEncoding.Copies_1: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Copies_1;
                case TALDERIXApp_Common.ObjectEncoding.Copies_3: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Copies_3;
                case TALDERIXApp_Common.ObjectEncoding.Copies_5: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Copies_5;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_2_3;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_3_4;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_4_5;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_5_6;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_6_7;
                case TALDERIXApp_Common.ObjectEncoding.Raid5_8_9: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID5_8_9;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_2_4;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_3_5;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_4_6;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_5_7;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_6_8;
                case TALDERIXApp_Common.ObjectEncoding.Raid6_8_10: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.RAID6_8_10;

                case TALDERIXApp_Common.ObjectEncoding.Metro_1: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_1;
                case TALDERIXApp_Common.ObjectEncoding.Metro_3: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_3;

                case TALDERIXApp_Common.ObjectEncoding.Metro_2_3: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_2_3;
                case TALDERIXApp_Common.ObjectEncoding.Metro_3_4: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_3_4;
                case TALDERIXApp_Common.ObjectEncoding.Metro_4_5: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_4_5;
                case TALDERIXApp_Common.ObjectEncoding.Metro_5_6: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_5_6;
                case TALDERIXApp_Common.ObjectEncoding.Metro_6_7: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_6_7;

                case TALDERIXApp_Common.ObjectEncoding.Metro_2_4: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_2_4;
                case TALDERIXApp_Common.ObjectEncoding.Metro_3_5: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_3_5;
                case TALDERIXApp_Common.ObjectEncoding.Metro_4_6: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_4_6;
                case TALDERIXApp_Common.ObjectEncoding.Metro_5_7: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_5_7;
                case TALDERIXApp_Common.ObjectEncoding.Metro_6_8: return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Metro_6_8;

                // Breaking out leads to the Copies_3 fallback below.
                default: break;
            }

            // An unlisted internal encoding is reported as Copies_3, matching the fallback in the
            // other direction.
            return TALDERIX.TALDERIXApp.ManagementAPI.ObjectEncoding.Copies_3;
        }

        /// <summary>
        /// Converts internal to public only. The internal Virtualized names without underscores
        /// become the underscored public names; for example, VirtualizedKVM becomes
        /// Virtualized_KVM.
        /// </summary>
        internal static OsType
        ToOsType(
            TALDERIXApp_BootstrapCommon.OsType theType
        )
        {
            switch (theType)
            {
                // Windows, Linux and plain Virtualized keep their names.
                case TALDERIXApp_BootstrapCommon.OsType.Windows: return OsType.Windows;
                case TALDERIXApp_BootstrapCommon.OsType.Linux: return OsType.Linux;
                case TALDERIXApp_BootstrapCommon.OsType.Virtualized: return OsType.Virtualized;
                case TALDERIXApp_BootstrapCommon.OsType.VirtualizedVMWare: return OsType.Virtualized_VMWare;
                case TALDERIXApp_BootstrapCommon.OsType.VirtualizedHyperV: return OsType.Virtualized_HyperV;
                case TALDERIXApp_BootstrapCommon.OsType.VirtualizedKVM: return OsType.Virtualized_KVM;
                case TALDERIXApp_BootstrapCommon.OsType.VirtualizedVirtualBox: return OsType.Virtualized_VirtualBox;
                default: break;
            }

            // An unknown internal OS type is reported as None.
            return OsType.None;
        }

        /// <summary>
        /// Converts the public component set for the boot service.
        /// </summary>
        internal static TALDERIXApp_BootstrapCommon.SoftwareComponent
        ToSoftwareComponent(
            SoftwareComponent theSoftwareComponent
        )
        {
            // Components form a set: a node can carry several at once, for example ObjectStore
            // together with Gateway. Each bit is copied separately.
            uint mask = 0;

            // Example: ObjectStore | Gateway sets those two boot-service bits, and SingleNode
            // alone gives only SingleNode.
            mask |= ((theSoftwareComponent & SoftwareComponent.ObjectStore) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore : 0;
            mask |= ((theSoftwareComponent & SoftwareComponent.Gateway) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway : 0;
            mask |= ((theSoftwareComponent & SoftwareComponent.Metro) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent.Metro : 0;
            mask |= ((theSoftwareComponent & SoftwareComponent.AllFlash) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent.AllFlash : 0;
            mask |= ((theSoftwareComponent & SoftwareComponent.SingleNode) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent.SingleNode : 0;

            // The uint mask is cast once. An input with none of the five bits gives the zero
            // value.
            return (TALDERIXApp_BootstrapCommon.SoftwareComponent)mask;
        }

        /// <summary>
        /// Reads the boot-service component set back into the public form.
        /// </summary>
        internal static SoftwareComponent
        ToSoftwareComponent(
            TALDERIXApp_BootstrapCommon.SoftwareComponent theSoftwareComponent
        )
        {
            // This mirrors the conversion above, so the five component bits survive a round trip.
            SoftwareComponent mask = new SoftwareComponent();

            // Example: a boot-service value with Metro and AllFlash gives Metro | AllFlash.
            mask |= ((theSoftwareComponent & TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore) > 0) ?
                SoftwareComponent.ObjectStore : 0;
            mask |= ((theSoftwareComponent & TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway) > 0) ?
                SoftwareComponent.Gateway : 0;
            mask |= ((theSoftwareComponent & TALDERIXApp_BootstrapCommon.SoftwareComponent.Metro) > 0) ?
                SoftwareComponent.Metro : 0;
            mask |= ((theSoftwareComponent & TALDERIXApp_BootstrapCommon.SoftwareComponent.AllFlash) > 0) ?
                SoftwareComponent.AllFlash : 0;
            mask |= ((theSoftwareComponent & TALDERIXApp_BootstrapCommon.SoftwareComponent.SingleNode) > 0) ?
                SoftwareComponent.SingleNode : 0;

            return mask;
        }

        /// <summary>
        /// Selects a single day for snapshot schedules, built the same way as the antivirus day
        /// mapping.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.SnapshotPolicyDay
        ToSnapshotPolicyDay(
            SnapshotPolicyDay theType
        )
        {
            // This maps exactly one snapshot day. A combined or unknown value gives None.
            switch (theType)
            {
                // Each public day maps by name.
                case SnapshotPolicyDay.Monday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Monday;
                case SnapshotPolicyDay.Tuesday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Tuesday;
                case SnapshotPolicyDay.Wednesday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Wednesday;
                case SnapshotPolicyDay.Thursday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Thursday;
                case SnapshotPolicyDay.Friday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Friday;
                case SnapshotPolicyDay.Saturday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Saturday;
                case SnapshotPolicyDay.Sunday: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Sunday;
                default: break;
            }

            // Reached for None and for any value without a case.
            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.None;
        }

        internal static SnapshotPolicyDay
        ToSnapshotPolicyDay(
            TALDERIXApp_GatewayCommon.SnapshotPolicyDay theType
        )
        {
            // Exactly one internal day maps back. Anything else gives None.
            switch (theType)
            {
                // The seven named days survive a round trip.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Monday: return SnapshotPolicyDay.Monday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Tuesday: return SnapshotPolicyDay.Tuesday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Wednesday: return SnapshotPolicyDay.Wednesday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Thursday: return SnapshotPolicyDay.Thursday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Friday: return SnapshotPolicyDay.Friday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Saturday: return SnapshotPolicyDay.Saturday;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyDay.Sunday: return SnapshotPolicyDay.Sunday;
                default: break;
            }

            // Reached for an internal None and for any unlisted value.
            return SnapshotPolicyDay.None;
        }

        internal static TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType
        ToSnapshotPolicyIntervalType(
            SnapshotPolicyIntervalType theType
        )
        {
            // Manually is a valid interval here, unlike the antivirus interval types. Any unlisted
            // value gives None.
            switch (theType)
            {
                // Example: Manually maps to the internal Manually and comes back as Manually. None
                // and unlisted values give None.
                case SnapshotPolicyIntervalType.Hours: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Hours;
                case SnapshotPolicyIntervalType.Days: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Days;
                case SnapshotPolicyIntervalType.Weeks: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Weeks;
                case SnapshotPolicyIntervalType.Manually: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Manually;
                default: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.None;
            }
        }

        /// <summary>
        /// This is the reverse of the mapping above, so the four interval kinds survive a round
        /// trip.
        /// </summary>
        internal static SnapshotPolicyIntervalType
        ToSnapshotPolicyIntervalType(
            TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType theType
        )
        {
            switch (theType)
            {
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Hours: return SnapshotPolicyIntervalType.Hours;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Days: return SnapshotPolicyIntervalType.Days;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Weeks: return SnapshotPolicyIntervalType.Weeks;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.SnapshotPolicyIntervalType.Manually: return SnapshotPolicyIntervalType.Manually;
                default: break;
            }

            // Reached for None and for any unlisted internal value.
            return SnapshotPolicyIntervalType.None;
        }

        internal static ReplicationActivity
        ToReplicationActivity(
            TALDERIXApp_Common.ReplicationActivity theActivity
        )
        {
            // This is a one-way conversion. Several activities can be reported together. Unlisted
            // bits are dropped, and zero yields no activity.
            ReplicationActivity mask = new ReplicationActivity();

            // Example: an internal value with HighPrioDir and Scanning gives HighPrioDir |
            // Scanning. The names match on both sides.
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.HighPrioDir) > 0) ?
                ReplicationActivity.HighPrioDir : 0;
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.MidPrioDir) > 0) ?
                ReplicationActivity.MidPrioDir : 0;
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.LowPrioDir) > 0) ?
                ReplicationActivity.LowPrioDir : 0;
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.Syncronize) > 0) ?
                ReplicationActivity.Syncronize : 0;
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.Delete) > 0) ?
                ReplicationActivity.Delete : 0;
            mask |= ((theActivity & TALDERIXApp_Common.ReplicationActivity.Scanning) > 0) ?
                ReplicationActivity.Scanning : 0;

            return mask;
        }

        /// <summary>
        /// Three server states map by name in each direction, and None is both a real state and the
        /// fallback.
        /// </summary>
        internal static TALDERIXApp_Common.ServerState
        ToServerState(
            ServerState theState
        )
        {
            switch (theState)
            {
                // A valid None and an unlisted value give the same internal state.
                case ServerState.None: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.None;
                case ServerState.Offline: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.Offline;
                case ServerState.Operational: return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.Operational;
                default: break;
            }

            return TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.None;
        }

        internal static ServerState
        ToServerState(
            TALDERIXApp_Common.ServerState theState
        )
        {
            switch (theState)
            {
                // None, Offline and Operational survive a round trip.
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.None: return ServerState.None;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.Offline: return ServerState.Offline;
                case TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.ServerState.Operational: return ServerState.Operational;
                default: break;
            }

            // Reached for any unknown internal state.
            return ServerState.None;
        }

        /// <summary>
        /// The input is the raw 32-bit issue mask from the boot service, tested bit by bit against
        /// that service's ServiceIssues values. There is no reverse conversion. Unlisted bits are
        /// ignored, and zero yields no issues.
        /// </summary>
        internal static ServiceIssues
        ToServiceIssues(
            uint theServiceIssues
        )
        {
            // Starts at the public zero value, and each known boot-service bit then adds its
            // public flag.
            ServiceIssues mask = new ServiceIssues();

            // Example: a raw mask with the NTP and DNS bits gives NTP | DNS. A mask with only
            // unlisted bits gives no issues.
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.NTP) > 0) ?
                ServiceIssues.NTP : 0;
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.DNS) > 0) ?
                ServiceIssues.DNS : 0;
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.SysLog) > 0) ?
                ServiceIssues.SysLog : 0;
            // The internal SNMP and SSH bits become the public Snmp and Ssh flags.
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.SNMP) > 0) ?
                ServiceIssues.Snmp : 0;
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.SSH) > 0) ?
                ServiceIssues.Ssh : 0;
            // QuerierMaster keeps its name on both sides.
            mask |= ((theServiceIssues & (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.QuerierMaster) > 0) ?
                ServiceIssues.QuerierMaster : 0;

            return mask;
        }

        /// <summary>
        /// TCP, UDP and None map by name, and None is also the fallback.
        /// </summary>
        internal static TALDERIXApp_Common.SyslogType
        ToSyslogType(
            SyslogType theType
        )
        {
            switch (theType)
            {
                case SyslogType.None: return TALDERIXApp_Common.SyslogType.None;
                case SyslogType.TCP: return TALDERIXApp_Common.SyslogType.TCP;
                case SyslogType.UDP: return TALDERIXApp_Common.SyslogType.UDP;
                default:
                    break;
            }

            // Reached for any unlisted public syslog type.
            return TALDERIXApp_Common.SyslogType.None;
        }

        /// <summary>
        /// This is the reverse of the syslog mapping above, so the three values survive a round
        /// trip.
        /// </summary>
        internal static SyslogType
        ToSyslogType(
            TALDERIXApp_Common.SyslogType theType
        )
        {
            switch (theType)
            {
                case TALDERIXApp_Common.SyslogType.None: return SyslogType.None;
                case TALDERIXApp_Common.SyslogType.TCP: return SyslogType.TCP;
                case TALDERIXApp_Common.SyslogType.UDP: return SyslogType.UDP;
                default:
                    break;
            }

            // Reached for any unknown internal syslog type.
            return TALDERIXApp.ManagementAPI.SyslogType.None;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayActiveDirectoryJoinFlags
        ToGatewayActiveDirectoryJoinFlags(
            Gateway.GatewayActiveDirectoryJoinFlags theFlags
        )
        {
            // Only the two listed join options are carried over. An input with neither yields
            // zero, meaning a default join.
            int mask = 0;
            // Example: with both options set, the internal value is RegisterClusterOnly |
            // DisableDnsRegistration.
            mask |= ((theFlags & Gateway.GatewayActiveDirectoryJoinFlags.RegisterClusterOnly) > 0) ? 
                    (int)TALDERIXApp_GatewayCommon.GatewayActiveDirectoryJoinFlags.RegisterClusterOnly : 0;
            mask |= ((theFlags & Gateway.GatewayActiveDirectoryJoinFlags.DisableDnsRegistration) > 0)
                ? (int)TALDERIXApp_GatewayCommon.GatewayActiveDirectoryJoinFlags.DisableDnsRegistration : 0;
            // The int mask is cast once, without checking.
            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayActiveDirectoryJoinFlags)mask;
        } 

        internal static Gateway.GatewayExportFlags
        ToGatewayExportFlags(
            TALDERIXApp_GatewayCommon.GatewayExportFlags theType
        )
        {

            // Starting from the zero value means no export options. Every flag except the four
            // auth flags is copied when set.
            Gateway.GatewayExportFlags mask = new Gateway.GatewayExportFlags();

            // Example: an internal value with only NFSAllowRootAccess gives NFSAllowRootAccess
            // plus all four public NFSAuthAllowed flags, because none of the internal auth bits is
            // set.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAllowAnonymous) > 0) ?
                Gateway.GatewayExportFlags.NFSAllowAnonymous : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAllowRootAccess) > 0) ?
                Gateway.GatewayExportFlags.NFSAllowRootAccess : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSUse32bitINodes) > 0) ?
                Gateway.GatewayExportFlags.NFSUse32bitINodes : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableShareModeCheck) > 0) ?
                Gateway.GatewayExportFlags.NFSDisableShareModeCheck : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableDelegates) > 0) ?
                Gateway.GatewayExportFlags.NFSDisableDelegates : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableSync) > 0) ?
                Gateway.GatewayExportFlags.NFSDisableSync : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableUserMapping) > 0) ?
                Gateway.GatewayExportFlags.NFSDisableUserMapping : 0;
            // The four NFSAuthAllowed flags have opposite meanings in the two formats. The public
            // flag is set exactly when the internal bit is clear. An internal value with none of
            // the four bits gives a public value with all four flags set, and an internal value
            // with all four bits gives a public value with none of them.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedSys) == 0) ?
                    Gateway.GatewayExportFlags.NFSAuthAllowedSys : 0;
            // Inverted like NFSAuthAllowedSys: the public Krb5 flag is set only when the internal
            // bit is clear.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5) == 0) ?
                    Gateway.GatewayExportFlags.NFSAuthAllowedKrb5 : 0;
            // Inverted like NFSAuthAllowedSys: the public Krb5i flag is set only when the internal
            // bit is clear.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5i) == 0) ?
                    Gateway.GatewayExportFlags.NFSAuthAllowedKrb5i : 0;
            // Inverted like NFSAuthAllowedSys: the public Krb5p flag is set only when the internal
            // bit is clear.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5p) == 0) ?
                    Gateway.GatewayExportFlags.NFSAuthAllowedKrb5p : 0;
            // The CIFS options are copied directly, not inverted.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAllowAnonymous) > 0) ?
                Gateway.GatewayExportFlags.CIFSAllowAnonymous : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSForceLevelIIOpLock) > 0) ?
                Gateway.GatewayExportFlags.CIFSForceLevelIIOpLock : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSEncrypted) > 0) ?
                Gateway.GatewayExportFlags.CIFSEncrypted : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSClustered) > 0) ?
                Gateway.GatewayExportFlags.CIFSClustered : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAllowOfflineCaching) > 0) ?
                Gateway.GatewayExportFlags.CIFSAllowOfflineCaching : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAccessBasedEnum) > 0) ?
                Gateway.GatewayExportFlags.CIFSAccessBasedEnum : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSDistributedFileSystem) > 0) ?
                Gateway.GatewayExportFlags.CIFSDistributedFileSystem : 0;
            // The iSCSI options are also copied directly.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.ISCSIAllowAnonymous) > 0) ?
                Gateway.GatewayExportFlags.ISCSIAllowAnonymous : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportFlags.ISCSIAllowMPIO) > 0) ?
                Gateway.GatewayExportFlags.ISCSIAllowMPIO : 0;
            return mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayExportFlags
        ToGatewayExportFlags(
            Gateway.GatewayExportFlags theType
        )
        {

            // This builds the internal mask as an int and casts it at the end. The four auth flags
            // are inverted, and all other flags are copied directly.
            int mask = 0;

            // Example: a public value with NFSAllowAnonymous and NFSAuthAllowedSys gives the
            // internal NFSAllowAnonymous bit plus the Krb5, Krb5i and Krb5p bits, because those
            // three public flags were absent.
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAllowAnonymous) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAllowAnonymous : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAllowRootAccess) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAllowRootAccess : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSUse32bitINodes) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSUse32bitINodes : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSDisableShareModeCheck) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableShareModeCheck : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSDisableDelegates) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableDelegates : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSDisableSync) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableSync : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.NFSDisableUserMapping) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSDisableUserMapping : 0;
            // This mirrors the inverted test in the internal-to-public conversion: the internal
            // bit is set exactly when the public flag is absent. A public value with all four auth
            // flags becomes an internal value with none of these bits. Converting that back
            // restores all four flags, so a round trip keeps the setting. Changing only one
            // direction to a plain test would flip every auth flag on each round trip.
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAuthAllowedSys) == 0) ?
                    (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedSys : 0;
            // Inverted: the internal Krb5 bit is set only when the public flag is clear.
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAuthAllowedKrb5) == 0) ?
                    (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5 : 0;
            // Inverted: the internal Krb5i bit is set only when the public flag is clear.
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAuthAllowedKrb5i) == 0) ?
                    (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5i : 0;
            // Inverted: the internal Krb5p bit is set only when the public flag is clear.
            mask |= ((theType & Gateway.GatewayExportFlags.NFSAuthAllowedKrb5p) == 0) ?
                    (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.NFSAuthAllowedKrb5p : 0;
            // From here on, every flag is copied directly.
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSAllowAnonymous) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAllowAnonymous : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSForceLevelIIOpLock) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSForceLevelIIOpLock : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSEncrypted) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSEncrypted : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSClustered) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSClustered : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSAllowOfflineCaching) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAllowOfflineCaching : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSAccessBasedEnum) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSAccessBasedEnum : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.CIFSDistributedFileSystem) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.CIFSDistributedFileSystem : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.ISCSIAllowAnonymous) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.ISCSIAllowAnonymous : 0;
            mask |= ((theType & Gateway.GatewayExportFlags.ISCSIAllowMPIO) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportFlags.ISCSIAllowMPIO : 0;
            // The int mask is cast once at the end, without checking.
            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayExportFlags)mask;
        }

        internal static Gateway.GatewayExportType
        ToGatewayExportType(
            TALDERIXApp_GatewayCommon.GatewayExportType theType
        )
        {

            // An export can carry several protocols at once, so this is a bit set rather than a
            // single choice. Each protocol is tested separately.
            Gateway.GatewayExportType mask = new Gateway.GatewayExportType();

            // Example: an internal value with SMB and NFS3 gives SMB | NFS3. The names match on
            // both sides.
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.SMB) > 0) ?
                Gateway.GatewayExportType.SMB : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.NFS3) > 0) ?
                Gateway.GatewayExportType.NFS3 : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.NFS4) > 0) ?
                Gateway.GatewayExportType.NFS4 : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.OpenStack) > 0) ?
                Gateway.GatewayExportType.OpenStack : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.CDMI) > 0) ?
                Gateway.GatewayExportType.CDMI : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.AmazonS3) > 0) ?
                Gateway.GatewayExportType.AmazonS3 : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.ISCSI) > 0) ?
                Gateway.GatewayExportType.ISCSI : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.RESTAPI) > 0) ?
                Gateway.GatewayExportType.RESTAPI : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.AsyncRepl) > 0) ?
                Gateway.GatewayExportType.AsyncRepl : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.NNTP) > 0) ?
                Gateway.GatewayExportType.NNTP : 0;
            mask |= ((theType & TALDERIXApp_GatewayCommon.GatewayExportType.NDMP) > 0) ?
                Gateway.GatewayExportType.NDMP : 0;
            return mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayExportType
        ToGatewayExportType(
            Gateway.GatewayExportType theType
        )
        {

            // This mirrors the conversion above for the same eleven protocols, so they survive a
            // round trip.
            int mask = 0;

            // Example: AmazonS3 alone gives the internal AmazonS3 bit and nothing else.
            mask |= ((theType & Gateway.GatewayExportType.SMB) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.SMB : 0;
            mask |= ((theType & Gateway.GatewayExportType.NFS3) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.NFS3 : 0;
            mask |= ((theType & Gateway.GatewayExportType.NFS4) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.NFS4 : 0;
            mask |= ((theType & Gateway.GatewayExportType.OpenStack) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.OpenStack : 0;
            mask |= ((theType & Gateway.GatewayExportType.CDMI) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.CDMI : 0;
            mask |= ((theType & Gateway.GatewayExportType.AmazonS3) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.AmazonS3 : 0;
            mask |= ((theType & Gateway.GatewayExportType.ISCSI) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.ISCSI : 0;
            mask |= ((theType & Gateway.GatewayExportType.RESTAPI) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.RESTAPI : 0;
            mask |= ((theType & Gateway.GatewayExportType.AsyncRepl) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.AsyncRepl : 0;
            mask |= ((theType & Gateway.GatewayExportType.NNTP) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.NNTP : 0;
            mask |= ((theType & Gateway.GatewayExportType.NDMP) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayExportType.NDMP : 0;
            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayExportType)mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayLogLevel
        ToGatewayLogLevel(
            Gateway.GatewayLogLevel theLevel
        )
        {
            // The log categories form a 64-bit mask. Each CIFS and cache category is tested
            // separately, and unlisted categories are dropped.
            ulong mask = 0;

            // Example: CIFS_Command with Cache_Disk gives those two internal categories.
            mask |= ((theLevel & Gateway.GatewayLogLevel.CIFS_Command) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Command : 0;
            mask |= ((theLevel & Gateway.GatewayLogLevel.CIFS_Storage) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Storage : 0;
            mask |= ((theLevel & Gateway.GatewayLogLevel.CIFS_Others) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Others : 0;

            // The four cache categories follow the three CIFS ones.
            mask |= ((theLevel & Gateway.GatewayLogLevel.Cache_Operation) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Operation : 0;
            mask |= ((theLevel & Gateway.GatewayLogLevel.Cache_Redirect) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Redirect : 0;
            mask |= ((theLevel & Gateway.GatewayLogLevel.Cache_Block) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Block : 0;
            mask |= ((theLevel & Gateway.GatewayLogLevel.Cache_Disk) > 0) ? (ulong)TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Disk : 0;

            return (TALDERIXApp_GatewayCommon.GatewayLogLevel)mask;
        }

        internal static Gateway.GatewayLogLevel
        ToGatewayLogLevel(
            TALDERIXApp_GatewayCommon.GatewayLogLevel theLevel
        )
        {
            // This mirrors the conversion above for the same seven categories.
            Gateway.GatewayLogLevel mask = new Gateway.GatewayLogLevel();

            // Example: an internal value with only CIFS_Storage gives only the public
            // CIFS_Storage.
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Command) > 0) ? Gateway.GatewayLogLevel.CIFS_Command : 0;
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Storage) > 0) ? Gateway.GatewayLogLevel.CIFS_Storage : 0;
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.CIFS_Others) > 0) ? Gateway.GatewayLogLevel.CIFS_Others : 0;

            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Operation) > 0) ? Gateway.GatewayLogLevel.Cache_Operation : 0;
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Redirect) > 0) ? Gateway.GatewayLogLevel.Cache_Redirect : 0;
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Block) > 0) ? Gateway.GatewayLogLevel.Cache_Block : 0;
            mask |= ((theLevel & TALDERIXApp_GatewayCommon.GatewayLogLevel.Cache_Disk) > 0) ? Gateway.GatewayLogLevel.Cache_Disk : 0;

            return mask;
        }

        /// <summary>
        /// Converts internal to public only, mapping four internal node kinds onto three public
        /// ones.
        /// </summary>
        internal static Gateway.GatewayFilesystemNodeType
        ToFilesystemNodeType(
            TALDERIXApp_GatewayCommon.NodeType theType
        )
        {
            switch (theType)
            {
                // Directory and File keep their names.
                case TALDERIXApp_GatewayCommon.NodeType.Directory: return Gateway.GatewayFilesystemNodeType.Directory;
                case TALDERIXApp_GatewayCommon.NodeType.File: return Gateway.GatewayFilesystemNodeType.File;
                case TALDERIXApp_GatewayCommon.NodeType.Link: return Gateway.GatewayFilesystemNodeType.Link;
                // Hard links and symbolic links both map to Link. The public type cannot tell them
                // apart, and no reverse conversion exists.
                case TALDERIXApp_GatewayCommon.NodeType.Symlink: return Gateway.GatewayFilesystemNodeType.Link;

                // Any other internal node type gives None.
                default: return Gateway.GatewayFilesystemNodeType.None;
            }
        }

        internal static TALDERIXApp_GatewayCommon.GatewayOsInformationType
        ToGatewayOsInformationType(
            Gateway.GatewayOsInformationType theType
        )
        {
            // This is a one-way selector for a single kind of OS report. Anything unlisted gives
            // None.
            switch (theType)
            {
                // Ten report kinds map by name, one case each.
                case Gateway.GatewayOsInformationType.NetworkConfig: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.NetworkConfig;
                case Gateway.GatewayOsInformationType.Pci: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Pci;
                case Gateway.GatewayOsInformationType.ProcFs: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.ProcFs;
                case Gateway.GatewayOsInformationType.Partitions: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Partitions;
                case Gateway.GatewayOsInformationType.Sar: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Sar;
                case Gateway.GatewayOsInformationType.Ethtool: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Ethtool;
                case Gateway.GatewayOsInformationType.Netstat: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Netstat;
                case Gateway.GatewayOsInformationType.Iostat: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Iostat;
                case Gateway.GatewayOsInformationType.Ps: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Ps;
                case Gateway.GatewayOsInformationType.Dmesg: return TALDERIXApp_GatewayCommon.GatewayOsInformationType.Dmesg;
                default: break;
            }

            return TALDERIXApp_GatewayCommon.GatewayOsInformationType.None;
        }

        internal static Gateway.GatewayPolicyType
        ToGatewayPolicyType(
            TALDERIXApp_GatewayCommon.GatewayPolicyType theType
        )
        {
            // Snapshot, FileLayout and Quota map by name. Any other value gives None.
            switch (theType)
            {
                case TALDERIXApp_GatewayCommon.GatewayPolicyType.Snapshot: return Gateway.GatewayPolicyType.Snapshot;
                case TALDERIXApp_GatewayCommon.GatewayPolicyType.FileLayout: return Gateway.GatewayPolicyType.FileLayout;
                case TALDERIXApp_GatewayCommon.GatewayPolicyType.Quota: return Gateway.GatewayPolicyType.Quota;
                default: break;
            }

            return Gateway.GatewayPolicyType.None;
        }

        /// <summary>
        /// This is the reverse of the policy type mapping above, so Snapshot, FileLayout and Quota
        /// survive a round trip.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.GatewayPolicyType
        ToGatewayPolicyType(
            Gateway.GatewayPolicyType theType
        )
        {
            switch (theType)
            {
                case Gateway.GatewayPolicyType.Snapshot: return TALDERIXApp_GatewayCommon.GatewayPolicyType.Snapshot;
                case Gateway.GatewayPolicyType.FileLayout: return TALDERIXApp_GatewayCommon.GatewayPolicyType.FileLayout;
                case Gateway.GatewayPolicyType.Quota: return TALDERIXApp_GatewayCommon.GatewayPolicyType.Quota;
                default: break;
            }

            // Any other public policy type gives None.
            return TALDERIXApp_GatewayCommon.GatewayPolicyType.None;
        }

        internal static Gateway.GatewayPrincipalDirectory
        ToGatewayPrincipalDirectory(
            TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory theDirectories
        )
        {
            // Several principal directories can be active together. Each of the five sources is
            // copied separately.
            Gateway.GatewayPrincipalDirectory mask = new Gateway.GatewayPrincipalDirectory();

            // Example: Local with ActiveDirectory gives Local | ActiveDirectory.
            mask |= ((theDirectories & TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.Local) > 0) ?
                Gateway.GatewayPrincipalDirectory.Local : 0;
            mask |= ((theDirectories & TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.ActiveDirectory) > 0) ?
                Gateway.GatewayPrincipalDirectory.ActiveDirectory : 0;
            mask |= ((theDirectories & TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.LDAP) > 0) ?
                Gateway.GatewayPrincipalDirectory.LDAP : 0;
            mask |= ((theDirectories & TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.NIS) > 0) ?
                Gateway.GatewayPrincipalDirectory.NIS : 0;
            mask |= ((theDirectories & TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.KDC) > 0) ?
                Gateway.GatewayPrincipalDirectory.KDC : 0;

            return mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory
        ToGatewayPrincipalDirectory(
            Gateway.GatewayPrincipalDirectory theDirectories
        )
        {
            // The mask is built as a uint and cast once at the end. This mirrors the conversion
            // above for the same five sources.
            uint mask = 0;

            // Example: LDAP alone gives the internal LDAP bit.
            mask |= ((theDirectories & Gateway.GatewayPrincipalDirectory.Local) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.Local : 0;
            mask |= ((theDirectories & Gateway.GatewayPrincipalDirectory.ActiveDirectory) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.ActiveDirectory : 0;
            mask |= ((theDirectories & Gateway.GatewayPrincipalDirectory.LDAP) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.LDAP : 0;
            mask |= ((theDirectories & Gateway.GatewayPrincipalDirectory.NIS) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.NIS : 0;
             mask |= ((theDirectories & Gateway.GatewayPrincipalDirectory.KDC) > 0) ?
                (uint)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory.KDC : 0;

            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayPrincipalDirectory)mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags
        ToGatewayProtocolDialectFlags(
            Gateway.GatewayProtocolDialectFlags theDialects
        )
        {
            // Dialects form a set, so a share can allow, for example, SMB21 and SMB30 together.
            // Each dialect and service bit is tested separately.
            int mask = 0;

            // Example: SMB21 with SMB30 gives those two internal bits. Netbios, WebManagement,
            // HybridCloud and NDMP are handled the same way as the dialects.
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.NFS3) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS3 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.NFS4) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS4 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.NFS41) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS41 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.SMB1) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB1 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.SMB20) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB20 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.SMB21) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB21 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.SMB30) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB30 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.SMB302) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB302 : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.Netbios) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.Netbios : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.WebManagement) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.WebManagement : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.HybridCloud) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.HybridCloud : 0;
            mask |= ((theDialects & Gateway.GatewayProtocolDialectFlags.NDMP) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NDMP: 0;
            
            // The int mask is cast once at the end.
            return (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)mask;
        }

        internal static Gateway.GatewayProtocolDialectFlags
        ToGatewayProtocolDialectFlags(
            TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags theDialects
        )
        {
            // This mirrors the conversion above for the same twelve bits, so they survive a round
            // trip.
            Gateway.GatewayProtocolDialectFlags mask = new Gateway.GatewayProtocolDialectFlags();

            // The internal value is cast to its own type before the AND. The cast changes nothing,
            // and the test works like the ones elsewhere.
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS3) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.NFS3 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS4) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.NFS4 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NFS41) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.NFS41 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB1) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.SMB1 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB20) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.SMB20 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB21) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.SMB21 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB30) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.SMB30 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.SMB302) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.SMB302 : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.Netbios) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.Netbios : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.WebManagement) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.WebManagement : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.HybridCloud) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.HybridCloud : 0;
            mask |= ((theDialects & (TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags)TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayProtocolDialectFlags.NDMP) > 0) ?
                    Gateway.GatewayProtocolDialectFlags.NDMP : 0;
            
            return mask;
        }

        internal static TALDERIXApp_GatewayCommon.GatewayDomainFlags
        ToGatewayDomainFlags(
            Gateway.GatewayDomainFlags theFlags
        )
        {
            // The join state, signing, home directory, encryption and TLS bits are each copied
            // separately.
            int mask = 0;

            // Example: JoinedActiveDirectory with Encryption gives those two internal bits.
            mask |= ((theFlags & Gateway.GatewayDomainFlags.JoinedActiveDirectory) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedActiveDirectory : 0;

            mask |= ((theFlags & Gateway.GatewayDomainFlags.JoinedKdc) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedKdc : 0;
            mask |= ((theFlags & Gateway.GatewayDomainFlags.JoinedLdap) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedLdap : 0;
            mask |= ((theFlags & Gateway.GatewayDomainFlags.JoinedNis) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedNis : 0;

            mask |= ((theFlags & Gateway.GatewayDomainFlags.CIFSRequireSigning) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.CIFSRequireSigning : 0;
            mask |= ((theFlags & Gateway.GatewayDomainFlags.UseHomeDir) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.UseHomeDir : 0;

            mask |= ((theFlags & Gateway.GatewayDomainFlags.Encryption) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.Encryption : 0;
            mask |= ((theFlags & Gateway.GatewayDomainFlags.TLS) > 0) ?
                (int)TALDERIXApp_GatewayCommon.GatewayDomainFlags.TLS : 0;

            // An input with none of the eight bits gives the zero value.
            return (TALDERIXApp_GatewayCommon.GatewayDomainFlags)mask;
        }

        internal static Gateway.GatewayDomainFlags
        ToGatewayDomainFlags(
            TALDERIXApp_GatewayCommon.GatewayDomainFlags theFlags
        )
        {
            // Start from no flags and set each one that the internal value carries.
            Gateway.GatewayDomainFlags mask = new Gateway.GatewayDomainFlags();

            // Example: an internal value with JoinedLdap and TLS gives JoinedLdap | TLS.
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedActiveDirectory) > 0) ?
                    Gateway.GatewayDomainFlags.JoinedActiveDirectory : 0;

            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedKdc) > 0) ?
                    Gateway.GatewayDomainFlags.JoinedKdc : 0;
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedLdap) > 0) ?
                    Gateway.GatewayDomainFlags.JoinedLdap : 0;
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.JoinedNis) > 0) ?
                    Gateway.GatewayDomainFlags.JoinedNis : 0;

            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.CIFSRequireSigning) > 0) ?
                    Gateway.GatewayDomainFlags.CIFSRequireSigning : 0;
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.UseHomeDir) > 0) ?
                    Gateway.GatewayDomainFlags.UseHomeDir : 0;

            // HybridCloudEnabled is read from the internal value only. The public-to-internal
            // conversion above has no line for it, so the bit is not carried from a public value
            // into an internal one.
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.HybridCloudEnabled) > 0) ?
                    Gateway.GatewayDomainFlags.HybridCloudEnabled : 0;

            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.Encryption) > 0) ?
                    Gateway.GatewayDomainFlags.Encryption : 0;
            mask |= ((theFlags & TALDERIXApp_GatewayCommon.GatewayDomainFlags.TLS) > 0) ?
                    Gateway.GatewayDomainFlags.TLS : 0;

            return mask;
        }

        /// <summary>
        /// Chooses one LDAP security mode.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode
        ToGatewayLdapSecurityMode(
            Gateway.GatewayLdapSecurityMode theMode
        )
        {
            switch (theMode)
            {
                // The public TLS mode corresponds to StartTLS internally, not to a separate TLS
                // setting. SSL maps directly. Any other value, including None, gives None.
                case Gateway.GatewayLdapSecurityMode.TLS: return TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode.StartTLS;
                // SSL keeps its name.
                case Gateway.GatewayLdapSecurityMode.SSL: return TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode.SSL;
                default: break;
            }

            // Reached for None and for any unlisted mode.
            return TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode.None;
        }

        internal static Gateway.GatewayLdapSecurityMode
        ToGatewayLdapSecurityMode(
            TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode theMode
        )
        {
            switch (theMode)
            {
                // StartTLS is reported as TLS, keeping the pair symmetric with the conversion
                // above.
                case TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode.StartTLS: return Gateway.GatewayLdapSecurityMode.TLS;
                // SSL keeps its name in this direction too.
                case TALDERIXApp_GatewayCommon.GatewayLdapSecurityMode.SSL: return Gateway.GatewayLdapSecurityMode.SSL;
                default: break;
            }

            // Reached for an internal None and for any unlisted mode.
            return Gateway.GatewayLdapSecurityMode.None;
        }

        internal static TALDERIXApp_GatewayCommon.SnapshotCopyStatus
        ToSnapshotCopyStatus(
            Gateway.SnapshotCopyStatus theStatus
        )
        {
            // This is a single status, not a set. Unknown values give None.
            switch (theStatus)
            {
                // Complete, Transfer, Queued and InProgress map by name.
                case Gateway.SnapshotCopyStatus.Complete: return TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Complete;
                case Gateway.SnapshotCopyStatus.Transfer: return TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Transfer;
                case Gateway.SnapshotCopyStatus.Queued: return TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Queued;
                case Gateway.SnapshotCopyStatus.InProgress: return TALDERIXApp_GatewayCommon.SnapshotCopyStatus.InProgress;
                default: break;
            }

            // Reached for None and for any unlisted status.
            return TALDERIXApp_GatewayCommon.SnapshotCopyStatus.None;
        }

        internal static Gateway.SnapshotCopyStatus
        ToSnapshotCopyStatus(
            TALDERIXApp_GatewayCommon.SnapshotCopyStatus theStatus
        )
        {
            // This is the reverse of the status mapping above, and it also falls back to None.
            switch (theStatus)
            {
                // The four named statuses survive a round trip.
                case TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Complete: return Gateway.SnapshotCopyStatus.Complete;
                case TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Transfer: return Gateway.SnapshotCopyStatus.Transfer;
                case TALDERIXApp_GatewayCommon.SnapshotCopyStatus.Queued: return Gateway.SnapshotCopyStatus.Queued;
                case TALDERIXApp_GatewayCommon.SnapshotCopyStatus.InProgress: return Gateway.SnapshotCopyStatus.InProgress;
                default: break;
            }

            return Gateway.SnapshotCopyStatus.None;
        }

        /// <summary>
        /// Chooses one hybrid cloud export type.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.HybridCloudExportType
        ToGatewayHybridCloudExportType(
            Gateway.GatewayHybridCloudExportType theType
        )
        {
            switch (theType)
            {
                // DisasterRecovery corresponds to the internal DR value. Any other value gives
                // None.
                case Gateway.GatewayHybridCloudExportType.DisasterRecovery: return TALDERIXApp_GatewayCommon.HybridCloudExportType.DR;
                // TwoWay keeps its name.
                case Gateway.GatewayHybridCloudExportType.TwoWay: return TALDERIXApp_GatewayCommon.HybridCloudExportType.TwoWay;
                default: break;
            }

            // Reached for None and for any unlisted type.
            return TALDERIXApp_GatewayCommon.HybridCloudExportType.None;
        }

        internal static Gateway.GatewayHybridCloudExportType
        ToGatewayHybridCloudExportType(
            TALDERIXApp_GatewayCommon.HybridCloudExportType theType
        )
        {
            switch (theType)
            {
                // Internal DR is reported as DisasterRecovery. Anything unlisted gives None.
                case TALDERIXApp_GatewayCommon.HybridCloudExportType.DR: return Gateway.GatewayHybridCloudExportType.DisasterRecovery;
                // TwoWay keeps its name in this direction too.
                case TALDERIXApp_GatewayCommon.HybridCloudExportType.TwoWay: return Gateway.GatewayHybridCloudExportType.TwoWay;
                default: break;
            }

            return Gateway.GatewayHybridCloudExportType.None;
        }

        /// <summary>
        /// Chooses one cluster network role.
        /// </summary>
        internal static TALDERIXApp_GatewayCommon.GatewayClusterNetworkType
        ToGatewayClusterNetworkType(
            Gateway.GatewayClusterNetworkType theType
        )
        {
            switch (theType)
            {
                // This is a single network role, not a set. Unknown values give None.
                case Gateway.GatewayClusterNetworkType.Private: return TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Private;
                // Private, Public, Antivirus and Management map by name.
                case Gateway.GatewayClusterNetworkType.Public: return TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Public;
                case Gateway.GatewayClusterNetworkType.Antivirus: return TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Antivirus;
                case Gateway.GatewayClusterNetworkType.Management: return TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Management;
                default: break;
            }

            return TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.None;
        }

        internal static Gateway.GatewayClusterNetworkType
        ToGatewayClusterNetworkType(
            TALDERIXApp_GatewayCommon.GatewayClusterNetworkType theType
        )
        {
            switch (theType)
            {
                // The reverse of the role mapping above, also falling back to None.
                case TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Private: return Gateway.GatewayClusterNetworkType.Private;
                // The four roles survive a round trip.
                case TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Public: return Gateway.GatewayClusterNetworkType.Public;
                case TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Antivirus: return Gateway.GatewayClusterNetworkType.Antivirus;
                case TALDERIXApp_GatewayCommon.GatewayClusterNetworkType.Management: return Gateway.GatewayClusterNetworkType.Management;
                default: break;
            }

            return Gateway.GatewayClusterNetworkType.None;
        }

        /// <summary>
        /// A value of true means the call came from Dispose(), so managed objects may still be
        /// touched. A value of false must not touch them.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // Only the true path does any work. With false, this method returns without touching
            // anything.
            if (bDisposing)
            {
                ReleaseManagedResources();
            } // fi
        } // Dispose(bool)

        /// <summary>
        /// Dispose(true) runs before finalization is suppressed, so managed cleanup happens during
        /// the explicit call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This tells the runtime not to finalize this instance once it has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }
    }
}
