// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadWindow on a WPF Window.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A window with a header, an owner that may be any element, and a closing that can be
    /// cancelled or forbidden.
    /// </summary>
    public class RadWindow : Window
    {
        private ContentControl myOwner;
        private bool myIsClosedByCode;

        public RadWindow()
        {
            CanClose = true;
        }

        /// <summary>
        /// The text of the title bar.
        /// </summary>
        public object Header
        {
            get { return Title; }
            set { Title = Convert.ToString(value); }
        }

        /// <summary>
        /// When false the user cannot close the window; Close() still does.
        /// </summary>
        public bool CanClose { get; set; }

        /// <summary>
        /// The element the window belongs to; the window of that element becomes the real owner.
        /// </summary>
        public new ContentControl Owner
        {
            get { return myOwner; }
            set
            {
                myOwner = value;
                // WPF takes only a shown window as owner; the original takes any element.
                Window aWindow = value == null ? null : GetWindow(value);
                base.Owner = aWindow != null && aWindow.IsVisible ? aWindow : null;
            }
        }

        public event EventHandler<WindowPreviewClosedEventArgs> PreviewClosed;

        public new event EventHandler<WindowClosedEventArgs> Closed;

        public new void Close()
        {
            myIsClosedByCode = true;
            base.Close();
            myIsClosedByCode = false;
        }

        protected override void OnInitialized(EventArgs theE)
        {
            base.OnInitialized(theE);
            // Like the original, a window that sets no size takes the size of its content.
            SizeToContent = (double.IsNaN(Width) ? SizeToContent.Width : SizeToContent.Manual) | (double.IsNaN(Height) ? SizeToContent.Height : SizeToContent.Manual);
        }

        protected override void OnClosing(CancelEventArgs theE)
        {
            base.OnClosing(theE);
            WindowPreviewClosedEventArgs aArgs = new WindowPreviewClosedEventArgs();
            if (PreviewClosed != null)
            {
                PreviewClosed(this, aArgs);
            }
            theE.Cancel = theE.Cancel || aArgs.Cancel == true || (CanClose == false && myIsClosedByCode == false);
        }

        protected override void OnClosed(EventArgs theE)
        {
            base.OnClosed(theE);
            if (Closed != null)
            {
                Closed(this, new WindowClosedEventArgs());
            }
        }
    }

    /// <summary>
    /// Passed to PreviewClosed; Cancel set to true keeps the window open.
    /// </summary>
    public class WindowPreviewClosedEventArgs : EventArgs
    {
        public bool? Cancel { get; set; }
    }

    /// <summary>
    /// Passed to Closed.
    /// </summary>
    public class WindowClosedEventArgs : EventArgs
    {
    }
}
