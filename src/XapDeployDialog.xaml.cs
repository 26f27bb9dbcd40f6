/*
 * Lets the user pick a .xap file, read its metadata, and install or update it on the connected
 * device. Choosing a file, whether by browsing or typing, raises the text-changed handler. That
 * handler checks the file and the connection, loads _xap, fills the detail fields and enables the
 * deploy buttons; update is enabled only when the product GUID is already installed. Both deploy
 * handlers use _xap, refresh the app cache and ParentWindow's device tree, and end by clearing the
 * form with Clearxap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.Win32;
using Microsoft.SmartDevice.Connectivity;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Interaction logic for XapDeployDialog.xaml
    /// </summary>
    public partial class XapDeployDialog
    {
        /// <summary>
        /// Set by XapfilenameTextChanged on success and read by both deploy handlers, whose buttons
        /// are enabled only after it has been set.
        /// </summary>
        private XapFile _xap;

        /// <summary>
        /// Owner control whose device tree is reloaded after a deploy; it must be assigned before
        /// either deploy button is clicked.
        /// </summary>
        internal MainControl ParentWindow;

        #region ... DialogWindow ...

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clean up.
            ParentWindow = null;
            _xap = null;
        }


        #endregion

        /// <summary>
        /// Implements constructor
        /// </summary>
        public XapDeployDialog()
        {
            InitializeComponent();
            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();
        }

        /// <summary>
        /// Lets the user pick a xap file.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnBrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
                             {
                                 Filter = "Xap File (*.xap)|*.xap",
                                 CheckFileExists = true,
                                 Multiselect = false,
                                 ValidateNames = true,
                                 Title = "Select Xap file"
                             };

            // ShowDialog returns a nullable bool that is true only on OK. Setting Text raises
            // XapfilenameTextChanged, which does the actual loading.
            if (dialog.ShowDialog() == true)
            {
                Xapfilename.Text = dialog.FileName;
            }
        }

        // Reads the selected xap file and shows its details.
        private void XapfilenameTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            string xapfile = Xapfilename.Text.Trim();
            // Clearxap sets the text to empty, which raises this handler again; returning early on
            // empty text ends that re-entry.
            if (string.IsNullOrEmpty(xapfile)) return;

            if (!File.Exists(xapfile))
            {
                MessageBox.Show(WindowsPhoneCommands.Resources.FileNotExist, WindowsPhoneCommands.Resources.ToolWindowTitle);
                Clearxap();
                return;
            }

            if (!WPhoneDevice.IsConnected)
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneCommands.Resources.ConnectionLost,WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                _xap = new XapFile(xapfile);

                // The Guid constructor throws if the xap's product ID is not in GUID format; that
                // lands in the catch below, which clears the form.
                BntUpdDeploy.IsEnabled = WPhoneDevice.CurrentDevice.IsApplicationInstalled(new Guid(_xap.Guid));
                BntNewDeploy.IsEnabled = true;
                expanappdata.IsEnabled = true;

                ProductIdxap.Text = _xap.Guid;
                Titlexap.Text = _xap.Title;
                Versionxap.Text = _xap.Version;
                Authorxap.Text = _xap.Author;
                Genrexap.Text = _xap.Genre;
                expanappdata.IsExpanded = true;
            }
            catch (Exception ex)
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneCommands.Resources.LaunchError + ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BntNewDeployClick(object sender, RoutedEventArgs e)
        {
            if (!WPhoneDevice.IsConnected)
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneCommands.Resources.ConnectionLost,WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string xapfilename = Xapfilename.Text.Trim();
            // The previous cursor is restored on every path: in each catch and again after the
            // try.
            var back = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                RemoteApplication application;
                // Any installed copy is stopped and uninstalled first, so the install below puts a
                // fresh copy in its place.
                if (WPhoneDevice.CurrentDevice.IsApplicationInstalled(new Guid(_xap.Guid)))
                {
                    application = WPhoneDevice.CurrentDevice.GetApplication(new Guid(_xap.Guid));
                    application.TerminateRunningInstances();
                    application.Uninstall();
                }

                var bearTokenGuid = new Guid();
                WPhoneDevice.CurrentDevice.InstallApplication(new Guid(_xap.Guid), bearTokenGuid, _xap.Genre, _xap.Icon, xapfilename);
                // IsChecked is a nullable bool, so launching happens only when the box is
                // explicitly checked; the device is activated after the launch.
                if (Chklaunch.IsChecked != null && Chklaunch.IsChecked.Value)
                {
                    application = WPhoneDevice.CurrentDevice.GetApplication(new Guid(_xap.Guid));
                    application.Launch();
                    WPhoneDevice.CurrentDevice.Activate();
                }

                // Records the app in the cache and reloads the parent's device tree so the new
                // install is listed.
                EnvPhoneDevice.UpdateCacheApp(_xap.Title,_xap.Title, _xap.Guid);
                ParentWindow.LoadTreeViewDevice();
            }
            catch (OutOfMemoryException ex)
            {
                Cursor = back;
                MessageBox.Show(WindowsPhoneCommands.Resources.OutOfMemoryDevice + WPhoneDevice.ErroCodeDevice(ex.Message));
            }
            catch (Exception ex)
            {
                Cursor = back;
                MessageBox.Show(WindowsPhoneCommands.Resources.DeployError + WPhoneDevice.ErroCodeDevice(ex.Message), WindowsPhoneCommands.Resources.ToolWindowTitle);
            }
            // The form is cleared whether the deploy succeeded or failed, so another deploy
            // requires picking the file again.
            Clearxap();
            Cursor = back;
        }

        /// <summary>
        /// Launches the update button click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BntUpdDeployClick(object sender, RoutedEventArgs e)
        {
            if (!WPhoneDevice.IsConnected)
            {
                Clearxap();
                MessageBox.Show(WindowsPhoneCommands.Resources.ConnectionLost,WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string xapfilename = Xapfilename.Text.Trim();

            var back = Cursor;
            Cursor = Cursors.Wait;

            try
            {
                // Update replaces the package of the existing install in place, unlike a new
                // deploy, which uninstalls first.
                var application = WPhoneDevice.CurrentDevice.GetApplication(new Guid(_xap.Guid));
                application.TerminateRunningInstances();
                application.UpdateApplication(_xap.Genre, _xap.Icon, xapfilename);
                if (Chklaunch.IsChecked != null && Chklaunch.IsChecked.Value)
                {
                    application.Launch();
                    WPhoneDevice.CurrentDevice.Activate();
                }

                EnvPhoneDevice.UpdateCacheApp(_xap.Title,_xap.Title, _xap.Guid);
                ParentWindow.LoadTreeViewDevice();
            }
            catch (OutOfMemoryException ex)
            {
                Cursor = back;
                MessageBox.Show(WindowsPhoneCommands.Resources.OutOfMemoryDevice + WPhoneDevice.ErroCodeDevice(ex.Message));
            }
            catch (Exception ex)
            {
                Cursor = back;
                MessageBox.Show(WindowsPhoneCommands.Resources.DeployError + WPhoneDevice.ErroCodeDevice(ex.Message),WindowsPhoneCommands.Resources.ToolWindowTitle);
            }
            Clearxap();
            Cursor = back;
        }

        /// <summary>
        /// Opens Explorer on the folder returned by Common.FolderData; the wait cursor is shown
        /// only while the process starts.
        /// </summary>
        private void BntCacheClick(object sender, RoutedEventArgs e)
        {
            var back = Cursor;
            Cursor = Cursors.Wait;
            string folder = Common.FolderData();
            Process.Start("explorer.exe", folder);
            Cursor = back;
        }

        /// <summary>
        /// Resets the file box, collapses and disables the details, and disables both deploy
        /// buttons; _xap itself is left as it was.
        /// </summary>
        private void Clearxap()
        {
            Xapfilename.Text = string.Empty;
            expanappdata.IsExpanded = false;
            expanappdata.IsEnabled = false;
            BntNewDeploy.IsEnabled = BntUpdDeploy.IsEnabled = false;
        }
    }
}
