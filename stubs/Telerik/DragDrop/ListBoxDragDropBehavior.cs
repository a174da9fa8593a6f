// Stand-in for Telerik UI for WPF, which no registry serves (see README): the behavior that moves
// dropped items between list boxes.
using System.Collections;
using System.Windows.Controls;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public class ListBoxDragDropBehavior
    {
        /// <summary>
        /// Moves the items from the source list's items source into the target's.
        /// </summary>
        public void Drop(ItemsControl theSource, ItemsControl theTarget, IList theItems)
        {
            IList aSourceItems = theSource.ItemsSource as IList ?? theSource.Items;
            IList aTargetItems = theTarget.ItemsSource as IList ?? theTarget.Items;
            foreach (object aItem in theItems)
            {
                aSourceItems.Remove(aItem);
                aTargetItems.Add(aItem);
            }
        }
    }
}
