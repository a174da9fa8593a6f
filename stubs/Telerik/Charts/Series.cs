// Stand-in for Telerik UI for WPF, which no registry serves (see README): the axes and series of
// the charts; the charts draw them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Telerik.Charting;

namespace Telerik.Windows.Controls.ChartView
{
    /// <summary>
    /// The app names this type but uses no value of it.
    /// </summary>
    public enum ChartLabelVisibilityMode
    {
    }

    public abstract class CartesianAxis
    {
    }

    /// <summary>
    /// The axis of the categories, along the bottom.
    /// </summary>
    public class CategoricalAxis : CartesianAxis
    {
        public CategoricalAxis()
        {
            ShowLabels = true;
        }

        public bool ShowLabels { get; set; }
    }

    /// <summary>
    /// The axis of the values: from Minimum, or from the lowest value, up to a round number above
    /// the highest value.
    /// </summary>
    public class LinearAxis : CartesianAxis
    {
        public LinearAxis()
        {
            Minimum = double.NaN;
            DesiredTickCount = 5;
        }

        public double Minimum { get; set; }

        public object Title { get; set; }

        public int DesiredTickCount { get; set; }

        /// <summary>
        /// The range of the last drawing.
        /// </summary>
        public ValueRange<double> ActualRange { get; internal set; }
    }

    /// <summary>
    /// A collection whose items, and every change of them, are reported by Changed.
    /// </summary>
    public class DataPointCollection<T> : ObservableCollection<T> where T : DataPoint
    {
        internal event EventHandler Changed;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs theE)
        {
            foreach (T aPoint in theE.OldItems ?? new T[0])
            {
                aPoint.PropertyChanged -= OnPointChanged;
            }
            foreach (T aPoint in theE.NewItems ?? new T[0])
            {
                aPoint.PropertyChanged += OnPointChanged;
            }
            base.OnCollectionChanged(theE);
            OnPointChanged(this, null);
        }

        protected override void ClearItems()
        {
            foreach (T aPoint in this)
            {
                aPoint.PropertyChanged -= OnPointChanged;
            }
            base.ClearItems();
        }

        private void OnPointChanged(object theSender, PropertyChangedEventArgs theE)
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Values by category, from DataPoints or, when set, from the numbers of ItemsSource.
    /// </summary>
    public abstract class CategoricalSeries
    {
        private readonly DataPointCollection<CategoricalDataPoint> myDataPoints = new DataPointCollection<CategoricalDataPoint>();
        private IEnumerable myItemsSource;

        protected CategoricalSeries()
        {
            myDataPoints.Changed += (theSender, theE) => OnChanged();
        }

        internal event EventHandler Changed;

        public DataPointCollection<CategoricalDataPoint> DataPoints
        {
            get { return myDataPoints; }
        }

        public IEnumerable ItemsSource
        {
            get { return myItemsSource; }
            set
            {
                myItemsSource = value;
                OnChanged();
            }
        }

        /// <summary>
        /// The points to draw: those of ItemsSource by position, or else DataPoints.
        /// </summary>
        internal IList<CategoricalDataPoint> Points
        {
            get
            {
                if (myItemsSource == null)
                {
                    return myDataPoints;
                }
                return myItemsSource.Cast<object>().Select((theItem, theIndex) => new CategoricalDataPoint { Category = theIndex, Value = Convert.ToDouble(theItem) }).ToList();
            }
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }

    public class BarSeries : CategoricalSeries
    {
        public ChartSeriesCombineMode CombineMode { get; set; }
    }

    /// <summary>
    /// A filled area under a smooth line through the points.
    /// </summary>
    public class SplineAreaSeries : CategoricalSeries
    {
    }

    public class PieSeries
    {
        private readonly DataPointCollection<PieDataPoint> myDataPoints = new DataPointCollection<PieDataPoint>();

        public DataPointCollection<PieDataPoint> DataPoints
        {
            get { return myDataPoints; }
        }
    }
}
