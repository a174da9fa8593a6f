// Stand-in for Telerik UI for WPF, which no registry serves (see README): RadContextMenu on a WPF
// ContextMenu.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadContextMenu : ContextMenu
    {
        /// <summary>
        /// The width of the icon column; the WPF menu sizes it itself, so it is only kept.
        /// </summary>
        public double IconColumnWidth { get; set; }

        /// <summary>
        /// Makes the menu the context menu of the element.
        /// </summary>
        public static void SetContextMenu(FrameworkElement theElement, RadContextMenu theMenu)
        {
            theElement.ContextMenu = theMenu;
        }
    }
}
