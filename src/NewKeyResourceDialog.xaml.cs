/*
 * Collects a new resource key, value and comment in a themed dialog. Clicking OK validates both
 * required fields, then rejects a key that matches one already in Items, ignoring case; only after
 * both checks pass does it fill the public Key, Value and Comment fields and close. The caller
 * reads those fields after the dialog closes, and must set Items beforehand. Invalid fields are
 * marked by Adorne, which keeps each control's earlier border brush in its Tag so the brush can be
 * restored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.PlatformUI;

namespace WindowsPhoneCommands {
    /// <summary>
    /// Interaction logic for NewKeyResourceDialog.xaml
    /// </summary>
    public partial class NewKeyResourceDialog : DialogWindow {
        #region Propiedades públicas

        /// <summary>
        /// Key, Value and Comment stay unset unless OK passes validation and the duplicate check.
        /// </summary>
        public String Key;
        public string Value;
        public String Comment;
        /// <summary>
        /// Only ModelResxTranslateAll items take part in the duplicate check; other item types are
        /// skipped.
        /// </summary>
        public ItemCollection Items;

        #endregion Propiedades públicas

        #region Campos

        /// <summary>
        /// Loaded can fire more than once, so the title and focus are set only the first time.
        /// </summary>
        private Boolean _loaded;

        #endregion Campos

        #region Constructor

        public NewKeyResourceDialog() {
            InitializeComponent();
            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();
            Loaded += NewKeyResourceDialogLoaded;
        }

        #endregion Constructor

        #region SenderLoaded

        private void NewKeyResourceDialogLoaded(object sender, RoutedEventArgs e) {
            if (!_loaded) {
                Title = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.XTitleNewKey;
                TxtKey.Focus();
            }

            _loaded = true;
        }

        #endregion SenderLoaded

        #region Eventos públicos

        #region BntOkClick

        private void BntOkClick(object sender, RoutedEventArgs e) {
            if (!ValidateFields(true)) return;

            var keyexists = false;
            foreach (var item in Items) {
                var model = item as ModelResxTranslateAll;
                if (model != null) {
                    // Only the typed key is trimmed, and both sides are lowercased; an existing
                    // "Title" matches typed " title ".
                    if (model.Key.ToLower() == TxtKey.Text.Trim().ToLower()) {
                        keyexists = true;
                        break;
                    }
                }
            }

            if (keyexists) {
                MessageBox.Show(WindowsPhoneCommands.Resources.ErrKeyExists, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Key = TxtKey.Text.Trim();
            // Value is stored untrimmed, though validation requires it to be non-blank after
            // trimming.
            Value = TxtValue.Text;
            Comment = TxtComment.Text.Trim();

            Close();
        }

        #endregion BntOkClick

        #endregion Eventos públicos

        #region Methods

        #region Adorne

        /// <summary>
        /// Returns 1 on error and 0 otherwise, so callers can sum the results. The brush is saved
        /// only if the border is not already the error brush, so a repeated check keeps the
        /// original brush. It is restored only when Tag holds one.
        /// </summary>
        private static int Adorne(Control control, Boolean error, String tootip) {
            if (error) {
                var errorcolor = VsTheming.GetColorError();
                if (control.BorderBrush != errorcolor) {
                    control.Tag = control.BorderBrush;
                    control.BorderBrush = errorcolor;
                    control.ToolTip = tootip;
                }
            } else {
                if (control.BorderBrush != control.Tag) {
                    if (control.Tag != null) {
                        control.BorderBrush = (System.Windows.Media.Brush)control.Tag;
                        control.ToolTip = null;
                    }
                }
            }

            return error ? 1 : 0;
        }

        #endregion Adorne

        #region ValidateFields

        /// <summary>
        /// Both fields are checked before the result is returned, so both are marked at once. Only
        /// OK passes true; the focus-loss handlers update borders silently.
        /// </summary>
        private bool ValidateFields(Boolean showmsg) {
            var error = Adorne(TxtKey, String.IsNullOrEmpty(TxtKey.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);
            error += Adorne(TxtValue, String.IsNullOrEmpty(TxtValue.Text.Trim()), WindowsPhoneCommands.Resources.RequiredField);

            if (error > 0 && showmsg) {
                MessageBox.Show(WindowsPhoneCommands.Resources.ErrCompleteFields, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return error == 0;
        }

        #endregion ValidateFields

        private void TxtKeyLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(false);
        }

        private void TxtValueLostFocus(object sender, RoutedEventArgs e) {
            ValidateFields(false);
        }

        #endregion Methods
    }
}
