// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadNumericUpDown, a text
// box with up and down buttons (template in Themes/Generic.xaml).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A number between Minimum and Maximum, typed or stepped by one.
    /// </summary>
    public class RadNumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(double.MaxValue, OnRangeChanged));

        private TextBox myTextBox;

        static RadNumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(typeof(RadNumericUpDown)));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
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

        /// <summary>
        /// When true, values are rounded to whole numbers.
        /// </summary>
        public bool IsInteger { get; set; }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            myTextBox = GetTemplateChild("PART_TextBox") as TextBox;
            myTextBox.LostFocus += (theSender, theE) => ReadText();
            // Only Enter and loss of focus commit typed text in this stub, and the Up and Down
            // keys do nothing; Telerik's RadNumericUpDown also steps the value with those keys.
            myTextBox.KeyDown += (theSender, theE) => { if (theE.Key == Key.Enter) ReadText(); };
            ((ButtonBase)GetTemplateChild("PART_IncreaseButton")).Click += (theSender, theE) => Value = (Value ?? 0) + 1;
            ((ButtonBase)GetTemplateChild("PART_DecreaseButton")).Click += (theSender, theE) => Value = (Value ?? 0) - 1;
            ShowValue();
        }

        private void ReadText()
        {
            double aValue;
            if (double.TryParse(myTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out aValue))
            {
                Value = aValue;
            }
            else if (string.IsNullOrWhiteSpace(myTextBox.Text))
            {
                Value = null;
            }
            ShowValue();
        }

        private void ShowValue()
        {
            if (myTextBox != null)
            {
                myTextBox.Text = Value.HasValue ? Value.Value.ToString(IsInteger ? "0" : "0.##", CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        private static object CoerceValue(DependencyObject theObject, object theValue)
        {
            RadNumericUpDown aUpDown = (RadNumericUpDown)theObject;
            double? aValue = (double?)theValue;
            if (aValue.HasValue)
            {
                aValue = Math.Max(aUpDown.Minimum, Math.Min(aUpDown.Maximum, aUpDown.IsInteger ? Math.Round(aValue.Value) : aValue.Value));
            }
            return aValue;
        }

        private static void OnRangeChanged(DependencyObject theObject, DependencyPropertyChangedEventArgs theE)
        {
            theObject.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject theObject, DependencyPropertyChangedEventArgs theE)
        {
            RadNumericUpDown aUpDown = (RadNumericUpDown)theObject;
            aUpDown.ShowValue();
            if (aUpDown.ValueChanged != null)
            {
                aUpDown.ValueChanged(aUpDown, new RadRangeBaseValueChangedEventArgs((double?)theE.OldValue, (double?)theE.NewValue));
            }
        }
    }

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(double? theOldValue, double? theNewValue)
        {
            OldValue = theOldValue;
            NewValue = theNewValue;
        }

        public double? OldValue { get; private set; }

        public double? NewValue { get; private set; }
    }
}
