// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadAutoCompleteBox on an
// editable WPF ComboBox.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public enum AutoCompleteSelectionMode
    {
        Single
    }

    /// <summary>
    /// A text box that offers the items of ItemsSource beginning with the typed text.
    /// </summary>
    public class RadAutoCompleteBox : ComboBox
    {
        static RadAutoCompleteBox()
        {
            TextProperty.OverrideMetadata(typeof(RadAutoCompleteBox), new FrameworkPropertyMetadata(OnTextChanged));
        }

        public RadAutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
        }

        public AutoCompleteSelectionMode SelectionMode { get; set; }

        /// <summary>
        /// The suggestions. The box filters a view of its own, since boxes may share one list.
        /// </summary>
        public new IEnumerable ItemsSource
        {
            get { return base.ItemsSource; }
            set { base.ItemsSource = value is IList ? new ListCollectionView((IList)value) : value; }
        }

        /// <summary>
        /// The typed text.
        /// </summary>
        public string SearchText
        {
            get { return Text; }
            set { Text = value; }
        }

        public event EventHandler SearchTextChanged;

        private static void OnTextChanged(DependencyObject theObject, DependencyPropertyChangedEventArgs theE)
        {
            RadAutoCompleteBox aBox = (RadAutoCompleteBox)theObject;
            string aText = aBox.Text ?? string.Empty;
            aBox.Items.Filter = theItem => Convert.ToString(theItem).StartsWith(aText, StringComparison.OrdinalIgnoreCase);
            aBox.IsDropDownOpen = aBox.IsKeyboardFocusWithin && !aBox.Items.IsEmpty && !aBox.Items.Contains(aText);
            if (aBox.SearchTextChanged != null)
            {
                aBox.SearchTextChanged(aBox, EventArgs.Empty);
            }
        }
    }
}
