/*
 * A Visual Studio tool window pane that hosts a PhoneProjectLocation control and exposes three
 * settable values: the owner project, the neutral resource name and the supported cultures.
 */
namespace WindowsPhoneCommands {
    using System;
    using System.Runtime.InteropServices;

    using Microsoft.VisualStudio.Shell;

    [Guid("26F9A8FD-1257-4A47-86BD-B88FB81742EC")]
    public class WpcLocationToolWindow : ToolWindowPane {
        private readonly System.Windows.FrameworkElement _control;
        private string _ownerProject;
        private string _neutralResource;
        private string[] _supportedCultures;

        public string OwnerProject { get => _ownerProject; set => _ownerProject = value; }

        public string NeutralResource { get => _neutralResource; set => _neutralResource = value; }

        public string[] SupportedCultures { get => _supportedCultures; set => _supportedCultures = value; }

        /// <summary>
        /// Passes no service provider to the base. The caption comes from resources, and the icon
        /// is image 1 of bitmap resource 301.
        /// </summary>
        public WpcLocationToolWindow()
            : base(null) {
            Caption = Resources.ToolWindowTitle;
            BitmapResourceID = 301;
            BitmapIndex = 1;
            // The control is created once, here, and given this pane; Content returns that same
            // instance every time.
            _control = new PhoneProjectLocation(this);
        }

        public override object Content {
            get {
                return _control;
            }
        }
    }
}
