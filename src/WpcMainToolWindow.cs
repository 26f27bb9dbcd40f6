/*
 * A Visual Studio tool window pane that builds a MainControl, giving it a reference back to the
 * pane, and shows that control as its content. The internal methods forward menu, build-progress,
 * debug and device-info calls unchanged to the control. On disposal, the control's timer is
 * stopped before the base pane is disposed.
 */
using System;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace WindowsPhoneCommands
{
    [Guid(GuidList.GuidToolWindowPersistanceString)]
    public class WpcMainToolWindow : ToolWindowPane
    {
        private readonly MainControl _control;

        public WpcMainToolWindow()
            : base(null)
        {
            Caption = Resources.ToolWindowTitle;

            // Picks the window icon by bitmap resource ID and image index within that strip.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;

            _control = new MainControl(this);
        }


        /// <summary>
        /// The shell hosts whatever this returns as the window's UI.
        /// </summary>
        public override object Content
        {
            get
            {
                return _control;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null checks let disposal continue when the control or its timer is absent.
            if (_control != null)
                if (_control.Timer != null)
                {
                    _control.Timer.Stop();
                }
            base.Dispose(disposing);
        }

        #region "Task List"

        internal void ShowInfoEnvDevice()
        {
            _control.ShowInfoEnvDevice();
        }

        #endregion

        internal void UpdateMenu(bool allowedTools)
        {
            _control.UpdateMenu(allowedTools);

        }

        internal void ResetBuild()
        {

            _control.ResetBuild();
        }


        internal void StartSolutionBuild()
        {
            _control.StartSolutionBuild();
        }

        internal void EndSolutionBuild(string msg)
        {
            _control.EndSolutionBuild(msg);
        }

        internal void BuildSolutionStatus(string name, double currentPrj, int totPrj)
        {
            _control.BuildSolutionStatus(name, currentPrj, totPrj);
        }

        internal void ConnectDebug()
        {
            _control.ConnectDebug();
        }

        /// <summary>
        /// GetService is protected on the pane, so this wrapper lets the control reach shell
        /// services through the pane.
        /// </summary>
        internal object GetServiceHelper(Type serviceType)
        {
            return GetService(serviceType);
        }
    }
}
