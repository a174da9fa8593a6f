/*
 * A simple message dialog. The constructor puts the title in the window header and the header and
 * detail text into two labels. The window closes on OK or when Escape is pressed, and any other
 * key is ignored.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class AutoSizeInfoWindow : RadWindow
    {
        public AutoSizeInfoWindow( string theTitle
                                 , string theHeader
                                 , string theDetail)
        {
            InitializeComponent();

            Header = theTitle;
            myHeaderLabel.Text = theHeader;
            myInfoLabel.Text = theDetail;
        }

        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            Close();
        }

        private void OnEscape(object theSender, KeyEventArgs theE)
        {
            if (theE.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
