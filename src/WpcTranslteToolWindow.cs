/*
 * Hosts the ToolWindows.PhoneTranslateResx control as a Visual Studio tool window, built once in
 * the constructor with the pane passed in; Content returns that same instance, and the four
 * properties stay null until set.
 */
namespace WindowsPhoneCommands {
    using System.Runtime.InteropServices;

    using Microsoft.VisualStudio.Shell;

    [Guid("C4B7E2A9-61D8-4F3E-A05B-7D9E1C2F4A68")]
    public class WpcTranslteToolWindow : ToolWindowPane {
        private readonly System.Windows.FrameworkElement _control;

        public string OwnerProject { get; set; }

        public string NeutralResource { get; set; }

        public string[] SupportedCultures { get; set; }

        public string SelectedResource { get; set; }

        public WpcTranslteToolWindow()
            : base(null) {
            Caption = Resources.ToolWindowTitle;
            BitmapResourceID = 301;
            BitmapIndex = 1;
            _control = new ToolWindows.PhoneTranslateResx(this);
        }

        public override object Content {
            get {
                return _control;
            }
        }
    }
}
