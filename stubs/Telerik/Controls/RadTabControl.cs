// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadTabControl on a WPF
// TabControl.
using System;
using System.Collections;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A tab control whose SelectionChanged reports its own tabs only, not the selections of the
    /// controls inside them.
    /// </summary>
    public class RadTabControl : TabControl
    {
        public new event EventHandler<RadSelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs theE)
        {
            base.OnSelectionChanged(theE);
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new RadSelectionChangedEventArgs(theE.RemovedItems, theE.AddedItems));
            }
        }
    }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(IList theRemovedItems, IList theAddedItems)
            : base(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, theRemovedItems, theAddedItems)
        {
        }
    }
}
