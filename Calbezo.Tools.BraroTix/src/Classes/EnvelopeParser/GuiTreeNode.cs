/*
 * Declares GuiTreeNode as an empty class with no members.
 */
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.Classes.EnvelopeParser
{
    public class GuiTreeNode
    {
    }
}
