/*
 * Runs startup as a chain of gates: static display settings and the config folder come first, then
 * the system node loads its configuration. Only a valid or newly accepted EULA, and a selected
 * interface that is among the available ones, let the status monitor and main window start. The
 * one SystemNode built here is passed to every dialog and window shown, and OnExit saves its
 * configuration again, also after a declined EULA or a missing interface. Each failed gate calls
 * Shutdown and returns, which still leads to OnExit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using Calbezo.Tools.BraroTix.UserControls;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix
{
    /// <summary>
    /// Start: settings and the Common statics, the local configuration, the EULA and the network
    /// interface when needed, the status monitor, then MainWindow. Closing MainWindow ends the
    /// application.
    /// </summary>
    public partial class App : Application
    {
        private SystemNode mySystemNode;

        protected override void OnStartup(StartupEventArgs theE)
        {
            base.OnStartup(theE);

            // Read by the cluster nodes' type initialisers, so it is set before any node is made.
            Properties["ChartResolution"] = 60;

            Common.ProductName = "Calbezo Tools BraroTix";
            Common.LogoPath = Classes.Resources.GetImageUri("Logo.png").AbsoluteUri;
            Common.LedOnImageName = "LedOn.png";
            Common.CheckBoxOnImageName = "CheckBoxOn.png";
            // The base ends in the file stem, so the 50 percent image, for example, is this URI
            // followed by "050.png", which gives ".../Progress/Progress050.png".
            string aProgressPath = Classes.Resources.GetImageUri("Progress/Progress").AbsoluteUri;
            Common.ProgressBar000 = aProgressPath + "000.png";
            Common.ProgressBar010 = aProgressPath + "010.png";
            Common.ProgressBar020 = aProgressPath + "020.png";
            Common.ProgressBar030 = aProgressPath + "030.png";
            Common.ProgressBar040 = aProgressPath + "040.png";
            Common.ProgressBar050 = aProgressPath + "050.png";
            Common.ProgressBar060 = aProgressPath + "060.png";
            Common.ProgressBar070 = aProgressPath + "070.png";
            Common.ProgressBar080 = aProgressPath + "080.png";
            Common.ProgressBar090 = aProgressPath + "090.png";
            Common.ProgressBar100 = aProgressPath + "100.png";
            Common.EulaPath = "Resources/LA_en.pdf";
            Common.EulaTextDictionary["en"] = new Dictionary<string, string>
            {
                { "SoftwareLicenseAgreementText", "Software license agreement" },
                { "SelectLanguageText", "Language:" },
                { "ReadNonTermsText", "Read the third-party terms" },
                { "AcceptBothTermsText", "I accept the license agreement and the third-party terms" },
                { "AcceptText", "Accept" },
                { "DeclineText", "Decline" },
                { "SelectedDeclineAgreementText", "You selected to decline the license agreement." },
                { "AgreeText", "I agree" },
                { "NotAgreeText", "I do not agree" },
                { "YesText", "Yes" },
                { "NoText", "No" },
                { "WantDeclineAgreementText", "Do you want to decline the license agreement and exit?" }
            };
            // Ends with a separator so that a file name can be appended directly; the folder sits
            // under the user's roaming application data and is named after the product.
            Common.ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Common.ProductName) + Path.DirectorySeparatorChar;
            // Does nothing when the folder already exists; it is created here so that it exists
            // before the SystemNode below reads or writes its configuration in it.
            Directory.CreateDirectory(Common.ConfigPath);

            // The settings file ships these unset. An unset level stays closed: null matches no
            // typed password, not even an empty one.
            Common.Level1Password = GetPassword(Settings.Default.Level1Password);
            Common.Level2Password = GetPassword(Settings.Default.Level2Password);
            Common.Level3Password = GetPassword(Settings.Default.Level3Password);
            Common.SupportFilePassword = GetPassword(Settings.Default.SupportFilePassword);

            mySystemNode = new SystemNode(Common.ConfigPath);
            mySystemNode.LoadConfig();

            if (!mySystemNode.IsValidEula)
            {
                var aEulaWindow = new EulaWindow(false);
                aEulaWindow.ShowDialog();
                if (!aEulaWindow.LicenseAccepted)
                {
                    // Shutdown only requests the end of the application and then returns, so the
                    // return is needed to keep the rest of startup, and the main window, from
                    // running.
                    Shutdown();
                    return;
                }
                // The acceptance date is stored and saved at once rather than only in OnExit.
                mySystemNode.SetEulaDate(DateTime.Now);
                mySystemNode.SaveConfig();
            }

            // The lambda reads SelectedLocalIP each time it is called, not when it is made, so the
            // second check below sees a selection the interface dialog has just changed.
            Predicate<NetworkInfo> aIsSelectedInterface = theInfo => theInfo.Address == mySystemNode.SelectedLocalIP;
            if (!mySystemNode.AvailableNetworkInterfaces.Exists(aIsSelectedInterface))
            {
                new NetworkInterfaceWindow(mySystemNode, false).ShowDialog();
                // The management API starts only on a local interface.
                if (!mySystemNode.AvailableNetworkInterfaces.Exists(aIsSelectedInterface))
                {
                    Shutdown();
                    return;
                }
            }

            // Reached only once both gates have passed; OnExit tests StatusMonitor.SystemNode to
            // tell whether this ran.
            StatusMonitor.Run(mySystemNode);

            MainWindow = new MainWindow(mySystemNode);
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs theE)
        {
            // The monitor did not run when the EULA was declined.
            if (StatusMonitor.SystemNode != null)
            {
                StatusMonitor.Stop();
            }
            // Runs on every exit, including one where startup stopped at a gate.
            LicenseManagement.Stop();
            // mySystemNode is set before either gate can call Shutdown, so it exists on each of
            // those exits.
            mySystemNode.SaveConfig();
            base.OnExit(theE);
        }

        /// <summary>
        /// Maps both null and "" to null, so an unset setting can never be matched.
        /// </summary>
        private static string GetPassword(string thePassword)
        {
            return string.IsNullOrEmpty(thePassword) ? null : thePassword;
        }
    }
}
