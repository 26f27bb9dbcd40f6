using System;
using System.Runtime.InteropServices;
using System.Windows;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// The Guid identifies this tool window type to the IDE; changing it makes the shell treat it
    /// as a different window, so saved layout and registration no longer match.
    /// </summary>
    [Guid("5438a6b4-4fab-4a32-8e22-7cf82f65e556")]
    public class WpcMainToolWindow : ToolWindowPane
    {
        private readonly FrameworkElement _control;

        public WpcMainToolWindow()
            : base(null)
        {
            Caption = Resources.ToolWindowTitle;

            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            // The control receives this pane so it can reach IDE services through
            // GetServiceHelper.
            _control = new MainControl(this);
        }


        public override object Content
        {
            get
            {
                return _control;
            }
        }

        /// <summary>
        /// Stops the control's timer before disposing, so the timer does not keep firing on a
        /// control whose window is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_control != null)
                if (((MainControl)_control).Timer != null)
                {
                    ((MainControl)_control).Timer.Stop();
                }
            base.Dispose(disposing);
        }

        #region "Task List"

        /// <summary>
        /// Every forwarding method casts to MainControl, so _control must always be a MainControl.
        /// </summary>
        internal void ShowInfoEnvDevice()
        {
            ((MainControl)_control).ShowInfoEnvDevice();
        }

        #endregion

        internal void UpdateMenu(bool allowedTools)
        {
            ((MainControl)_control).UpdateMenu(allowedTools);

        }

        internal void ResetBuild()
        {

            ((MainControl)_control).ResetBuild();
        }


        internal void StartSolutionBuild()
        {
            ((MainControl)_control).StartSolutionBuild();
        }

        internal void EndSolutionBuild(string msg)
        {
            ((MainControl)_control).EndSolutionBuild(msg);
        }

        internal void BuildSolutionStatus(string name, double currentPrj, int totPrj)
        {
            ((MainControl)_control).BuildSolutionStatus(name, currentPrj, totPrj);
        }

        internal void ConnectDebug()
        {
            ((MainControl)_control).ConnectDebug();
        }

        /// <summary>
        /// Exposes the protected GetService so the hosted control can request IDE services.
        /// </summary>
        internal object GetServiceHelper(Type serviceType)
        {
            return GetService(serviceType);
        }
    }
}
