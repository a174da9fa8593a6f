using Telerik.Windows.Controls;

using System.Security.Principal;
using System.Windows;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    /// <summary>
    /// Declares no members and carries no data or behaviour of its own.
    /// </summary>
    public class Node
    {
    }
}
