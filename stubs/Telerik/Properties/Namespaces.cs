// Stand-in for Telerik UI for WPF, which no registry serves (see README): the namespaces that the
// app imports but takes no type from. A namespace exists only where a type is declared in it, so
// each holds an empty internal one.
namespace Telerik.Windows.Data
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Media.Imaging
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Themes
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.Chart
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.Charting
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.DataVisualization.Charting
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.FixedDocumentViewers.PrintUI
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.Gauge
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.Legend
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.TimeBar
{
    internal static class NamespaceDoc
    {
    }
}

namespace Telerik.Windows.Controls.TreeView
{
    internal static class NamespaceDoc
    {
    }
}
