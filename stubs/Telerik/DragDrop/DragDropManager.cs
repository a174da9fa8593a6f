// Stand-in for Telerik UI for WPF, which no registry serves (see README): the drag-drop manager,
// on WPF's DragDrop.
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Setting AllowCapturedDrag true turns on an element's AllowDrop and hooks its mouse-down,
    /// mouse-move and drop handlers, while false unhooks them. Mouse-down stores the start point in
    /// one static field that all elements share. A move past the system drag distance with the left
    /// button held drags a RadListBox that has selected items, then raises DragDropCompleted on it.
    /// A drop on a different list box passes the source's selected items to the target's
    /// DragDropBehavior.
    /// </summary>
    public delegate void DragDropCompletedEventHandler(object sender, DragDropCompletedEventArgs e);

    /// <summary>
    /// Passed to the handlers when a drag that started at their element has ended.
    /// </summary>
    public class DragDropCompletedEventArgs : RoutedEventArgs
    {
        public DragDropCompletedEventArgs(RoutedEvent theEvent, object theSource)
            : base(theEvent, theSource)
        {
        }

        protected override void InvokeEventHandler(System.Delegate theHandler, object theTarget)
        {
            ((DragDropCompletedEventHandler)theHandler)(theTarget, this);
        }
    }

    /// <summary>
    /// Starts drags of the selected items of a RadListBox and drops them into another.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent(
            "DragDropCompleted", RoutingStrategy.Bubble, typeof(DragDropCompletedEventHandler), typeof(DragDropManager));

        public static readonly DependencyProperty AllowCapturedDragProperty = DependencyProperty.RegisterAttached(
            "AllowCapturedDrag", typeof(bool), typeof(DragDropManager), new PropertyMetadata(false, OnAllowCapturedDragChanged));

        private static Point myStart;

        public static void SetAllowCapturedDrag(DependencyObject theElement, bool theValue)
        {
            theElement.SetValue(AllowCapturedDragProperty, theValue);
        }

        public static void AddDragDropCompletedHandler(DependencyObject theElement, DragDropCompletedEventHandler theHandler, bool theHandledEventsToo)
        {
            ((UIElement)theElement).AddHandler(DragDropCompletedEvent, theHandler, theHandledEventsToo);
        }

        private static void OnAllowCapturedDragChanged(DependencyObject theElement, DependencyPropertyChangedEventArgs theE)
        {
            UIElement aElement = (UIElement)theElement;
            aElement.AllowDrop = (bool)theE.NewValue;
            if ((bool)theE.NewValue)
            {
                aElement.PreviewMouseLeftButtonDown += OnMouseDown;
                aElement.PreviewMouseMove += OnMouseMove;
                aElement.Drop += OnDrop;
            }
            else
            {
                aElement.PreviewMouseLeftButtonDown -= OnMouseDown;
                aElement.PreviewMouseMove -= OnMouseMove;
                aElement.Drop -= OnDrop;
            }
        }

        private static void OnMouseDown(object theSender, MouseButtonEventArgs theE)
        {
            myStart = theE.GetPosition(null);
        }

        private static void OnMouseMove(object theSender, MouseEventArgs theE)
        {
            RadListBox aSource = theSender as RadListBox;
            Vector aMoved = theE.GetPosition(null) - myStart;
            if (aSource == null || theE.LeftButton != MouseButtonState.Pressed || aSource.SelectedItems.Count == 0
                || (System.Math.Abs(aMoved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(aMoved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            DataObject aData = new DataObject(typeof(RadListBox), aSource);
            System.Windows.DragDrop.DoDragDrop(aSource, aData, DragDropEffects.Move);
            aSource.RaiseEvent(new DragDropCompletedEventArgs(DragDropCompletedEvent, aSource));
        }

        private static void OnDrop(object theSender, DragEventArgs theE)
        {
            RadListBox aSource = theE.Data.GetData(typeof(RadListBox)) as RadListBox;
            RadListBox aTarget = theSender as RadListBox;
            if (aSource == null || aTarget == null || aSource == aTarget || aTarget.DragDropBehavior == null)
            {
                theE.Effects = DragDropEffects.None;
                return;
            }
            aTarget.DragDropBehavior.Drop(aSource, aTarget, aSource.SelectedItems.Cast<object>().ToList());
            theE.Effects = DragDropEffects.Move;
            theE.Handled = true;
        }
    }
}
