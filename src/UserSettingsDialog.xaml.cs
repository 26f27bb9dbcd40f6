/*
 * Lets the user edit the settings held in UserSettings.Current: resource names, translation
 * engine, Bing and Google credentials, and proxy details. The user's password is stored in
 * Md5Password, encrypted under a fixed string, and it serves as the key for the translation
 * credentials and the proxy password. On load the dialog reloads the settings and fills the
 * fields, but the translation boxes stay locked and show stored ciphertext. BntVldClick unlocks
 * and decrypts them; BntEncryClick or BntOkClick re-encrypts them. OK validates every tab, writes
 * the settings back, saves and closes. Reset clears the credentials and marks the next validation
 * as setting a new password.
 */
namespace WindowsPhoneCommands {
    using System;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Microsoft.VisualStudio.PlatformUI;

    public partial class UserSettingsDialog : DialogWindow {
        /// <summary>
        /// The Loaded event can fire more than once, so this flag limits the reload and field fill
        /// to the first time and keeps later firings from overwriting edits.
        /// </summary>
        private bool _loaded;

        public UserSettingsDialog() {
            InitializeComponent();
            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();
            Loaded += UserSettingsDialog_Loaded;
        }

        private void UserSettingsDialog_Loaded(object sender, RoutedEventArgs e) {
            if (!_loaded) {
                Title = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.XTitDialogUserSettings;
                // Reloading first drops any unsaved in-memory changes left in
                // UserSettings.Current, so the fields show persisted values.
                UserSettings.ReLoad();
                ReadSettings();
            }

            _loaded = true;
        }

        private void ReadSettings() {
            TxtFolderLng.Text = UserSettings.Current.FolderLanguages;
            TxtResxNeutral.Text = UserSettings.Current.NeutralResource;
            TxtClassHelper.Text = UserSettings.Current.XamlClassHelper;
            // Both options are cleared and then exactly one is set. An engine other than Google or
            // Bing throws, and the dialog fails to load.
            OptGoogle.IsChecked = false;
            OptBing.IsChecked = false;
            switch (UserSettings.Current.EngineTranslate) {
                case EngineTranslate.Google:
                    OptGoogle.IsChecked = true;
                    break;
                case EngineTranslate.Bing:
                    OptBing.IsChecked = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            ChkPromptPwd.IsChecked = UserSettings.Current.PromptPwd;
            // Starting state: validation is available, and encryption stays off until a password
            // has been checked.
            BntVld.IsEnabled = true;
            BntEncry.IsEnabled = false;
            BntReset.IsEnabled = true;
            BoxGoogle.IsEnabled = false;
            // These fields receive the stored ciphertext as is; they are decrypted only after
            // BntVldClick accepts the password.
            TxtGoogleUrl.Text = UserSettings.Current.UrlGoogle;
            TxtGoogleFindField.Text = UserSettings.Current.FindjsonGoogle;
            BoxBing.IsEnabled = false;
            TxtBingClientId.Text = UserSettings.Current.BingClientId;
            TxtBingSecret.Text = UserSettings.Current.BingSecretCode;
            // An empty proxy address means default credentials. For example, "" checks the box,
            // and the four proxy fields are then disabled below.
            ChkDefaultCred.IsChecked = string.IsNullOrEmpty(UserSettings.Current.ProxyAddressAndPort);
            TxtServerPort.Text = UserSettings.Current.ProxyAddressAndPort;
            TxtDomain.Text = UserSettings.Current.ProxyUserDomain;
            TxtUser.Text = UserSettings.Current.ProxyUserName;
            // The inner call recovers the user's password from Md5Password with the fixed string,
            // and the outer call uses it as the key for the proxy password.
            TxtPwdProxy.Password = EncryptDecryptMd5.DecryptString(UserSettings.Current.ProxyPassword, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
            TxtServerPort.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtDomain.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtUser.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtPwdProxy.IsEnabled = ChkDefaultCred.IsChecked != true;
            BntTestConn.IsEnabled = true;
        }

        private void BntOkClick(object sender, RoutedEventArgs e) {
            // Validates all tabs and shows the message on failure; nothing is written unless every
            // check passes.
            if (ValidateFields(-1, true)) {
                UserSettings.Current.FolderLanguages = TxtFolderLng.Text.Trim();
                UserSettings.Current.NeutralResource = TxtResxNeutral.Text.Trim();
                UserSettings.Current.XamlClassHelper = TxtClassHelper.Text.Trim();
                // Any state other than Bing checked is stored as Google.
                UserSettings.Current.EngineTranslate = OptBing.IsChecked == true ? EngineTranslate.Bing : EngineTranslate.Google;
                // An enabled BntEncry means the translation fields hold plain text decrypted by
                // validation, so it is encrypted before storing. Otherwise the fields already hold
                // ciphertext and are copied unchanged.
                if (BntEncry.IsEnabled) {
                    BntEncry.IsEnabled = false;
                    TxtBingClientId.Text = EncryptDecryptMd5.EncryptString(TxtBingClientId.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    TxtBingSecret.Text = EncryptDecryptMd5.EncryptString(TxtBingSecret.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    TxtGoogleUrl.Text = EncryptDecryptMd5.EncryptString(TxtGoogleUrl.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    TxtGoogleFindField.Text = EncryptDecryptMd5.EncryptString(TxtGoogleFindField.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                }
                UserSettings.Current.UrlGoogle = TxtGoogleUrl.Text;
                UserSettings.Current.FindjsonGoogle = TxtGoogleFindField.Text;
                UserSettings.Current.BingClientId = TxtBingClientId.Text;
                UserSettings.Current.BingSecretCode = TxtBingSecret.Text;
                UserSettings.Current.PromptPwd = ChkPromptPwd.IsChecked == true;
                // Default credentials clear all four proxy values, so the next load derives the
                // checkbox as checked from the empty address.
                if (ChkDefaultCred.IsChecked == true) {
                    UserSettings.Current.ProxyAddressAndPort = string.Empty;
                    UserSettings.Current.ProxyUserDomain = string.Empty;
                    UserSettings.Current.ProxyUserName = string.Empty;
                    UserSettings.Current.ProxyPassword = string.Empty;
                }
                else {
                    UserSettings.Current.ProxyAddressAndPort = TxtServerPort.Text;
                    UserSettings.Current.ProxyUserDomain = TxtDomain.Text;
                    UserSettings.Current.ProxyUserName = TxtUser.Text;
                    // Only the proxy password is encrypted; address, domain and user are stored as
                    // typed.
                    UserSettings.Current.ProxyPassword = EncryptDecryptMd5.EncryptString(TxtPwdProxy.Password, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                }
                // Save persists the in-memory changes; the button and box states are then put back
                // to the locked state before closing.
                UserSettings.Save();
                BoxBing.IsEnabled = false;
                BoxGoogle.IsEnabled = false;
                BntEncry.IsEnabled = false;
                BntVld.IsEnabled = true;
                Close();
            }
        }

        /// <summary>
        /// Marks a control as invalid by swapping its border for the theme error brush, keeping the
        /// previous brush in Tag and setting the tooltip; clearing restores the kept brush. It
        /// returns 1 for an error and 0 otherwise, so callers can sum the results.
        /// </summary>
        private static int Adorne(Control control, bool error, string tootip) {
            if (error) {
                SolidColorBrush brushError = VsTheming.GetColorError();
                // Skips when the border already holds the error brush, so Tag keeps the original
                // brush and not the error one.
                if (control.BorderBrush != brushError) {
                    control.Tag = control.BorderBrush;
                    control.BorderBrush = brushError;
                    control.ToolTip = tootip;
                }
            }
            else {
                // Restores only if a brush was kept. Tag stays set afterwards, so the test is
                // false on later clean calls.
                if (control.BorderBrush != control.Tag && control.Tag != null) {
                    control.BorderBrush = (Brush)control.Tag;
                    control.ToolTip = null;
                }
            }
            return error ? 1 : 0;
        }

        /// <summary>
        /// tab picks the group to check: 0 for names, 1 for translation credentials, 2 for proxy,
        /// and any negative value for all. For example, tab -1 with an empty neutral resource and
        /// an empty folder gives errors 2 and returns false, showing the message when showmsg is
        /// true.
        /// </summary>
        private bool ValidateFields(int tab, bool showmsg) {
            int errors = 0;

            // TAB 0
            if (tab == 0 || tab < 0) {
                errors += Adorne(TxtResxNeutral, string.IsNullOrEmpty(TxtResxNeutral.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                errors += Adorne(TxtFolderLng, string.IsNullOrEmpty(TxtFolderLng.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                errors += Adorne(TxtClassHelper, string.IsNullOrEmpty(TxtClassHelper.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
            }

            // TAB 1
            if (tab == 1 || tab < 0) {
                // Each credential pair is optional but all-or-nothing: if either field has text,
                // both are required.
                if (!string.IsNullOrEmpty(TxtBingClientId.Text.Trim()) || !string.IsNullOrEmpty(TxtBingSecret.Text.Trim())) {
                    errors += Adorne(TxtBingClientId, string.IsNullOrEmpty(TxtBingClientId.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                    errors += Adorne(TxtBingSecret, string.IsNullOrEmpty(TxtBingSecret.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                }
                if (!string.IsNullOrEmpty(TxtGoogleUrl.Text.Trim()) || !string.IsNullOrEmpty(TxtGoogleFindField.Text.Trim())) {
                    errors += Adorne(TxtGoogleUrl, string.IsNullOrEmpty(TxtGoogleUrl.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                    errors += Adorne(TxtGoogleFindField, string.IsNullOrEmpty(TxtGoogleFindField.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                }
            }

            // TAB 2
            if (tab == 2 || tab < 0) {
                // Proxy fields are required only when default credentials are off.
                if (ChkDefaultCred.IsChecked != true) {
                    errors += Adorne(TxtServerPort, string.IsNullOrEmpty(TxtServerPort.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                    errors += Adorne(TxtDomain, string.IsNullOrEmpty(TxtDomain.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                    errors += Adorne(TxtUser, string.IsNullOrEmpty(TxtUser.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                    // The password box exposes Password rather than Text.
                    errors += Adorne(TxtPwdProxy, string.IsNullOrEmpty(TxtPwdProxy.Password.Trim()), WindowsPhoneCommands.Resources.RequiredField);
                }
            }

            if (errors > 0 && showmsg) {
                MessageBox.Show(WindowsPhoneCommands.Resources.ErrCompleteFields, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return errors == 0;
        }

        /// <summary>
        /// Trims the name and forces the .resx extension: "Strings" becomes "Strings.resx" and
        /// "Strings." becomes "Strings.resx".
        /// </summary>
        private void TxtResxNeutralLostFocus(object sender, RoutedEventArgs e) {
            TxtResxNeutral.Text = TxtResxNeutral.Text.Trim();
            if (!TxtResxNeutral.Text.EndsWith(".resx")) {
                if (TxtResxNeutral.Text.EndsWith(".")) {
                    TxtResxNeutral.Text += "resx";
                }
                else {
                    TxtResxNeutral.Text += ".resx";
                }
            }
            ValidateFields(0, false);
        }

        private void TxtFolderLngLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(0, false);
        }

        private void TxtClassHelperLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(0, false);
        }

        private void ChkDefaultCredClick(object sender, RoutedEventArgs e) {

            // The proxy fields are enabled and validated only when the box is unchecked.
            TxtServerPort.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtDomain.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtUser.IsEnabled = ChkDefaultCred.IsChecked != true;
            TxtPwdProxy.IsEnabled = ChkDefaultCred.IsChecked != true;
            if (ChkDefaultCred.IsChecked != true) {
                ValidateFields(2, false);
            }
        }

        private void BntVldClick(object sender, RoutedEventArgs e) {
            // An empty password is rejected before any comparison or decryption.
            if (string.IsNullOrEmpty(TxtPwd.Password)) {
                MessageBox.Show(WindowsPhoneCommands.Resources.PwdEmpty, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtPwd.Focus();
            }
            else {
                // Tag "NEW" is set by BntResetClick. The typed password becomes the new one,
                // stored encrypted under the fixed string, and the credentials keyed to the old
                // password are dropped. All of this stays in memory until OK saves it.
                if (BntReset.Tag != null && BntReset.Tag.ToString() == "NEW") {
                    BntReset.Tag = null;
                    BntReset.IsEnabled = true;
                    UserSettings.Current.Md5Password = EncryptDecryptMd5.EncryptString(TxtPwd.Password, "ENCRYPTION-KEY-PLACEHOLDER");
                    UserSettings.Current.UrlGoogle = null;
                    UserSettings.Current.FindjsonGoogle = null;
                    UserSettings.Current.BingClientId = null;
                    UserSettings.Current.BingSecretCode = null;
                }

                // After a new password has been set, this check compares against the value just
                // stored and so passes.
                if (TxtPwd.Password != EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER")) {
                    MessageBox.Show(WindowsPhoneCommands.Resources.InvalidPwd, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    TxtPwd.Focus();
                }
                else {
                    // Unlocks the boxes and swaps the fields for decrypted plain text. Stored null
                    // values show as empty text, because DecryptString returns empty for null.
                    BntVld.IsEnabled = false;
                    BntEncry.IsEnabled = true;
                    BoxBing.IsEnabled = true;
                    TxtBingClientId.Text = EncryptDecryptMd5.DecryptString(UserSettings.Current.BingClientId, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    TxtBingSecret.Text = EncryptDecryptMd5.DecryptString(UserSettings.Current.BingSecretCode, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    BoxGoogle.IsEnabled = true;
                    TxtGoogleUrl.Text = EncryptDecryptMd5.DecryptString(UserSettings.Current.UrlGoogle, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                    TxtGoogleFindField.Text = EncryptDecryptMd5.DecryptString(UserSettings.Current.FindjsonGoogle, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
                }
            }
        }

        /// <summary>
        /// Nulls the four stored translation credentials in memory, empties their fields and
        /// returns to the locked state awaiting validation.
        /// </summary>
        private void Resetfieldstranslate() {
            UserSettings.Current.UrlGoogle = null;
            UserSettings.Current.FindjsonGoogle = null;
            UserSettings.Current.BingClientId = null;
            UserSettings.Current.BingSecretCode = null;
            BoxGoogle.IsEnabled = false;
            TxtGoogleUrl.Text = UserSettings.Current.UrlGoogle;
            TxtGoogleFindField.Text = UserSettings.Current.FindjsonGoogle;
            BoxBing.IsEnabled = false;
            TxtBingClientId.Text = UserSettings.Current.BingClientId;
            TxtBingSecret.Text = UserSettings.Current.BingSecretCode;
            BntVld.IsEnabled = true;
            BntEncry.IsEnabled = false;
        }

        private void TxtBingClientIdLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(1, false);
        }

        /// <summary>
        /// The secret is checked on every text change rather than on losing focus.
        /// </summary>
        private void TxtBingSecretTextChanged(object sender, TextChangedEventArgs e) {
            ValidateFields(1, false);
        }

        private void TxtGoogleUrlLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(1, false);
        }

        private void TxtGoogleFindFieldLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(1, false);
        }

        /// <summary>
        /// Encrypts the displayed plain values under the user's password, locks the boxes and
        /// clears TxtPwd, so unlocking again needs the password to be re-entered. Settings change
        /// only on OK, which then sees BntEncry disabled and copies the ciphertext unchanged.
        /// </summary>
        private void BntEncryClick(object sender, RoutedEventArgs e) {
            TxtBingClientId.Text = EncryptDecryptMd5.EncryptString(TxtBingClientId.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
            TxtBingSecret.Text = EncryptDecryptMd5.EncryptString(TxtBingSecret.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
            TxtGoogleUrl.Text = EncryptDecryptMd5.EncryptString(TxtGoogleUrl.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
            TxtGoogleFindField.Text = EncryptDecryptMd5.EncryptString(TxtGoogleFindField.Text, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
            BoxBing.IsEnabled = false;
            BoxGoogle.IsEnabled = false;
            BntEncry.IsEnabled = false;
            BntVld.IsEnabled = true;
            TxtPwd.Password = string.Empty;
            TxtPwd.Focus();
        }

        private void BntResetClick(object sender, RoutedEventArgs e) {
            // Answering No leaves everything as it was.
            MessageBoxResult r = MessageBox.Show(WindowsPhoneCommands.Resources.QResetPwd, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (r == MessageBoxResult.No)
                return;
            Resetfieldstranslate();
            // Refreshes error borders on all tabs without a message; the emptied translation
            // fields count as valid because neither pair has text.
            ValidateFields(-1, false);
            TxtPwd.Password = string.Empty;
            // Reset stays disabled until BntVldClick consumes this tag and stores a new password.
            BntReset.Tag = "NEW";
            BntReset.IsEnabled = false;
            TxtPwd.Focus();
        }

        private void TxtServerPortLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(2, false);
        }

        private void TxtDomainLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(2, false);
        }

        private void TxtUserLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(2, false);
        }

        private void TxtPwdProxyLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(2, false);
        }

        /// <summary>
        /// Tests the proxy as currently typed, not as saved, by requesting a fixed URL. The test
        /// succeeds only if the final response URI still starts with that URL, so a redirect
        /// elsewhere counts as failure. Any exception is shown as a message.
        /// </summary>
        private void BntTestConn_Click(object sender, RoutedEventArgs e) {
            try {
                var wr = (HttpWebRequest)WebRequest.Create("http://www.microsoft.com");
                WebProxy p;
                // Builds the proxy with local addresses bypassed, no bypass list, and explicit
                // credentials; the domain is included when TxtDomain has a value.
                if (ChkDefaultCred.IsChecked != true) {
                    if (TxtDomain.Text != null)
                        p = new WebProxy(TxtServerPort.Text, true, null, new System.Net.NetworkCredential(TxtUser.Text, TxtPwdProxy.Password, TxtDomain.Text)) {
                            UseDefaultCredentials = false
                        };
                    else
                        p = new WebProxy(TxtServerPort.Text, true, null, new System.Net.NetworkCredential(TxtUser.Text, TxtPwdProxy.Password)) {
                            UseDefaultCredentials = false
                        };
                }
                else {
                    // With default credentials, the proxy sends the current Windows credentials
                    // and has no address set.
                    p = new WebProxy {
                        UseDefaultCredentials = true
                    };
                }
                wr.Proxy = p;
                bool ok = false;
                string uri = string.Empty;
                // The using block disposes the response once its final URI has been read.
                using (var response = wr.GetResponse()) {
                    uri = response.ResponseUri.AbsoluteUri;
                    ok = uri.StartsWith("http://www.microsoft.com");
                }
                if (!ok) {
                    MessageBox.Show(string.Format(WindowsPhoneCommands.Resources.TestConnProxyNOk, "http://www.microsoft.com", uri), WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else {
                    MessageBox.Show(WindowsPhoneCommands.Resources.TestConnProxyOk, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
