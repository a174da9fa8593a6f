/*
 * Holds a four-part software version plus a day and a second, parsed from a dotted string with an
 * optional dash suffix. Parse builds instances; ToString and its shorter forms print them.
 * CompareTo orders by the four-part version, then day, then second, and backs Equals, GetHashCode
 * and the comparison operators.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// The Version class stores information about the software version:
    /// major, minor, build and revision, followed by a day and a second.
    /// </summary>
    internal class Version : IComparable
    {
        private System.Version mySystemVersion;
        private int myDay;
        private int mySecond;

        #region Version Properties

        internal int Major
        {
            get { return mySystemVersion.Major; }
        }

        internal int Minor
        {
            get { return mySystemVersion.Minor; }
        }

        internal int Build
        {
            get { return mySystemVersion.Build; }
        }

        internal int Revision
        {
            get { return mySystemVersion.Revision; }
        }

        internal int Day
        {
            get { return myDay; }
        }

        internal int Second
        {
            get { return mySecond; }
        }
        #endregion

        internal Version(int theMajor, int theMinor, int theBuild, int theRevision, int theDay, int theSecond)
        {
            // System.Version rejects negative components, so each of the four version arguments
            // must be zero or more.
            mySystemVersion = new System.Version(theMajor, theMinor, theBuild, theRevision);
            myDay = theDay;
            mySecond = theSecond;
        }

        public static Version Parse(string theVersionString)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(theVersionString))
                    throw new ArgumentException();

                // Parts after a second dash are ignored.
                string[] versions = theVersionString.Split('-');
                if (versions.Length == 1)
                {
                    System.Version x1 = System.Version.Parse(versions[0]);
                    return new Version(x1.Major, x1.Minor, 0, 0, x1.Build, x1.Revision);
                }
                System.Version x2 = System.Version.Parse(versions[0]);
                System.Version x3 = System.Version.Parse(versions[1]);
                return new Version(x2.Major, x2.Minor, x2.Build, x2.Revision, x3.Major, x3.Minor);
            }
            catch(Exception exception)
            {
                // Blank input and parse failures are traced, then rethrown unchanged to the
                // caller.
                Trace.WriteLine(exception);
                throw;
            }
        }

        #region VersionInformationMethods
        public override string ToString()
        {
            return mySystemVersion + "-" + myDay + "." + mySecond;
        }

        public override int GetHashCode()
        {
            // Built from the same three fields as CompareTo, so equal versions hash alike.
            return mySystemVersion.GetHashCode() + myDay.GetHashCode() + mySecond.GetHashCode();
        }

        public string ToShortString()
        {
            return mySystemVersion + "-" + myDay;
        }

        public string ToVeryShortString()
        {
            return mySystemVersion.ToString();
        }

        public override bool Equals(Object theObject)
        {
            // The type test comes first, so null or a non-Version returns false without reaching
            // CompareTo.
            return theObject is Version && CompareTo(theObject) == 0;
        }

        /// <summary>
        /// Compares the four-part version, then day, then second. The argument must be a non-null
        /// Version.
        /// </summary>
        public int CompareTo(Object theObject)
        {
            Version softwareVersion = theObject as Version;
            // A null or non-Version argument leaves softwareVersion null, and this line then
            // throws NullReferenceException.
            int compare = mySystemVersion.CompareTo(softwareVersion.mySystemVersion);
            if (compare == 0)
            {
                int compare2 = myDay.CompareTo(softwareVersion.myDay);
                if (compare2 == 0)
                {
                    return mySecond.CompareTo(softwareVersion.mySecond);
                }
                return compare2;
            }
            return compare;
        }

        /// <summary>
        /// The operators call CompareTo on the left operand, so it must not be null.
        /// </summary>
        public static bool operator <(Version theVersion1, Version theVersion2)
        {
            return theVersion1.CompareTo(theVersion2) < 0;
        }

        public static bool operator >(Version theVersion1, Version theVersion2)
        {
            return theVersion1.CompareTo(theVersion2) > 0;
        }

        public static bool operator <=(Version theVersion1, Version theVersion2)
        {
            return theVersion1.CompareTo(theVersion2) <= 0;
        }

        public static bool operator >=(Version theVersion1, Version theVersion2)
        {
            return theVersion1.CompareTo(theVersion2) >= 0;
        }
        #endregion

    } // End of Version Class

}
