// The WPF and Telerik namespaces that the linked Config.cs and Version.cs name in a using
// but take no type from. WPF cannot load here, so they are declared empty for those files.
namespace System.Windows.Controls { }
namespace System.Windows.Media.Animation { }
namespace Telerik.Windows.Data { }
namespace Telerik.Windows.Controls.GridView { }
