// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadTreeView and
// RadTreeViewItem on the WPF tree view.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A tree view whose selected item can be set, reporting its selection like a selector.
    /// </summary>
    public class RadTreeView : System.Windows.Controls.TreeView
    {
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// The selected item; setting null clears the selection.
        /// </summary>
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                TreeViewItem aItem = (value ?? base.SelectedItem) as TreeViewItem;
                if (aItem != null)
                {
                    aItem.IsSelected = value != null;
                }
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> theE)
        {
            base.OnSelectedItemChanged(theE);
            if (SelectionChanged != null)
            {
                object[] aRemoved = theE.OldValue == null ? new object[0] : new[] { theE.OldValue };
                object[] aAdded = theE.NewValue == null ? new object[0] : new[] { theE.NewValue };
                SelectionChanged(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, aRemoved, aAdded));
            }
        }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        /// <summary>
        /// The item that holds this one, or null at the top of the tree.
        /// </summary>
        public RadTreeViewItem ParentItem
        {
            get { return ItemsControlFromItemContainer(this) as RadTreeViewItem; }
        }

        /// <summary>
        /// The tree that holds this item.
        /// </summary>
        public RadTreeView ParentTreeView
        {
            get
            {
                DependencyObject aParent = this;
                while (aParent != null && !(aParent is RadTreeView))
                {
                    aParent = ItemsControlFromItemContainer(aParent);
                }
                return aParent as RadTreeView;
            }
        }

        /// <summary>
        /// Expands the items above this one and scrolls it into view.
        /// </summary>
        public void EnsureVisible()
        {
            for (RadTreeViewItem aParent = ParentItem; aParent != null; aParent = aParent.ParentItem)
            {
                aParent.IsExpanded = true;
            }
            BringIntoView();
        }
    }
}
