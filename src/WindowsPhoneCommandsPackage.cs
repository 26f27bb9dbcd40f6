/*
 * Visual Studio package that adds Solution Explorer commands for editing a phone project's
 * manifest and for creating or translating .resx resources. It also listens to solution, build and
 * debugger events and forwards them to the main tool window. Initialize registers the commands and
 * subscribes the package to the solution, build manager and debugger, keeping cookies that Dispose
 * uses to unsubscribe. Per-project windows get instance ids computed from the project GUID's hash,
 * so CloseToolWindows can find and close them when their project closes. The event handlers share
 * the main pane reference, the project counters, a build progress counter and a connect flag; the
 * flag is set when a build starts and consumed by the next debugger mode change.
 */
using EnvDTE;
using EnvDTE80;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Process = System.Diagnostics.Process;
using Task = System.Threading.Tasks.Task;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// WindowsPhoneCommands package.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "2.0", IconResourceID = 400)]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.GuidWindowsPhoneCommandsPkgString)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution)]
    [ProvideToolWindow(typeof(WpcMainToolWindow),
        Orientation = ToolWindowOrientation.Left,
       Style = VsDockStyle.Tabbed)]
    [ProvideToolWindow(typeof(WmAppManifestToolWindow),
        Style = VsDockStyle.MDI, MultiInstances = true, Transient = true)]
    [ProvideToolWindow(typeof(WpcTranslteToolWindow),
        Style = VsDockStyle.MDI, MultiInstances = true, Transient = true)]
    [ProvideToolWindow(typeof(WpcLocationToolWindow),
        Style = VsDockStyle.MDI, MultiInstances = true, Transient = true)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\10.0")]
    public sealed class WindowsPhoneCommandsPackage : Package, IVsDebuggerEvents, IVsSolutionEvents, IVsUpdateSolutionEvents2, IVsUpdateSolutionEvents
    {
        /// <summary>
        /// Main tool window pane, set by ShowToolWindow or OnAfterOpenSolution; every event handler
        /// checks it for null before forwarding to the window.
        /// </summary>
        private ToolWindowPane _mainWindowpane;
        private IVsSolution2 _solution;
        /// <summary>
        /// Cookie returned by AdviseSolutionEvents; zero means the subscription never happened, and
        /// Dispose then skips unsubscribing.
        /// </summary>
        private uint _solutionEventsCookie;
        private IVsSolutionBuildManager2 _sbm;
        private uint _updateSolutionEventsCookie;
        private IVsDebugger _vsDebugger;
        private uint _debugEventsCookie;
        /// <summary>
        /// Number of projects whose configuration build has begun in the current solution build;
        /// reset to zero in UpdateSolution_Begin and incremented in UpdateProjectCfg_Begin.
        /// </summary>
        private double _currProject = 0;
        /// <summary>
        /// Name of the startup project captured at build start, left empty when the startup project
        /// is not a phone project.
        /// </summary>
        private string _projectNameStartup;
        /// <summary>
        /// One-shot flag: set in UpdateSolution_Begin when the startup project is a phone project
        /// and the main pane exists, cleared on a canceled build, and consumed by the next
        /// OnModeChange.
        /// </summary>
        private bool _tryConnect = false;

        /// <summary>
        /// Last debugger mode received by OnModeChange; StatusConnect reads it to build its status
        /// text.
        /// </summary>
        public DBGMODE DbgmodeNew = DBGMODE.DBGMODE_Design;

        /// <summary>
        /// Resolved from the global service provider once, when the package object is created, and
        /// used by the command handlers to read the Solution Explorer selection.
        /// </summary>
        public EnvDTE80.DTE2 EnvDte = GetGlobalService(typeof(SDTE)) as EnvDTE80.DTE2;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public WindowsPhoneCommandsPackage()
        {
            // Only traces construction; Visual Studio services are not requested here because the
            // package is not sited yet.
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
        }

        /// <summary>
        /// This function is called when the user clicks the menu item that shows the 
        /// tool window. See the Initialize method to see how the menu item is associated to 
        /// this function using the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void ShowToolWindow(object sender, EventArgs e)
        {
            // Get the instance number 0 of this tool window. This window is single instance so this instance
            // is actually the only one.
            // The last flag is set to true so that if the tool window does not exists it will be created.
            _mainWindowpane = this.FindToolWindow(typeof(WpcMainToolWindow), 0, true);
            // The pane is created on demand because the last argument of FindToolWindow is true; a
            // null pane or frame means creation failed.
            if ((_mainWindowpane == null) || (null == _mainWindowpane.Frame))
            {
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            }
            // Kept in _mainWindowpane so the solution, build and debugger handlers can forward to
            // the same window afterwards.
            var windowFrame = (IVsWindowFrame)_mainWindowpane.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        /// <summary>
        /// Finds instance id of tool window type T, creating it only when the lookup without
        /// creation returns null, then shows it. The same id always reaches the same instance,
        /// which lets per-project windows be reused. An existing window is shown without its frame
        /// being checked.
        /// </summary>
        public ToolWindowPane CreateWindow<T>(int id)
        {
            // A first lookup with create set to false avoids making a new instance when one with
            // this id is already open.
            var window = this.FindToolWindow(typeof(T), id, false);
            if (window == null)
            {
                window = this.FindToolWindow(typeof(T), id, true);
                if ((window == null) || (null == window.Frame))
                {
                    throw new NotSupportedException(Resources.CanNotCreateWindow);
                }
            }
            ShowWindow(window);
            return window;
        }

        /// <summary>
        /// Public wrapper around the protected GetService, so code holding the package can query
        /// its services.
        /// </summary>
        public object GetServiceHelper(Type type)
        {
            return base.GetService(type);
        }

        /// <summary>
        /// Brings the frame of the given pane to the front; a failing HRESULT from Show becomes an
        /// exception.
        /// </summary>
        public void ShowWindow(ToolWindowPane window)
        {
            var windowFrame = (IVsWindowFrame)window.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        /// <summary>
        /// Closes the pane's frame with a fixed set of close flags; a null pane is ignored so
        /// callers can pass a lookup result without checking it.
        /// </summary>
        public void CloseWindow(ToolWindowPane window)
        {
            if (window == null) return;
            var windowFrame = (IVsWindowFrame)window.Frame;
            const uint flags = 0x10100;
            ErrorHandler.ThrowOnFailure(windowFrame.CloseFrame(flags));
        }

        internal string StatusConnect
        {

            // The text combines the device connection state from WPhoneDevice with the debugger
            // mode stored in DbgmodeNew.
            get
            {
                // Enc and EncMask share one text, and any mode not listed falls through to
                // DebugError.
                switch (DbgmodeNew)
                {
                    case DBGMODE.DBGMODE_Break:
                        return WPhoneDevice.IsConnected ? Resources.Connected + " " + Resources.DebugBreak :
                        Resources.Disconnected + " " + Resources.DebugBreak;

                    case DBGMODE.DBGMODE_Run:
                        return WPhoneDevice.IsConnected ? Resources.Connected + " " + Resources.DebugRun :
                        Resources.Disconnected + " " + Resources.DebugRun;

                    case DBGMODE.DBGMODE_Enc:
                    case DBGMODE.DBGMODE_EncMask:
                        return WPhoneDevice.IsConnected ? Resources.Connected + " " + Resources.DebugEnc :
                        Resources.Disconnected + " " + Resources.DebugEnc;

                    case DBGMODE.DBGMODE_Design:
                        return WPhoneDevice.IsConnected ? Resources.Connected :
                        Resources.Disconnected;
                }
                return Resources.DebugError;
            }



        }

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
            // The base call must come first; GetService only answers once the package is sited and
            // initialized.
            base.Initialize();

            // Add our command handlers for menu(commands must exist in the .vsct file)
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // With no menu command service, no commands are registered, but the solution, build
            // and debugger subscriptions below still run.
            if (null != mcs)
            {
                // Create the command for the tool window
                var toolwndCommandID = new CommandID(GuidList.GuidWindowsPhoneCommandsCmdSet, 0x100);
                var menuToolWin = new MenuCommand(ShowToolWindow, toolwndCommandID);
                mcs.AddCommand(menuToolWin);

                // Create the command for the tool window
                var toolwndCommandIDEdit = new CommandID(GuidList.GuidWindowsPhoneCommandsCmdSet, 0x101);
                var menuToolWinEdit = new MenuCommand(ShowToolWindow, toolwndCommandIDEdit);
                mcs.AddCommand(menuToolWinEdit);

                //WmAppManifestWindow Item die Command After or Before query Status
                CommandID editManifestMenuCommandItemProjectId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandItemProjectCmdSet, 0x102);
                // From here on, each command exists twice, once in the item command set and once
                // in the project command set, and BeforeQueryStatus decides its visibility before
                // each display.
                OleMenuCommand editManifestMenuCommandItem = new OleMenuCommand(this.EditManifestMenuCommandItemExecuteQueryStatus, editManifestMenuCommandItemProjectId);
                mcs.AddCommand(editManifestMenuCommandItem);
                editManifestMenuCommandItem.BeforeQueryStatus += EditManifestMenuCommandItemBeforeQueryStatus;

                //WmAppManifestWindow Prj Command After or Before query Status
                CommandID editManifestMenuCommandPrjId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandProjectCmdSet, 0x102);
                OleMenuCommand editManifestMenuCommandPrj = new OleMenuCommand(this.EditManifestMenuCommandPrjExecuteQueryStatus, editManifestMenuCommandPrjId);
                mcs.AddCommand(editManifestMenuCommandPrj);
                editManifestMenuCommandPrj.BeforeQueryStatus += EditManifestMenuCommandPrjBeforeQueryStatus;

                //Create Resx item Command After or Before query Status
                CommandID createResxmMenuCommandItemId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandItemProjectCmdSet, 0x103);
                // All four 0x103 and 0x104 commands share one execute handler, which branches on
                // the command id alone, so the item and project versions of an id do the same
                // work.
                OleMenuCommand createResxmMenuCommandItem = new OleMenuCommand(this.CreateResxMenuCommandPrjExecuteQueryStatus, createResxmMenuCommandItemId);
                mcs.AddCommand(createResxmMenuCommandItem);
                createResxmMenuCommandItem.BeforeQueryStatus += CreateResxMenuCommandItemBeforeQueryStatus;

                //Create Resx prj Command After or Before query Status
                CommandID createResxmMenuCommandPrjId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandProjectCmdSet, 0x103);
                OleMenuCommand createResxmMenuCommandPrj = new OleMenuCommand(this.CreateResxMenuCommandPrjExecuteQueryStatus, createResxmMenuCommandPrjId);
                mcs.AddCommand(createResxmMenuCommandPrj);
                createResxmMenuCommandPrj.BeforeQueryStatus += CreateResxMenuCommandPrjBeforeQueryStatus;

                //Translate Resx item Command After or Before query Status
                CommandID translateResxmMenuCommandItemId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandItemProjectCmdSet, 0x104);
                OleMenuCommand translateResxmMenuCommandItem = new OleMenuCommand(this.CreateResxMenuCommandPrjExecuteQueryStatus, translateResxmMenuCommandItemId);
                mcs.AddCommand(translateResxmMenuCommandItem);
                translateResxmMenuCommandItem.BeforeQueryStatus += TranslateResxMenuCommandItemBeforeQueryStatus;

                //Translate Resx prj Command After or Before query Status
                CommandID translateResxmMenuCommandPrjId = new CommandID(GuidList.GuidDynamicMenuEditManifestCommandProjectCmdSet, 0x104);
                OleMenuCommand translateResxmMenuCommandPrj = new OleMenuCommand(this.CreateResxMenuCommandPrjExecuteQueryStatus, translateResxmMenuCommandPrjId);
                mcs.AddCommand(translateResxmMenuCommandPrj);
                translateResxmMenuCommandPrj.BeforeQueryStatus += TranslateResxMenuCommandPrjBeforeQueryStatus;

            }

            _solution = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution)) as IVsSolution2;
            if (null != _solution)
            {

                object o;
                _solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out o);



                // The package itself receives IVsSolutionEvents callbacks; the cookie is kept so
                // Dispose can unsubscribe.
                _solution.AdviseSolutionEvents(this, out _solutionEventsCookie);
            }
            _sbm = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SVsSolutionBuildManager)) as IVsSolutionBuildManager2;
            if (null != _sbm)
            {
                // Build events arrive through the package's IVsUpdateSolutionEvents
                // implementations, which drive the build progress shown in the main window.
                _sbm.AdviseUpdateSolutionEvents(this, out _updateSolutionEventsCookie);
            }
            _vsDebugger = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(IVsDebugger)) as IVsDebugger;
            if (null != _vsDebugger)
            {
                // Debugger mode changes reach OnModeChange, which stores the mode and may start
                // the pending device connection.
                _vsDebugger.AdviseDebuggerEvents(this, out _debugEventsCookie);
            }
        }
        // -----------------
        // Disposed
        //------------------
        protected override void Dispose(bool disposing)
        {
            // Each subscription is released only when both the service and a nonzero cookie exist,
            // then the service reference is dropped.
            if ((null != _solution) && (_solutionEventsCookie != 0))
            {
                _solution.UnadviseSolutionEvents(_solutionEventsCookie);
                _solution = null;
            }
            if ((null != _sbm) && (_updateSolutionEventsCookie != 0))
            {
                _sbm.UnadviseUpdateSolutionEvents(_updateSolutionEventsCookie);
                _sbm = null;
            }
            if ((null != _vsDebugger) && (_debugEventsCookie != 0))
            {
                _vsDebugger.UnadviseDebuggerEvents(_debugEventsCookie);
                _vsDebugger = null;
            }

            _mainWindowpane = null;

            // Subscriptions are released before the base class disposes the package and its tool
            // windows.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens or reuses the manifest editor window for the project and fills it with the owner
        /// name, the manifest path and the project's assembly version.
        /// </summary>
        private void LaunchEditManifest(Project project, string itempath)
        {

            var solution = GetService(typeof(SVsSolution)) as IVsSolution;
            var guid = EnvPhoneDevice.GetProjectGuid(solution, project);

            // The pane id is derived from the project GUID string hash minus the command id (0x102
            // is 258). For example, a hash of 1000 gives id 742 and a hash of -1000 gives id 1258.
            // CloseToolWindows uses the same formula, so any change here must also be made there,
            // or the window will not be found when its project closes.
            var editManifest = (WmAppManifestToolWindow)CreateWindow<WmAppManifestToolWindow>(Math.Abs(guid.ToString().GetHashCode() - 0x102));
            editManifest.OwnerProject = project.Name;
            editManifest.WmAppManifestFilePath = itempath;
            // A wildcard version is trimmed before display: "1.0.*" becomes "1.0". A value that
            // ends in "*" without a preceding dot is left as it is.
            var valueasembly = project.Properties.Item("AssemblyVersion").Value.ToString();
            if (valueasembly.EndsWith("*"))
            {
                valueasembly = valueasembly.Replace(".*", "");
            }
            editManifest.AssemblyProject = valueasembly;
            // CreateWindow has already shown the window; this second call runs after the
            // properties are set.
            ShowWindow(editManifest);

        }

        /// <summary>
        /// Execute handler for the manifest command on a single selected item; the project comes
        /// from EnvPhoneDevice and the manifest path from the selected item.
        /// </summary>
        private void EditManifestMenuCommandItemExecuteQueryStatus(object sender, EventArgs e)
        {
            var project = EnvPhoneDevice.GetCurrentProject(EnvDte);
            var uiHierarchy = EnvDte.ToolWindows.SolutionExplorer;
            var arr = (uiHierarchy.SelectedItems as Array);
            // Nothing happens unless exactly one Solution Explorer item is selected.
            if (arr == null || arr.Length != 1)
                return;
            // Get items in array
            var stringPath = string.Empty;
            // Only selections whose object is a ProjectItem supply a path; if the selection is
            // something else, stringPath stays empty and is passed on empty.
            foreach (var projectItem in arr.Cast<UIHierarchyItem>().Select(hierarchyItem => hierarchyItem.Object).OfType<ProjectItem>())
            {
                stringPath = projectItem.Properties.Item("FullPath").Value.ToString();
            }
            LaunchEditManifest(project, stringPath);
        }

        /// <summary>
        /// Shows the item command only for a single selected item named wmappmanifest.xml, compared
        /// case-insensitively, inside a phone project.
        /// </summary>
        private void EditManifestMenuCommandItemBeforeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            // A multiple or empty selection hides the command before any COM selection query is
            // made.
            if (EnvDte.SelectedItems.Count != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            IntPtr ppHier;
            uint pitemid;
            IVsMultiItemSelect ppMIS;
            IntPtr ppSC;

            var monitorSel = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));
            // GetCurrentSelection hands back raw COM pointers for the hierarchy and selection
            // container; they are wrapped or released right away so no reference is kept.
            monitorSel.GetCurrentSelection(out ppHier, out pitemid, out ppMIS, out ppSC);
            var selectedHierarchy = Marshal.GetTypedObjectForIUnknown(ppHier, typeof(IVsHierarchy)) as IVsHierarchy;
            Marshal.Release(ppHier);
            if (ppSC != IntPtr.Zero) Marshal.Release(ppSC);

            // When the selection has no hierarchy, Visible is not changed and keeps its previous
            // value.
            if (selectedHierarchy != null)
            {
                if (EnvPhoneDevice.IsPhoneProject(selectedHierarchy))
                {

                    object value;
                    selectedHierarchy.GetProperty(pitemid, (int)__VSHPROPID.VSHPROPID_Name, out value);
                    // ToLower makes the match ignore case, so "WMAppManifest.xml" also shows the
                    // command.
                    if (value != null && value.ToString().ToLower() == "wmappmanifest.xml")
                    {
                        menuCommand.Visible = true;
                    }
                    else
                    {
                        menuCommand.Visible = false;
                    }
                }
                else
                {
                    menuCommand.Visible = false;
                }
            }
        }

        /// <summary>
        /// Execute handler for the project-level manifest command; the manifest path is looked up
        /// from the project rather than from the selected item.
        /// </summary>
        private void EditManifestMenuCommandPrjExecuteQueryStatus(object sender, EventArgs e)
        {
            var project = EnvPhoneDevice.GetCurrentProject(EnvDte);
            var uiHierarchy = EnvDte.ToolWindows.SolutionExplorer;
            var arr = (uiHierarchy.SelectedItems as Array);
            if (arr == null || arr.Length != 1)
                return;
            var pathFileWmAppManifest = EnvPhoneDevice.GetPathFileManifest(project);
            LaunchEditManifest(project, pathFileWmAppManifest);
        }

        /// <summary>
        /// Shows the project command only when a single selection belongs to a phone project and
        /// EnvPhoneDevice finds a manifest item in the current project.
        /// </summary>
        private void EditManifestMenuCommandPrjBeforeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            if (EnvDte.SelectedItems.Count != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            IntPtr ppHier;
            uint pitemid;
            IVsMultiItemSelect ppMis;
            IntPtr ppSc;

            var monitorSel = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));
            monitorSel.GetCurrentSelection(out ppHier, out pitemid, out ppMis, out ppSc);
            var selectedHierarchy = Marshal.GetTypedObjectForIUnknown(ppHier, typeof(IVsHierarchy)) as IVsHierarchy;
            Marshal.Release(ppHier);
            if (ppSc != IntPtr.Zero) Marshal.Release(ppSc);

            if (selectedHierarchy != null)
            {
                if (EnvPhoneDevice.IsPhoneProject(selectedHierarchy))
                {
                    var currProject = EnvPhoneDevice.GetCurrentProject(EnvDte);
                    var prjitem = EnvPhoneDevice.GetProjectManifestWp(currProject);
                    // A phone project without a manifest item hides the command.
                    menuCommand.Visible = prjitem != null;
                }
                else
                {
                    menuCommand.Visible = false;
                }
            }
        }

        //-----------------------------------------------------
        //Avalible result .RESX or locReso.RESX con EnvPhoneDevice
        //Methods Query Status item or Prj
        //-----------------------------------------------------
        private void ResxMenuCommandPrjBeforeQueryStatus(object sender)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            var currProject = EnvPhoneDevice.GetCurrentProject(EnvDte);
            var uiHierarchy = EnvDte.ToolWindows.SolutionExplorer;
            // Unlike the item checks, the selection count comes from the Solution Explorer window,
            // not from DTE.SelectedItems.
            var arr = (uiHierarchy.SelectedItems as Array);
            if (arr == null || arr.Length != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            var solution = GetService(typeof(SVsSolution)) as IVsSolution;
            menuCommand.Visible = EnvPhoneDevice.IsPhoneProject(solution, currProject);


        }

        /// <summary>
        /// BeforeQueryStatus adapter for the project-level create command (0x103 in the project
        /// command set).
        /// </summary>
        private void CreateResxMenuCommandPrjBeforeQueryStatus(object sender, EventArgs e)
        {
            ResxMenuCommandPrjBeforeQueryStatus(sender);
        }

        /// <summary>
        /// BeforeQueryStatus adapter for the project-level translate command (0x104 in the project
        /// command set).
        /// </summary>
        private void TranslateResxMenuCommandPrjBeforeQueryStatus(object sender, EventArgs e)
        {
            TranslateResxPrjBeforeQueryStatus(sender);
        }

        /// <summary>
        /// Shows the project-level translate command for any single selection inside a C# or VB
        /// project; unlike the create command, it does not require a phone project.
        /// </summary>
        private void TranslateResxPrjBeforeQueryStatus(object sender)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            if (EnvDte.SelectedItems.Count != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            IntPtr ppHier;
            uint pitemid;
            IVsMultiItemSelect ppMis;
            IntPtr ppSc;

            var monitorSel = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));
            monitorSel.GetCurrentSelection(out ppHier, out pitemid, out ppMis, out ppSc);
            var selectedHierarchy = Marshal.GetTypedObjectForIUnknown(ppHier, typeof(IVsHierarchy)) as IVsHierarchy;
            Marshal.Release(ppHier);
            if (ppSc != IntPtr.Zero) Marshal.Release(ppSc);

            if (selectedHierarchy != null)
            {
                // Language alone decides here; the selected item's name is not checked.
                if (EnvPhoneDevice.IsCSharpProject(selectedHierarchy) || EnvPhoneDevice.IsVbProject(selectedHierarchy))
                {
                    menuCommand.Visible = true;
                }
                else
                {
                    menuCommand.Visible = false;
                }
            }
        }

        /// <summary>
        /// Avalible Item .RESX or locReso.RESX con EnvPhoneDevice
        /// </summary>
        /// <param name="sender"></param>
        private void ResxMenuItemBeforeQueryStatus(object sender)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            if (EnvDte.SelectedItems.Count != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            IntPtr ppHier;
            uint pitemid;
            IVsMultiItemSelect ppMis;
            IntPtr ppSc;

            var monitorSel = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));
            monitorSel.GetCurrentSelection(out ppHier, out pitemid, out ppMis, out ppSc);
            var selectedHierarchy = Marshal.GetTypedObjectForIUnknown(ppHier, typeof(IVsHierarchy)) as IVsHierarchy;
            Marshal.Release(ppHier);
            if (ppSc != IntPtr.Zero) Marshal.Release(ppSc);

            if (selectedHierarchy != null)
            {
                if (EnvPhoneDevice.IsPhoneProject(selectedHierarchy))
                {
                    object value;
                    selectedHierarchy.GetProperty(pitemid, (int)__VSHPROPID.VSHPROPID_Name, out value);
                    // A suffix test, so "AppResources.resx" and "AppResources.es-ES.RESX" both
                    // match.
                    if (value != null && value.ToString().ToLower().EndsWith(".resx"))
                    {
                        menuCommand.Visible = true;
                    }
                    else
                    {
                        menuCommand.Visible = false;
                    }
                }
                else
                {
                    menuCommand.Visible = false;
                }
            }
        }

        /// <summary>
        /// Shows the item translate command for a single ".resx" file in a C# or VB project,
        /// whether or not it is a phone project.
        /// </summary>
        private void TranslateResxMenuItemBeforeQueryStatus(object sender)
        {
            var menuCommand = sender as OleMenuCommand;
            if (menuCommand == null)
                return;
            if (EnvDte.SelectedItems.Count != 1)
            {
                menuCommand.Visible = false;
                return;
            }
            IntPtr ppHier;
            uint pitemid;
            IVsMultiItemSelect ppMis;
            IntPtr ppSc;

            var monitorSel = (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));
            monitorSel.GetCurrentSelection(out ppHier, out pitemid, out ppMis, out ppSc);
            var selectedHierarchy = Marshal.GetTypedObjectForIUnknown(ppHier, typeof(IVsHierarchy)) as IVsHierarchy;
            Marshal.Release(ppHier);
            if (ppSc != IntPtr.Zero) Marshal.Release(ppSc);

            if (selectedHierarchy != null)
            {
                if (EnvPhoneDevice.IsCSharpProject(selectedHierarchy) || EnvPhoneDevice.IsVbProject(selectedHierarchy))
                {
                    object value;
                    selectedHierarchy.GetProperty(pitemid, (int)__VSHPROPID.VSHPROPID_Name, out value);
                    if (value != null && value.ToString().ToLower().EndsWith(".resx"))
                    {
                        menuCommand.Visible = true;
                    }
                    else
                    {
                        menuCommand.Visible = false;
                    }
                }
                else
                {
                    menuCommand.Visible = false;
                }
            }
        }

        /// <summary>
        /// BeforeQueryStatus adapter for the item-level translate command (0x104 in the item
        /// command set).
        /// </summary>
        private void TranslateResxMenuCommandItemBeforeQueryStatus(object sender, EventArgs e)
        {
            TranslateResxMenuItemBeforeQueryStatus(sender);
        }

        /// <summary>
        /// BeforeQueryStatus adapter for the item-level create command (0x103 in the item command
        /// set).
        /// </summary>
        private void CreateResxMenuCommandItemBeforeQueryStatus(object sender, EventArgs e)
        {
            ResxMenuItemBeforeQueryStatus(sender);
        }

        /// <summary>
        /// Shared execute handler for the 0x103 (localization) and 0x104 (translation) commands of
        /// both command sets. Each opens a per-project window whose id is the absolute value of the
        /// project GUID hash minus the command id, the same formula CloseToolWindows uses.
        /// </summary>
        private void CreateResxMenuCommandPrjExecuteQueryStatus(object sender, EventArgs e)
        {
            var solution = GetService(typeof(SVsSolution)) as IVsSolution;
            var currProject = EnvPhoneDevice.GetCurrentProject(EnvDte);
            var guid = EnvPhoneDevice.GetProjectGuid(solution, currProject);
            var command = (OleMenuCommand)sender;
            // Id 0x103 is 259: a GUID hash of 1000 gives window id 741, and a hash of -1000 gives
            // 1259.
            if (command.CommandID.ID == 0x103)
            {
                var localizationWindow = (WpcLocationToolWindow)CreateWindow<WpcLocationToolWindow>(Math.Abs(guid.ToString().GetHashCode() - 0x103));
                localizationWindow.OwnerProject = currProject.Name;
                localizationWindow.NeutralResource = EnvPhoneDevice.GetNeutralResourcesLanguage(currProject);
                // The culture list is split on ';' with empty entries dropped: "en-US;;es-ES;"
                // becomes two cultures, en-US and es-ES.
                localizationWindow.SupportedCultures = EnvPhoneDevice.GetSupportedCultures(currProject).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                ShowWindow(localizationWindow);
            }
            // Id 0x104 is 260: a GUID hash of 1000 gives window id 740, so the translate window
            // never shares an id with the localization window of the same project.
            if (command.CommandID.ID == 0x104)
            {
                var translateWindow = (WpcTranslteToolWindow)CreateWindow<WpcTranslteToolWindow>(Math.Abs(guid.ToString().GetHashCode() - 0x104));
                translateWindow.OwnerProject = currProject.Name;
                translateWindow.NeutralResource = EnvPhoneDevice.GetNeutralResourcesLanguage(currProject);
                translateWindow.SupportedCultures = EnvPhoneDevice.GetSupportedCultures(currProject).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // DTE selections are 1-based, hence Item(1). The selected resource is cleared
                // first, so a selection that is not a project item leaves no stale path from an
                // earlier use of the window.
                if (EnvDte.SelectedItems.Count == 1)
                {
                    translateWindow.SelectedResource = null;
                    if (EnvDte.SelectedItems.Item(1).ProjectItem != null)
                    {
                        translateWindow.SelectedResource = EnvDte.SelectedItems.Item(1).ProjectItem.Properties.Item("FullPath").Value.ToString();
                    }
                }
                else
                    ShowWindow(translateWindow);
            }
        }

        #endregion

        #region Solution events

        /// <summary>
        /// Cierre de ventanas abiertas del Proyecto 
        /// </summary>
        /// <param name="pHierarchy"></param>
        private void CloseToolWindows(IVsHierarchy pHierarchy)
        {
            Guid projectGuid;
            // Succeeded only tests the HRESULT; the result is not used, and a failed lookup is
            // caught instead by the empty-GUID check below.
            ErrorHandler.Succeeded(pHierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT,
                (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out projectGuid));
            // Without a project GUID no window id can be computed, so nothing is closed.
            if (projectGuid == Guid.Empty) return;

            var windowId = Math.Abs(projectGuid.ToString().GetHashCode() - 0x102);
            // Lookups pass create set to false so closing a project never opens a window just to
            // close it.
            var window = this.FindToolWindow(typeof(WmAppManifestToolWindow), windowId, false);
            if (window != null)
            {
                this.CloseWindow(window);

            }
            windowId = Math.Abs(projectGuid.ToString().GetHashCode() - 0x103);
            window = this.FindToolWindow(typeof(WpcLocationToolWindow), windowId, false);
            if (window != null)
            {
                this.CloseWindow(window);

            }

            windowId = Math.Abs(projectGuid.ToString().GetHashCode() - 0x104);
            window = this.FindToolWindow(typeof(WpcTranslteToolWindow), windowId, false);
            if (window != null)
            {
                this.CloseWindow(window);

            }

        }
        /// <summary>
        /// Stores the new debugger mode and, when the main window is visible (IsVisible returns
        /// S_OK, which is zero), refreshes its device information.
        /// </summary>
        public int OnModeChange(DBGMODE dbgmodeNew)
        {

            DbgmodeNew = dbgmodeNew;
            if (_mainWindowpane != null)
            {
                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).ShowInfoEnvDevice();
                }
            }
            // The flag is cleared before anything else, so a connection is attempted at most once
            // per build start, on the first mode change of any kind. If the window is hidden at
            // that moment, that attempt is lost.
            if (_tryConnect)
            {
                _tryConnect = false;
                if (_mainWindowpane != null)
                {
                    if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                    {
                        ((WpcMainToolWindow)_mainWindowpane).ConnectDebug();
                    }
                }
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region Solution Managment

        /// <summary>
        /// Count of open phone projects, incremented in OnAfterOpenProject, decremented in
        /// OnBeforeCloseProject and reset when the solution closes.
        /// </summary>
        public int TotalPhoneProjects { get; private set; }

        /// <summary>
        /// Count of open projects that EnvPhoneDevice considers valid; used as the total in build
        /// progress. A project can be counted here and in TotalPhoneProjects at the same time.
        /// </summary>
        public int TotalProjects { get; private set; }

        /// <summary>
        /// Resets both counters so the next solution starts from zero, then tells a visible main
        /// window to clear its build display and disable its phone-project menu.
        /// </summary>
        public int OnAfterCloseSolution(object pUnkReserved)
        {
            TotalPhoneProjects = 0;
            TotalProjects = 0;
            if (_mainWindowpane != null)
            {
                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).ResetBuild();
                    ((WpcMainToolWindow)_mainWindowpane).UpdateMenu(false);
                }
            }

            return VSConstants.S_OK;


        }

        /// <summary>
        /// Counts each opened project into the totals it qualifies for; the main menu is refreshed
        /// later, in OnAfterOpenSolution or OnBeforeCloseProject.
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            if (EnvPhoneDevice.IsValidProject(pHierarchy))
            {
                TotalProjects++;
            }
            if (EnvPhoneDevice.IsPhoneProject(pHierarchy))
            {
                TotalPhoneProjects++;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Removes the closing project from the counters, refreshes the main menu from the
        /// remaining phone project count, then closes that project's own tool windows.
        /// </summary>
        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            if (EnvPhoneDevice.IsValidProject(pHierarchy))
            {
                TotalProjects--;
            }
            if (EnvPhoneDevice.IsPhoneProject(pHierarchy))
            {
                TotalPhoneProjects--;
            }
            if (_mainWindowpane != null)
            {
                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).UpdateMenu(TotalPhoneProjects > 0);
                }
            }

            CloseToolWindows(pHierarchy);

            return VSConstants.S_OK;

        }
        /// <summary>
        /// Creates the main pane if it does not exist yet, which gives the build and debugger
        /// handlers a target, then enables its menu when the counters show an open phone project.
        /// </summary>
        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            _mainWindowpane = FindToolWindow(typeof(WpcMainToolWindow), 0, true);

            if (_mainWindowpane != null)
            {
                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).UpdateMenu(TotalPhoneProjects > 0);
                }
            }

            return VSConstants.S_OK;

        }
        #endregion

        #region Uncused Methods

        /// <summary>
        /// Returns S_OK and leaves pfCancel untouched, so closing a project is never vetoed here.
        /// </summary>
        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without any action when a stub project is replaced by its loaded hierarchy.
        /// </summary>
        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK and leaves pfCancel untouched, so unloading is never vetoed.
        /// </summary>
        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK; unloading a project does not change the counters, which only follow open
        /// and close events.
        /// </summary>
        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK and leaves pfCancel untouched, so closing the solution is never vetoed.
        /// </summary>
        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK; cleanup runs later in OnAfterCloseSolution.
        /// </summary>
        public int OnBeforeCloseSolution(object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        #endregion



        #region Solution Build

        /// <summary>
        /// Called as each project's configuration build begins. It advances the progress counter
        /// and, when the main window is visible, reports the project name with counter and total;
        /// for example, the third project of five reports 3 and 5.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateProjectCfg_Begin(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, ref int pfCancel)
        {

            // The counter advances even without a main pane, so progress stays correct if the
            // window appears mid-build.
            _currProject++;
            if (_mainWindowpane != null)
            {
                object name;
                pHierProj.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out name);
                var projname = name as string;

                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).BuildSolutionStatus(projname, _currProject, TotalProjects);
                }

            }

            return VSConstants.S_OK;


        }
        /// <summary>
        /// Starts a solution build: records the startup project's name when it is a phone project,
        /// resets the connect flag and progress counter, and notifies a visible main window. The
        /// IVsUpdateSolutionEvents2 method with the same name only returns S_OK.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_Begin(ref int pfCancelUpdate)
        {
            _projectNameStartup = string.Empty;
            IVsHierarchy hierarchy;
            _sbm.get_StartupProject(out hierarchy);

            // A startup project that is not a phone project leaves the name empty, so no manifest
            // is read and no connection is prepared.
            if (EnvPhoneDevice.IsPhoneProject(hierarchy))
            {
                object pVar;
                hierarchy.GetProperty(VSConstants.VSITEMID_ROOT,
                    (int)__VSHPROPID.VSHPROPID_Name, out pVar);
                _projectNameStartup = (string)pVar;
            }
            _tryConnect = false;
            _currProject = 0;
            if (_mainWindowpane != null)
            {
                if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                {
                    ((WpcMainToolWindow)_mainWindowpane).StartSolutionBuild();
                }
                // Inside the main pane check, so without a main window the manifest is not read
                // and _tryConnect stays false.
                if (!string.IsNullOrEmpty(_projectNameStartup))
                {
                    //Before to Deployed or Debug the app we check the wmappmanifest title value
                    var wmAppManifest = EnvPhoneDevice.ReadWmAppManifest(EnvDte, _projectNameStartup);
                    // The cache update is skipped when the manifest cannot be read, but the
                    // connection attempt is still armed.
                    if (wmAppManifest != null)
                        EnvPhoneDevice.UpdateCacheApp(wmAppManifest.Title, wmAppManifest.Title, wmAppManifest.ProductId);
                    _tryConnect = true;
                }

            }

            
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Ends the build display: success shows the completed text, a canceled build shows the
        /// canceled text and drops the pending connection. A failure that was not canceled changes
        /// nothing and keeps _tryConnect set.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
        {
            if (_mainWindowpane != null)
            {
                if (fSucceeded != 0)
                {
                    if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                    {
                        ((WpcMainToolWindow)_mainWindowpane).EndSolutionBuild(Resources.Buildcompleted);
                    }
                }
                else if (fCancelCommand != 0)
                {
                    if (((IVsWindowFrame)(_mainWindowpane.Frame)).IsVisible() == 0)
                    {
                        ((WpcMainToolWindow)_mainWindowpane).EndSolutionBuild(Resources.BuildCanceled);
                    }
                    // Cleared even if the window is hidden, so a canceled build never leads to a
                    // connection attempt.
                    _tryConnect = false;
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK; the end of each project build is not tracked, only its start.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateProjectCfg_Done(IVsHierarchy pHierProj, IVsCfg pCfgProj, IVsCfg pCfgSln, uint dwAction, int fSuccess, int fCancel)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without action when the active configuration changes.
        /// </summary>
        int IVsUpdateSolutionEvents2.OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK; the build-start logic is in the IVsUpdateSolutionEvents implementation.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateSolution_Begin(ref int pfCancelUpdate)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without action on cancel; cancellation is detected through fCancelCommand
        /// in UpdateSolution_Done.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateSolution_Cancel()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK; the build-end logic is in the IVsUpdateSolutionEvents implementation.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateSolution_Done(int fSucceeded, int fModified, int fCancelCommand)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK and leaves pfCancelUpdate untouched, so the build is never stopped here.
        /// </summary>
        int IVsUpdateSolutionEvents2.UpdateSolution_StartUpdate(ref int pfCancelUpdate)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without action when the active configuration changes.
        /// </summary>
        int IVsUpdateSolutionEvents.OnActiveProjectCfgChange(IVsHierarchy pIVsHierarchy)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without action; cancellation is handled in UpdateSolution_Done.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_Cancel()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK and leaves pfCancelUpdate untouched, so the update is never canceled.
        /// </summary>
        int IVsUpdateSolutionEvents.UpdateSolution_StartUpdate(ref int pfCancelUpdate)
        {
            return VSConstants.S_OK;
        }
        #endregion
    }


}
