// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadDataBar, drawn as a
// plain bar.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A bar from OriginValue to Value on a scale from Minimum to Maximum.
    /// </summary>
    public class RadDataBar : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RadDataBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RadDataBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RadDataBar),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty OriginValueProperty = DependencyProperty.Register("OriginValue", typeof(double), typeof(RadDataBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double OriginValue
        {
            get { return (double)GetValue(OriginValueProperty); }
            set { SetValue(OriginValueProperty, value); }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext theDrawingContext)
        {
            base.OnRender(theDrawingContext);
            if (Maximum <= Minimum)
            {
                return;
            }
            double aOrigin = ToX(OriginValue);
            double aValue = ToX(Value);
            theDrawingContext.DrawRectangle(Foreground, null, new Rect(Math.Min(aOrigin, aValue), 0, Math.Abs(aValue - aOrigin), ActualHeight));
        }

        private double ToX(double theValue)
        {
            return ActualWidth * (Math.Max(Minimum, Math.Min(Maximum, theValue)) - Minimum) / (Maximum - Minimum);
        }
    }
}
