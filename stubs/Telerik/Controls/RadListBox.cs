// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadListBox on a WPF
// ListBox.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A list box whose items may be dragged to another RadListBox that has a drag-drop behavior.
    /// </summary>
    public class RadListBox : ListBox
    {
        public static readonly DependencyProperty DragDropBehaviorProperty =
            DependencyProperty.Register("DragDropBehavior", typeof(ListBoxDragDropBehavior), typeof(RadListBox));

        /// <summary>
        /// What a drop of items into this list does; without one, drops are refused.
        /// </summary>
        public ListBoxDragDropBehavior DragDropBehavior
        {
            get { return (ListBoxDragDropBehavior)GetValue(DragDropBehaviorProperty); }
            set { SetValue(DragDropBehaviorProperty, value); }
        }
    }
}
