// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadPieChart, drawn as
// plain slices.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ChartView;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A pie of the points of its series, each slice filled from the palette in turn.
    /// </summary>
    [ContentProperty("Series")]
    public class RadPieChart : Control
    {
        private readonly ObservableCollection<PieSeries> mySeries = new ObservableCollection<PieSeries>();

        public RadPieChart()
        {
            Palette = new ChartPalette();
            mySeries.CollectionChanged += (theSender, theE) =>
            {
                foreach (PieSeries aSeries in theE.NewItems ?? new PieSeries[0])
                {
                    aSeries.DataPoints.Changed += (theSeries, theArgs) => InvalidateVisual();
                }
                InvalidateVisual();
            };
        }

        public ChartPalette Palette { get; set; }

        public ObservableCollection<PieSeries> Series
        {
            get { return mySeries; }
        }

        protected override void OnRender(DrawingContext theDrawingContext)
        {
            base.OnRender(theDrawingContext);
            PieSeries aSeries = mySeries.FirstOrDefault();
            double aTotal = aSeries == null ? 0 : aSeries.DataPoints.Sum(thePoint => Math.Max(0, thePoint.Value));
            if (aTotal <= 0)
            {
                return;
            }
            Point aCentre = new Point(ActualWidth / 2, ActualHeight / 2);
            double aRadius = Math.Min(ActualWidth, ActualHeight) / 2;
            double aAngle = 0;
            for (int aIndex = 0; aIndex < aSeries.DataPoints.Count; aIndex++)
            {
                double aSweep = 360 * Math.Max(0, aSeries.DataPoints[aIndex].Value) / aTotal;
                PaletteEntry aEntry = Palette.GlobalEntries.Count == 0 ? new PaletteEntry(Brushes.Gray, null, null, null) : Palette.GlobalEntries[aIndex % Palette.GlobalEntries.Count];
                Pen aPen = aEntry.Stroke == null ? null : new Pen(aEntry.Stroke, 1);
                if (aSweep >= 360)
                {
                    theDrawingContext.DrawEllipse(aEntry.Fill, aPen, aCentre, aRadius, aRadius);
                }
                else if (aSweep > 0)
                {
                    StreamGeometry aSlice = new StreamGeometry();
                    using (StreamGeometryContext aContext = aSlice.Open())
                    {
                        aContext.BeginFigure(aCentre, true, true);
                        aContext.LineTo(OnCircle(aCentre, aRadius, aAngle), true, false);
                        aContext.ArcTo(OnCircle(aCentre, aRadius, aAngle + aSweep), new Size(aRadius, aRadius), 0, aSweep > 180, SweepDirection.Clockwise, true, false);
                    }
                    theDrawingContext.DrawGeometry(aEntry.Fill, aPen, aSlice);
                }
                aAngle += aSweep;
            }
        }

        private static Point OnCircle(Point theCentre, double theRadius, double theDegrees)
        {
            double aRadians = (theDegrees - 90) * Math.PI / 180;
            return new Point(theCentre.X + theRadius * Math.Cos(aRadians), theCentre.Y + theRadius * Math.Sin(aRadians));
        }
    }

    /// <summary>
    /// The fills of a chart's points, taken in turn.
    /// </summary>
    public class ChartPalette
    {
        private readonly Collection<PaletteEntry> myGlobalEntries = new Collection<PaletteEntry>();

        public Collection<PaletteEntry> GlobalEntries
        {
            get { return myGlobalEntries; }
        }
    }

    public class PaletteEntry
    {
        /// <summary>
        /// This stub keeps only the fill and the stroke and drops the additional fill and
        /// additional stroke, whereas Telerik's PaletteEntry exposes those two brushes as
        /// properties of their own.
        /// </summary>
        public PaletteEntry(Brush theFill, Brush theStroke, Brush theAdditionalFill, Brush theAdditionalStroke)
        {
            Fill = theFill;
            Stroke = theStroke;
        }

        public Brush Fill { get; private set; }

        public Brush Stroke { get; private set; }
    }
}
