// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadDateTimePicker on a
// WPF DatePicker.
using System;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// What a RadDateTimePicker lets the user pick; this stand-in picks dates only.
    /// </summary>
    public enum InputMode
    {
        DatePicker
    }

    public class RadDateTimePicker : DatePicker
    {
        public InputMode InputMode { get; set; }

        /// <summary>
        /// The picked date, the same as SelectedDate.
        /// </summary>
        public DateTime? SelectedValue
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs theE)
        {
            base.OnSelectedDateChanged(theE);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, theE);
            }
        }
    }
}
