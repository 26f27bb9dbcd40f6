/*
 * Shows a password prompt in the Visual Studio theme colors, titled and focused on its first load;
 * the OK click copies the box's password into Key and then closes the window.
 */
using System;
using System.Windows;
using Microsoft.VisualStudio.PlatformUI;

namespace WindowsPhoneCommands {
    /// <summary>
    /// Interaction logic for PwdDialog.xaml
    /// </summary>
    public partial class PwdDialog : DialogWindow {
        /// <summary>
        /// The typed password; stays null when the dialog closes without OK.
        /// </summary>
        public String Key;

        private Boolean _loaded;

        public PwdDialog() {
            InitializeComponent();
            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();
            Loaded += PwdDialogLoaded;
        }

        /// <summary>
        /// The _loaded flag limits setting the title and focus to the first Loaded event, so any
        /// later Loaded event leaves both alone.
        /// </summary>
        private void PwdDialogLoaded(object sender, RoutedEventArgs e) {
            if (!_loaded) {
                Title = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.XTypePwd;
                TxtPwd.Focus();
            }

            _loaded = true;
        }

        private void BntOkClick(object sender, RoutedEventArgs e) {
            Key = TxtPwd.Password;
            Close();
        }
    }
}
