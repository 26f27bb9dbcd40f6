/*
 * Builds an informational dialog styled with the Visual Studio theme colors, fills its title and
 * texts from resources, and opens clicked links outside the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Interaction logic for BingTranslatorInfoDialog.xaml
    /// </summary>
    public partial class BingTranslatorInfoDialog
    {
        public BingTranslatorInfoDialog()
        {
            this.InitializeComponent();

            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();

            Title = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.BingTitDialog;

            // The fixed date goes through ToShortDateString, so it appears in the current
            // culture's short date format.
            this.Info.Text = String.Format(WindowsPhoneCommands.Resources.BingDescInfoDialog,
                    new DateTime(2012, 7, 19).ToShortDateString());
            this.UrlBingAzure.Text = WindowsPhoneCommands.Resources.BingUrlDialog;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the dialog from also navigating to the link itself.
            e.Handled = true;
        }
    }
}
