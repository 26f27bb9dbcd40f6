/*
 * Hosts the manifest editor control as a Visual Studio tool window: the constructor builds the
 * control once, passing the pane itself, and Content returns that same instance on every call,
 * while the three string properties stay null until set.
 */
namespace WindowsPhoneCommands {
    using System.Runtime.InteropServices;

    using Microsoft.VisualStudio.Shell;

    [Guid("8E0F6D1B-3C52-4B7A-9D1E-2F6A4C8B5E31")]
    public class WmAppManifestToolWindow : ToolWindowPane {
        private readonly System.Windows.FrameworkElement _control;

        public string OwnerProject { get; set; }

        public string WmAppManifestFilePath { get; set; }

        public string AssemblyProject { get; set; }

        public WmAppManifestToolWindow()
            : base(null) {
            Caption = Resources.ToolWindowTitle;
            BitmapResourceID = 301;
            BitmapIndex = 1;
            _control = new EditorWmAppManifestControl(this);
        }

        public override object Content {
            get {
                return _control;
            }
        }
    }
}
