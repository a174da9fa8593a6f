// Stand-in for Telerik UI for WPF, which no registry serves (see README): the controls that add
// nothing the app uses to their WPF base.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadTabItem : TabItem
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    public class RadButton : Button
    {
    }

    public class RadToolBar : ToolBar
    {
    }

    public class RadToolBarSeparator : Separator
    {
    }

    public class RadProgressBar : ProgressBar
    {
    }

    public class RadSlider : Slider
    {
    }

    public class RadCalendar : Calendar
    {
    }

    public class RadMenuItem : MenuItem
    {
    }
}
