// SKELETON (issue 6 fills it)
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WindowsPhoneCommands
{
    public partial class MainControl : UserControl
    {
        private readonly WpcMainToolWindow _parentWindow;

        public DispatcherTimer Timer { get; private set; }

        public MainControl(WpcMainToolWindow parentWindow)
        {
            _parentWindow = parentWindow;
            InitializeComponent();
        }

        internal void ShowInfoEnvDevice() { throw new NotImplementedException(); }
        internal void UpdateMenu(bool allowedTools) { throw new NotImplementedException(); }
        internal void ResetBuild() { throw new NotImplementedException(); }
        internal void StartSolutionBuild() { throw new NotImplementedException(); }
        internal void BuildSolutionStatus(string name, double currentPrj, int totPrj) { throw new NotImplementedException(); }
        internal void EndSolutionBuild(string msg) { throw new NotImplementedException(); }
        internal void ConnectDebug() { throw new NotImplementedException(); }
        internal void LoadTreeViewDevice() { throw new NotImplementedException(); }
    }
}
