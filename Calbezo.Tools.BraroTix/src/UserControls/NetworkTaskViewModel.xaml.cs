/*
 * Holds the display state of one network task for data binding: a status plus the colour, reason
 * text, reason visibility and checked flag derived from it. The two-argument SetStatus is where
 * these are recomputed and where PropertyChanged is raised for the four derived properties. The
 * constructor, the one-argument SetStatus and SetErrorStatus all go through it, while
 * SetDescription assigns the description directly.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
  internal class NetworkTaskViewModel : INotifyPropertyChanged
  {
    public NetworkTaskStatus Status { get; private set; }
    public string DescriptionText { get; set; }
    public SolidColorBrush StatusColor { get; private set; }
    public Visibility StatusReasonVisibility { get; private set; }
    public string StatusReason { get; private set; }
    public bool IsChecked { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged only when at least one handler is attached.
    /// </summary>
    private void NotifyPropertyChanged(string thePropertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(thePropertyName));
      }
    }

    public NetworkTaskViewModel()
    {
      DescriptionText = "";
      // None falls to the final else branch, so a new task starts white with an empty, hidden
      // reason.
      SetStatus(NetworkTaskStatus.None);
    }

    public void SetDescription(string theDescription)
    {
      // Assigns without raising PropertyChanged.
      DescriptionText = theDescription;
    }

    public void SetStatus(NetworkTaskStatus theStatus)
    {
      SetStatus(theStatus, "");
    }

    public void SetErrorStatus(string theErrorMsg)
    {
      SetStatus(NetworkTaskStatus.ERROR, theErrorMsg);
    }

    public void SetStatus(NetworkTaskStatus theStatus, string theErrorMsg)
    {
      Status = theStatus;
      // The reason is cleared and hidden first so that only the ERROR branch shows one. For
      // example, setting OK after an ERROR drops the old message.
      StatusReasonVisibility = Visibility.Hidden;
      StatusReason = "";
      if (Status == NetworkTaskStatus.OK)
      {
        StatusColor = new SolidColorBrush(GreenPalette.Palette.MouseOverColor);
        // IsChecked is only ever set to true here, and the other statuses leave its current value
        // unchanged.
        IsChecked = true;
      }
      else if (Status == NetworkTaskStatus.ERROR)
      {
        StatusReason = theErrorMsg;
        StatusReasonVisibility = Visibility.Visible;
        StatusColor = new SolidColorBrush(Colors.Red);
      }
      else if (Status == NetworkTaskStatus.SKIPPED)
      {
        StatusColor = new SolidColorBrush(Colors.LightGray);
      }
      else
      {
        StatusColor = new SolidColorBrush(Colors.White);
      }
      // Status itself is not announced, only these four derived properties.
      NotifyPropertyChanged("StatusReasonVisibility");
      NotifyPropertyChanged("StatusReason");
      NotifyPropertyChanged("StatusColor");
      NotifyPropertyChanged("IsChecked");
    }
  }
}
