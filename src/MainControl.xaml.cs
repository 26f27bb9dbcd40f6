/*
 * Runs the tool window's WPF panel. On the first load it themes and labels the controls, shows the
 * device status and the installed apps, and then polls the status every five seconds. The internal
 * methods let other code report build progress, switch the phone tools on or off and connect when
 * debugging starts. The button handlers connect or disconnect and open the deploy, settings and
 * app-settings dialogs. Each path that changes the connection, the allowed flag or the tree
 * selection ends in EnableTools, which recomputes the three tool buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Interaction logic for MainControl.xaml: device status, build progress and the apps
    /// deployed on the connected device.
    /// </summary>
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Package casts this window's package to WindowsPhoneCommandsPackage, so the control needs
        /// a window hosted by that package.
        /// </summary>
        private readonly WpcMainToolWindow _parentWindow;
        /// <summary>
        /// Guards the one-time setup in MainControlLoaded.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Whether the solution has phone projects. It is seeded from TotalPhoneProjects on the
        /// first load and replaced by UpdateMenu.
        /// </summary>
        private bool _allowedTools;

        /// <summary>
        /// Null until the first Loaded event creates it.
        /// </summary>
        public DispatcherTimer Timer { get; private set; }

        public WindowsPhoneCommandsPackage Package
        {
            get { return (WindowsPhoneCommandsPackage)_parentWindow.Package; }
        }

        public MainControl(WpcMainToolWindow parentWindow)
        {
            _parentWindow = parentWindow;
            InitializeComponent();
            Loaded += MainControlLoaded;
        }

        private void MainControlLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the tool window is shown or re-docked; the labels,
            // the first refresh and the timer are set up once.
            if (!_loaded)
            {
                Background = VsTheming.GetDialogBackground();
                Foreground = VsTheming.GetWindowText();
                TreeDevice.Background = Background;
                TreeDevice.Foreground = Foreground;
                BntDeploy.Content = WindowsPhoneCommands.Resources.XDeploy;
                BntDeploy.ToolTip = WindowsPhoneCommands.Resources.XDeployTooltip;
                // The dialog's title suffix ("- Settings") without its dash.
                BntSettings.Content = WindowsPhoneCommands.Resources.XTitDialogUserSettings.Trim('-', ' ');
                BntInspect.Content = WindowsPhoneCommands.Resources.AppSettings;
                BoxDevice.Header = WindowsPhoneCommands.Resources.DeviceInfo;
                BoxBuild.Header = WindowsPhoneCommands.Resources.Build;
                LblInstalledApp.Text = WindowsPhoneCommands.Resources.XInstalledApp;
                // This is set before ShowInfoEnvDevice, because its call to EnableTools reads the
                // flag.
                _allowedTools = Package.TotalPhoneProjects > 0;
                ShowInfoEnvDevice();
                LoadTreeViewDevice();

                // The tick only refreshes the device state; WpcMainToolWindow.Dispose stops it.
                Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                Timer.Tick += (s, args) => ShowInfoEnvDevice();
                Timer.Start();
            }
            // Set outside the if, so every later Loaded event skips the setup.
            _loaded = true;
        }

        /// <summary>
        /// Shows the package's connection text and, while connected, the device's info lines.
        /// </summary>
        internal void ShowInfoEnvDevice()
        {
            // The status text is shown in every state, but device info lines appear only while
            // connected; a null source clears the list.
            LblStatus.Text = Package.StatusConnect;
            LstDeviceInfo.ItemsSource = WPhoneDevice.IsConnected ? WPhoneDevice.GetDeviceInfo() : null;
            BntConnect.Content = WPhoneDevice.IsConnected ? WindowsPhoneCommands.Resources.XDisconnect : WindowsPhoneCommands.Resources.XConnect;
            EnableTools();
        }

        /// <summary>
        /// The phone tool buttons are enabled only while the solution has phone projects.
        /// </summary>
        internal void UpdateMenu(bool allowedTools)
        {
            _allowedTools = allowedTools;
            EnableTools();
        }

        /// <summary>
        /// Disconnect stays available while connected, so a connection can always be closed.
        /// </summary>
        private void EnableTools()
        {
            // Example: with no phone projects and a live connection, Connect (showing Disconnect)
            // is enabled while Deploy and Inspect are not.
            BntConnect.IsEnabled = _allowedTools || WPhoneDevice.IsConnected;
            BntDeploy.IsEnabled = _allowedTools && WPhoneDevice.IsConnected;
            // Inspect also needs a selected app, which is why TreeDeviceSelectedItemChanged calls
            // this again.
            BntInspect.IsEnabled = _allowedTools && WPhoneDevice.IsConnected && TreeDevice.SelectedItem != null;
        }

        internal void ResetBuild()
        {
            LblBuild.Text = string.Empty;
            // A maximum of 1 with a value of 0 shows an empty bar while avoiding a zero maximum.
            PrgBuild.Maximum = 1;
            PrgBuild.Value = 0;
        }

        internal void StartSolutionBuild()
        {
            ResetBuild();
            LblBuild.Text = WindowsPhoneCommands.Resources.StartingBuild;
        }

        internal void BuildSolutionStatus(string name, double currentPrj, int totPrj)
        {
            // Math.Max keeps the maximum at least 1 when zero projects are reported. For example,
            // currentPrj 2 of totPrj 4 fills half the bar.
            PrgBuild.Maximum = Math.Max(totPrj, 1);
            PrgBuild.Value = currentPrj;
            LblBuild.Text = WindowsPhoneCommands.Resources.BuildingName + " " + name;
        }

        internal void EndSolutionBuild(string msg)
        {
            // Fills the bar whatever count was last reported.
            PrgBuild.Value = PrgBuild.Maximum;
            LblBuild.Text = msg;
        }

        /// <summary>
        /// A phone project starts debugging: connects to the device unless already connected.
        /// </summary>
        internal void ConnectDebug()
        {
            // A failed connect is shown in a message box rather than thrown, so the status and the
            // tree below still refresh.
            if (!WPhoneDevice.IsConnected)
            {
                try
                {
                    WPhoneDevice.Connect();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(WPhoneDevice.ErroCodeDevice(ex.Message), WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            ShowInfoEnvDevice();
            LoadTreeViewDevice();
        }

        /// <summary>
        /// Lists the deployed apps installed on the connected device; each node's Tag is its
        /// WpDeployApplication.
        /// </summary>
        internal void LoadTreeViewDevice()
        {
            // Cleared first, so when the device is disconnected the tree is empty instead of
            // keeping stale apps.
            TreeDevice.Items.Clear();
            if (WPhoneDevice.IsConnected)
            {
                foreach (var app in WPhoneDevice.GetInstalledApps())
                {
                    TreeDevice.Items.Add(new TreeViewWithIcons()
                                             {
                                                 HeaderText = string.IsNullOrEmpty(app.RenameTitle) ? app.Title : app.RenameTitle,
                                                 Tag = app,
                                                 Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/ApplicationIconLoaded.jpg", UriKind.RelativeOrAbsolute)),
                                                 IconHeight = 16,
                                                 IconWidth = 16,
                                                 CheckedVisibled = false
                                             });
                }
            }
            EnableTools();
        }

        private void BntConnectClick(object sender, RoutedEventArgs e)
        {
            // The cursor is restored twice: in the catch, so the message box does not show the
            // wait cursor, and again at the end for the success path.
            var back = Cursor;
            Cursor = Cursors.Wait;
            // The state before the call chooses the wait text, just as it chooses the call below.
            LblStatus.Text = WPhoneDevice.IsConnected ? WindowsPhoneCommands.Resources.WaitDisconnecting : WindowsPhoneCommands.Resources.WaitConnecting;
            // Lets the wait text paint before the call blocks the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
            try
            {
                if (WPhoneDevice.IsConnected)
                {
                    WPhoneDevice.Disconnect();
                }
                else
                {
                    WPhoneDevice.Connect();
                }
            }
            catch (Exception ex)
            {
                Cursor = back;
                MessageBox.Show(WPhoneDevice.ErroCodeDevice(ex.Message), WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs after success or failure, so the labels and the tree match whatever state the
            // device is left in.
            ShowInfoEnvDevice();
            LoadTreeViewDevice();
            Cursor = back;
        }

        private void BntDeployClick(object sender, RoutedEventArgs e)
        {
            new XapDeployDialog { ParentWindow = this }.ShowModal();
        }

        private void BntSettingsClick(object sender, RoutedEventArgs e)
        {
            new UserSettingsDialog().ShowModal();
        }

        private void BntInspectClick(object sender, RoutedEventArgs e)
        {
            var node = TreeDevice.SelectedItem as TreeViewWithIcons;
            if (node == null) return;
            // Tag holds the WpDeployApplication set by LoadTreeViewDevice, and its Guid string
            // becomes the app id passed to the device.
            var app = (WpDeployApplication)node.Tag;
            var back = Cursor;
            Cursor = Cursors.Wait;
            Dictionary<string, object> settings;
            try
            {
                // A device error ends the handler with a message box and no dialog.
                settings = WPhoneDevice.GetAppSettings(new Guid(app.Guid));
            }
            catch (Exception ex)
            {
                Cursor = back;
                MessageBox.Show(WPhoneDevice.ErroCodeDevice(ex.Message), WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Cursor = back;
            // The node's shown name labels the root of the settings tree.
            new InspectAppSettingsDialog { RootNode = node.HeaderText, Settings = settings }.ShowModal();
        }

        private void TreeDeviceSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            EnableTools();
        }
    }
}
