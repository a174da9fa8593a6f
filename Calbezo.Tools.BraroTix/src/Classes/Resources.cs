/*
 * Builds WPF images from files packed under the application's Images folder, found by pack URIs.
 * It can return the URI alone, an Image control fixed at 20×20 or shown at natural size, or the
 * picture re-encoded as PNG bytes.
 */
using System;
using System.IO;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.DataVisualization.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Chart;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Media.Imaging;
using Telerik.Windows.Controls.Charting;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class Resources
    {
        internal static Uri GetImageUri(string theName)
        {
            return new Uri("pack://application:,,,/Images/" + theName);
        }

        internal static Image GetImage20x20(string theName)
        {
            return new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + theName)),
                Width = 20,
                Height = 20
            };
        }

        internal static Image GetImage(string theName)
        {
            return new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + theName)),
                Stretch = Stretch.None
            };
        }

        internal static byte[] GetImageBytes(string theName)
        {
            Image theImage = new Image();
            theImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/" + theName));
            using (var theStream = new MemoryStream())
            {
                PngBitmapEncoder theEncoder = new PngBitmapEncoder();
                // The picture is re-encoded as a single PNG frame whatever format the packed file
                // has. The cast succeeds because Source was just set to a BitmapImage.
                theEncoder.Frames.Add(BitmapFrame.Create(theImage.Source as BitmapImage));
                theEncoder.Save(theStream);
                return theStream.ToArray();
            }
        }
    }
}
