// Stand-in for Telerik UI for WPF, which no registry serves (see README): the colours of the
// Green theme that the app reads.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class GreenPalette
    {
        /// <summary>
        /// The palette in use.
        /// </summary>
        public static readonly GreenPalette Palette = new GreenPalette();

        public Color MouseOverColor { get; } = Color.FromRgb(0x8C, 0xC6, 0x3F);

        public Color LowColor { get; } = Color.FromRgb(0xF1, 0xF8, 0xE8);
    }
}
