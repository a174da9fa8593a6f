using System.ComponentModel;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// One alert line: the node or cluster it concerns, its category and its type, shown in the
    /// alert grids and written to the support bundle. Two alerts with the same values give the
    /// same hash code, so the alert checksums change only when the alerts do.
    /// </summary>
    internal class AlertReason
    {
        private string mySource;
        private string myCategory;
        private AlertType myAlertType;

        internal AlertReason(string theSource, string theCategory, AlertType theAlertType)
        {
            mySource = theSource ?? string.Empty;
            myCategory = theCategory ?? string.Empty;
            myAlertType = theAlertType;
        }

        [DisplayName("Node")]
        public string Source { get { return mySource; } }

        public string Category { get { return myCategory; } }

        [DisplayName("Alert")]
        public string Description
        {
            get { return Common.GetDescriptionFromEnumName(typeof(AlertType), myAlertType.ToString()); }
        }

        public override int GetHashCode()
        {
            return mySource.GetHashCode() ^ (myCategory.GetHashCode() * 31) ^ ((int)myAlertType << 16);
        }

        public override string ToString()
        {
            return mySource + " " + myCategory + " " + Description;
        }
    }
}
