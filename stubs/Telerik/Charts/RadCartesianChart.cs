// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadCartesianChart, drawn
// as plain bars and areas.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A chart of categorical series over a categorical axis and a linear axis.
    /// </summary>
    [ContentProperty("Series")]
    public class RadCartesianChart : Control
    {
        private static readonly Brush[] myBrushes = { Brushes.SteelBlue, Brushes.YellowGreen, Brushes.Orange };
        private const double AxisWidth = 48;
        private const double LabelHeight = 16;

        private readonly ObservableCollection<CategoricalSeries> mySeries = new ObservableCollection<CategoricalSeries>();

        public RadCartesianChart()
        {
            mySeries.CollectionChanged += (theSender, theE) =>
            {
                foreach (CategoricalSeries aSeries in theE.NewItems ?? new CategoricalSeries[0])
                {
                    aSeries.Changed += (theSeries, theArgs) => InvalidateVisual();
                }
                InvalidateVisual();
            };
        }

        public CartesianAxis HorizontalAxis { get; set; }

        public CartesianAxis VerticalAxis { get; set; }

        public ObservableCollection<CategoricalSeries> Series
        {
            get { return mySeries; }
        }

        protected override void OnRender(DrawingContext theDrawingContext)
        {
            base.OnRender(theDrawingContext);
            LinearAxis aValueAxis = VerticalAxis as LinearAxis ?? new LinearAxis();
            CategoricalAxis aCategoryAxis = HorizontalAxis as CategoricalAxis ?? new CategoricalAxis();
            List<IList<CategoricalDataPoint>> aPoints = mySeries.Select(theSeries => theSeries.Points).ToList();
            List<double> aValues = aPoints.SelectMany(thePoints => thePoints).Where(thePoint => thePoint.Value.HasValue).Select(thePoint => thePoint.Value.Value).ToList();
            int aCount = aPoints.Count == 0 ? 0 : aPoints.Max(thePoints => thePoints.Count);

            // The range: from Minimum (or the lowest value, at most 0) up to whole ticks above the
            // highest value.
            double aMinimum = double.IsNaN(aValueAxis.Minimum) ? Math.Min(0, aValues.DefaultIfEmpty(0).Min()) : aValueAxis.Minimum;
            double aStep = NiceStep((aValues.DefaultIfEmpty(0).Max() - aMinimum) / Math.Max(1, aValueAxis.DesiredTickCount));
            double aMaximum = aMinimum + aStep * Math.Max(1, Math.Ceiling((aValues.DefaultIfEmpty(0).Max() - aMinimum) / aStep));
            aValueAxis.ActualRange = new ValueRange<double>(aMinimum, aMaximum);

            Rect aPlot = new Rect(AxisWidth, LabelHeight / 2, Math.Max(0, ActualWidth - AxisWidth - 4),
                Math.Max(0, ActualHeight - LabelHeight / 2 - (aCategoryAxis.ShowLabels ? LabelHeight : 4)));
            Func<double, double> aToY = theValue => aPlot.Bottom - aPlot.Height * (theValue - aMinimum) / (aMaximum - aMinimum);
            Pen aGridPen = new Pen(Brushes.LightGray, 1);

            for (double aTick = aMinimum; aTick <= aMaximum + aStep / 2; aTick += aStep)
            {
                theDrawingContext.DrawLine(aGridPen, new Point(aPlot.Left, aToY(aTick)), new Point(aPlot.Right, aToY(aTick)));
                DrawText(theDrawingContext, aTick.ToString("G4", CultureInfo.CurrentCulture), new Point(aPlot.Left - 4, aToY(aTick)), 1, 0.5);
            }
            if (aValueAxis.Title != null)
            {
                theDrawingContext.PushTransform(new RotateTransform(-90, 0, aPlot.Top + aPlot.Height / 2));
                DrawText(theDrawingContext, aValueAxis.Title.ToString(), new Point(-aPlot.Height / 2, aPlot.Top + aPlot.Height / 2), 0.5, 0);
                theDrawingContext.Pop();
            }
            if (aCount == 0)
            {
                return;
            }

            double aSlot = aPlot.Width / aCount;
            List<BarSeries> aBarSeries = mySeries.OfType<BarSeries>().ToList();
            for (int aSeriesIndex = 0; aSeriesIndex < mySeries.Count; aSeriesIndex++)
            {
                IList<CategoricalDataPoint> aSeriesPoints = aPoints[aSeriesIndex];
                Brush aBrush = myBrushes[aSeriesIndex % myBrushes.Length];
                BarSeries aBars = mySeries[aSeriesIndex] as BarSeries;
                if (aBars != null)
                {
                    // Clustered bars share the slot; bars of CombineMode None are drawn over each other.
                    int aShare = aBars.CombineMode == ChartSeriesCombineMode.None ? 1 : aBarSeries.Count(theSeries => theSeries.CombineMode != ChartSeriesCombineMode.None);
                    int aPlace = aBars.CombineMode == ChartSeriesCombineMode.None ? 0 : aBarSeries.Where(theSeries => theSeries.CombineMode != ChartSeriesCombineMode.None).ToList().IndexOf(aBars);
                    double aWidth = aSlot * 0.7 / aShare;
                    for (int aIndex = 0; aIndex < aSeriesPoints.Count; aIndex++)
                    {
                        CategoricalDataPoint aPoint = aSeriesPoints[aIndex];
                        double aLeft = aPlot.Left + aSlot * (aIndex + 0.15) + aWidth * aPlace;
                        double aTop = aToY(aPoint.Value ?? aMinimum);
                        double aBase = aToY(Math.Max(aMinimum, 0));
                        theDrawingContext.DrawRectangle(aBrush, null, new Rect(aLeft, Math.Min(aTop, aBase), aWidth, Math.Abs(aBase - aTop)));
                        // This stub draws a point's Label whenever it is set; in Telerik, a series
                        // shows labels only when its ShowLabels is true.
                        if (aPoint.Label != null)
                        {
                            DrawText(theDrawingContext, aPoint.Label.ToString(), new Point(aLeft + aWidth / 2, aTop), 0.5, 1);
                        }
                    }
                }
                else
                {
                    // Every series that is not a BarSeries is filled here as a smooth area, while
                    // Telerik draws each series type its own way: a LineSeries as a line without
                    // fill, and an AreaSeries with straight segments between its points.
                    DrawArea(theDrawingContext, aSeriesPoints.Select((thePoint, theIndex) => new Point(aPlot.Left + aSlot * (theIndex + 0.5), aToY(thePoint.Value ?? aMinimum))).ToList(), aToY(aMinimum), aBrush);
                }
            }

            if (aCategoryAxis.ShowLabels)
            {
                IList<CategoricalDataPoint> aLongest = aPoints.First(thePoints => thePoints.Count == aCount);
                for (int aIndex = 0; aIndex < aCount; aIndex++)
                {
                    DrawText(theDrawingContext, Convert.ToString(aLongest[aIndex].Category, CultureInfo.CurrentCulture), new Point(aPlot.Left + aSlot * (aIndex + 0.5), aPlot.Bottom + 2), 0.5, 0);
                }
            }
        }

        /// <summary>
        /// The step of 1, 2 or 5 times a power of ten nearest above the raw step.
        /// </summary>
        private static double NiceStep(double theRawStep)
        {
            if (theRawStep <= 0 || double.IsNaN(theRawStep))
            {
                return 1;
            }
            double aPower = Math.Pow(10, Math.Floor(Math.Log10(theRawStep)));
            double aFraction = theRawStep / aPower;
            return aPower * (aFraction <= 1 ? 1 : aFraction <= 2 ? 2 : aFraction <= 5 ? 5 : 10);
        }

        /// <summary>
        /// Fills the area under a smooth curve through the points, down to the base line.
        /// </summary>
        private static void DrawArea(DrawingContext theDrawingContext, List<Point> thePoints, double theBase, Brush theBrush)
        {
            if (thePoints.Count == 0)
            {
                return;
            }
            StreamGeometry aGeometry = new StreamGeometry();
            using (StreamGeometryContext aContext = aGeometry.Open())
            {
                aContext.BeginFigure(new Point(thePoints[0].X, theBase), true, true);
                aContext.LineTo(thePoints[0], true, false);
                for (int aIndex = 0; aIndex + 1 < thePoints.Count; aIndex++)
                {
                    // Catmull-Rom spline through the points, as Bezier segments.
                    Point aBefore = thePoints[Math.Max(0, aIndex - 1)];
                    Point aFrom = thePoints[aIndex];
                    Point aTo = thePoints[aIndex + 1];
                    Point aAfter = thePoints[Math.Min(thePoints.Count - 1, aIndex + 2)];
                    aContext.BezierTo(aFrom + (aTo - aBefore) / 6, aTo - (aAfter - aFrom) / 6, aTo, true, false);
                }
                aContext.LineTo(new Point(thePoints[thePoints.Count - 1].X, theBase), true, false);
            }
            Brush aFill = theBrush.Clone();
            aFill.Opacity = 0.5;
            theDrawingContext.DrawGeometry(aFill, new Pen(theBrush, 1), aGeometry);
        }

        /// <summary>
        /// Draws the text with the given point at the fractions of its width and height.
        /// </summary>
        private void DrawText(DrawingContext theDrawingContext, string theText, Point thePoint, double theAlignX, double theAlignY)
        {
            FormattedText aText = new FormattedText(theText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), 10, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            theDrawingContext.DrawText(aText, new Point(thePoint.X - aText.Width * theAlignX, thePoint.Y - aText.Height * theAlignY));
        }
    }
}
