/*
 * Shows a license agreement as a PDF with localized captions, and records whether the user
 * accepted it. The constructor fills the language list, applies the English strings, sets which
 * buttons show from the read-only flag, and loads the PDF named by the shared Common.EulaPath. A
 * language change rewrites Common.EulaPath, reapplies the strings and reloads the PDF. Accept sets
 * LicenseAccepted and closes. Decline, and any other close of an editable window that was not
 * accepted, asks for confirmation through ConfirmWindow. Two overlays disable the main grid while
 * they are open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
  public partial class EulaWindow
  {
    /// <summary>
    /// Set true only in OnAccept, so it stays false after Decline, OK or any other close.
    /// </summary>
    internal bool LicenseAccepted;
    /// <summary>
    /// True once the user has confirmed declining, so OnPreviewClosed does not ask a second time
    /// when OnDecline calls Close.
    /// </summary>
    bool myConfirmDeclineShown;
    readonly bool myReadOnly;

    /// <summary>
    /// These strings are filled by SetLanguage from the current language's dictionary. The decline,
    /// want-decline, yes and no texts are later passed to ConfirmWindow.
    /// </summary>
    string mySelectedDeclineAgreementText;
    string myAgreeText;
    string myNotAgreeText;
    string myNotAcceptTermsText;
    string myWantDeclineAgreementText;
    string myYesText;
    string myNoText;

    public EulaWindow() : this(false) {}

    public EulaWindow(bool theReadOnly)
    {
      InitializeComponent();

      myReadNonTerms.Background = new SolidColorBrush( GreenPalette.Palette.LowColor );
      myNotices.Background = new SolidColorBrush( GreenPalette.Palette.LowColor );

      myReadOnly = theReadOnly;

      // Clearing first means the list holds only the entries added below.
      myLanguageComboBox.Items.Clear();

      SetLanguage( "en" );

      // The Tag is the language code used both as the dictionary key and in the PDF name; for
      // example, "fr" leads to "Resources/LA_fr.pdf".
      var item = new RadComboBoxItem { Content = "English", Tag = "en", IsSelected = true };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "简体中文", Tag = "zh" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "繁體中文", Tag = "zh_TW" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Čeątina", Tag = "cs" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Français", Tag = "fr" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "Deutsch", Tag = "de" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "Ελληνικά", Tag = "el" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Indonesia", Tag = "in" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "Italiano", Tag = "it" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "日本語", Tag = "ja" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "한국어", Tag = "ko" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Lietuviů", Tag = "lt" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Polski", Tag = "pl" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "Português", Tag = "pt" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Русский", Tag = "ru" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Slovenščina", Tag = "sl" };
      myLanguageComboBox.Items.Add( item );
      item = new RadComboBoxItem { Content = "Español", Tag = "es" };
      myLanguageComboBox.Items.Add( item );

      item = new RadComboBoxItem { Content = "Türkçe", Tag = "tr" };
      myLanguageComboBox.Items.Add( item );

      // Accept stays disabled until OnAcceptChecked sees the checkbox checked.
      myAcceptButton.IsEnabled = false;
      myNonTermsOverlay.Visibility = Visibility.Hidden;
      myNoticesOverlay.Visibility = Visibility.Hidden;
      myEulaGrid.IsEnabled = true;

      // Read-only mode offers only OK; editable mode shows the checkbox, Accept and Decline.
      if( theReadOnly )
      {
        myAcceptCheckBox.Visibility = Visibility.Hidden;
        myAcceptButton.Visibility = Visibility.Hidden;
        myOkButton.Visibility = Visibility.Visible;
        myDeclineButton.Visibility = Visibility.Hidden;
      }
      else
      {
        myAcceptCheckBox.Visibility = Visibility.Visible;
        myAcceptButton.Visibility = Visibility.Visible;
        myOkButton.Visibility = Visibility.Hidden;
        myDeclineButton.Visibility = Visibility.Visible;
      }

      // Common.EulaPath is assigned in OnLanguageChanged, so this loads whichever path was last
      // stored there, while the captions start in English.
      Stream fileStream = Application.GetResourceStream( new Uri( Common.EulaPath, UriKind.Relative ) ).Stream;
      myPdfViewer.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource( fileStream );
    }

    void OnLanguageChanged( object theSender,
                            SelectionChangedEventArgs theE )
    {
      // Every exception is swallowed. Because Common.EulaPath is assigned before the stream is
      // opened, a failed load still leaves the new path stored.
      try
      {
        string eulaPath = "Resources/";
        eulaPath += "LA_";

        if( myLanguageComboBox.SelectedItem == null  )
        {
          return;
        }

        var language = ((RadComboBoxItem)myLanguageComboBox.SelectedItem).Tag as string;

        if( language == null )
        {
          return;
        }

        // For example, the tag "zh_TW" gives "Resources/LA_zh_TW.pdf".
        Common.EulaPath = eulaPath + language + ".pdf";

        SetLanguage(language);

        Stream fileStream = Application.GetResourceStream( new Uri( Common.EulaPath, UriKind.Relative ) ).Stream;
        myPdfViewer.DocumentSource = new Telerik.Windows.Documents.Fixed.PdfDocumentSource( fileStream );
      }
      catch( Exception )
      {
      }
    }

    void SetLanguage( string theLanguage )
    {
      // If the dictionary is not loaded or the code is empty, this returns and the current
      // captions stay.
      if( Common.EulaTextDictionary == null || string.IsNullOrEmpty( theLanguage ) )
      {
        return;
      }

      // A missing language or key throws KeyNotFoundException, which is traced. Strings assigned
      // before the failing key use the new language; the rest keep their earlier values.
      try
      {
        Dictionary<string, string> eulaLanguageDictionary = Common.EulaTextDictionary[ theLanguage ];

        // The header and the text block get the same string, and that text later serves as the
        // first argument to ConfirmWindow.
        Header = eulaLanguageDictionary[ "SoftwareLicenseAgreementText" ];
        myLicenseAgreementText.Text = eulaLanguageDictionary[ "SoftwareLicenseAgreementText" ];

        mySelectLanguageText.Text = eulaLanguageDictionary[ "SelectLanguageText" ];

        myReadNonTerms.Content = eulaLanguageDictionary[ "ReadNonTermsText" ];

        myAcceptCheckBox.Content = eulaLanguageDictionary[ "AcceptBothTermsText" ];

        myAcceptButton.Content = eulaLanguageDictionary[ "AcceptText" ];
        myDeclineButton.Content = eulaLanguageDictionary[ "DeclineText" ];

        mySelectedDeclineAgreementText = eulaLanguageDictionary[ "SelectedDeclineAgreementText" ];

        myAgreeText = eulaLanguageDictionary[ "AgreeText" ];
        myNotAgreeText = eulaLanguageDictionary[ "NotAgreeText" ];

        myYesText = eulaLanguageDictionary[ "YesText" ];
        myNoText = eulaLanguageDictionary[ "NoText" ];

        myWantDeclineAgreementText = eulaLanguageDictionary[ "WantDeclineAgreementText" ];
      }
      catch( Exception ex )
      {
        Trace.WriteLine( "[EulaWindow::SetLanguage] - " + theLanguage + "\r\n" + ex );
      }
    }

    /// <summary>
    /// LicenseAccepted is set before Close so that OnPreviewClosed skips the decline prompt.
    /// </summary>
    void OnAccept( object theSender,
                   RoutedEventArgs theRoutedEventArgs )
    {
      LicenseAccepted = true;
      Close();
    }

    void OnOk( object theSender,
               RoutedEventArgs theRoutedEventArgs )
    {
      Close();
    }

    /// <summary>
    /// On a confirmed decline the flag is set before Close so the preview-close handler does not
    /// prompt again. If the user answers No, the window stays open.
    /// </summary>
    void OnDecline( object theSender,
                    RoutedEventArgs theRoutedEventArgs )
    {
      if( ShowConfirmDecline() )
      {
        myConfirmDeclineShown = true;
        Close();
      }
      else
      {
        myConfirmDeclineShown = false;
      }
    }

    /// <summary>
    /// This runs for every close path, including the title-bar close. It prompts only when the
    /// window is editable, not accepted and not already confirmed; answering No cancels the close.
    /// </summary>
    void OnPreviewClosed( object theSender,
                          WindowPreviewClosedEventArgs theE )
    {
      if( ( myConfirmDeclineShown == false ) &&
          ( myReadOnly == false ) &&
          ( LicenseAccepted == false ) )
      {
        if( ShowConfirmDecline() )
        {
          myConfirmDeclineShown = true;
        }
        else
        {
          myConfirmDeclineShown = false;
          theE.Cancel = true;
        }
      }
    }

    /// <summary>
    /// Opens a modal dialog owned by this window, blocking until it closes, then returns its
    /// IsConfirm result.
    /// </summary>
    bool ShowConfirmDecline()
    {
      var confirmWindow = new ConfirmWindow( (myLicenseAgreementText.Text) , mySelectedDeclineAgreementText, myWantDeclineAgreementText, myYesText, myNoText ) { Owner = this };
      confirmWindow.ShowDialog();

      return confirmWindow.IsConfirm;
    }

    void OnAcceptChecked( object sender,
                          RoutedEventArgs e )
    {
      // Accept is enabled exactly while the checkbox is checked.
      myAcceptButton.IsEnabled = (bool)myAcceptCheckBox.IsChecked;
    }

    void OnNonTerms( object theSender,
                     RoutedEventArgs theE )
    {
      // The main grid is disabled while an overlay is visible; the matching OK handler hides the
      // overlay and re-enables the grid.
      myEulaGrid.IsEnabled = false;
      myNonTermsOverlay.Visibility = Visibility.Visible;
    }

    void OnNonTermsOk( object theSender,
                       RoutedEventArgs theE )
    {
      myNonTermsOverlay.Visibility = Visibility.Hidden;
      myEulaGrid.IsEnabled = true;
    }

    void OnNotices( object theSender,
                    RoutedEventArgs theE )
    {
      myEulaGrid.IsEnabled = false;
      myNoticesOverlay.Visibility = Visibility.Visible;
    }

    void OnNoticesOk( object theSender,
                      RoutedEventArgs theE )
    {
      myNoticesOverlay.Visibility = Visibility.Hidden;
      myEulaGrid.IsEnabled = true;
    }
  }
}
