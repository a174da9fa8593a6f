// Stand-in for Telerik UI for WPF, which no registry serves (see README): the data points of the
// charts, which tell their chart when they change.
using System.ComponentModel;

namespace Telerik.Charting
{
    /// <summary>
    /// A value of a chart; a change redraws the chart.
    /// </summary>
    public abstract class DataPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T theField, T theValue, string theName)
        {
            theField = theValue;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(theName));
            }
        }
    }

    public class CategoricalDataPoint : DataPoint
    {
        private object myCategory;
        private double? myValue;
        private object myLabel;

        public object Category
        {
            get { return myCategory; }
            set { Set(ref myCategory, value, "Category"); }
        }

        public double? Value
        {
            get { return myValue; }
            set { Set(ref myValue, value, "Value"); }
        }

        /// <summary>
        /// Text drawn above the point, when set.
        /// </summary>
        public object Label
        {
            get { return myLabel; }
            set { Set(ref myLabel, value, "Label"); }
        }
    }

    public class PieDataPoint : DataPoint
    {
        private double myValue;

        public double Value
        {
            get { return myValue; }
            set { Set(ref myValue, value, "Value"); }
        }
    }

    /// <summary>
    /// The range an axis shows.
    /// </summary>
    public struct ValueRange<T>
    {
        public ValueRange(T theMinimum, T theMaximum)
        {
            Minimum = theMinimum;
            Maximum = theMaximum;
        }

        public T Minimum { get; private set; }

        public T Maximum { get; private set; }
    }

    /// <summary>
    /// How the bars of several series share a category: side by side, or drawn over each other.
    /// </summary>
    public enum ChartSeriesCombineMode
    {
        Cluster,
        None
    }
}
