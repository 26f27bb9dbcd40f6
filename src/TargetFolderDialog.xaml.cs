/*
 * Lets the user pick a folder of the selected project and collects the language-specific variants
 * of a neutral file found in it. The caller sets SelectedProject, ParentWindow and NeutralFile
 * before the dialog loads. The Loaded handler fills the folder list and records the project's root
 * directory. Each folder choice rebuilds the candidate paths for every supported phone language
 * and keeps those the solution knows. OK copies the kept paths into SelectFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;

namespace WindowsPhoneCommands
{
    public partial class TargetFolderDialog
    {
        public Project       SelectedProject;
        public ToolWindowPane ParentWindow;
        /// <summary>
        /// Output holding the full paths of the variants found; in this code it is assigned only by
        /// the OK button.
        /// </summary>
        public string[]      SelectFolder;
        public string        NeutralFile;
        /// <summary>
        /// Usable only once ParentWindow is set, and its package must be a
        /// WindowsPhoneCommandsPackage or the cast throws.
        /// </summary>
        public WindowsPhoneCommandsPackage Package
        {
            get
            {
                return (WindowsPhoneCommandsPackage)ParentWindow.Package;
            }
        }
        private bool         _loaded;
        private string       _rootProject;
        private List<string> _previewFiles;

        public TargetFolderDialog()
        {
            InitializeComponent();
            Background          = VsTheming.GetDialogBackground();
            Foreground          = VsTheming.GetWindowText();
            // OK stays disabled until a chosen folder yields at least one variant.
            BntOk.IsEnabled     = false;
            _previewFiles       = new List<string>();
            Loaded              += TargetFolderDialogLoaded;
        }

        private void TargetFolderDialogLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire again when the dialog is shown again, so the setup runs only the
            // first time.
            if (!_loaded)
            {
                Title                  = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.XTitDialogTargetFolder;
                CboFolder.ItemsSource  = EnvPhoneDevice.GetListFolderFromProject(SelectedProject);

                DirectoryInfo fol = new FileInfo(SelectedProject.FullName).Directory;
                // The trailing backslash lets the relative folder names from the combo be appended
                // directly.
                if (fol != null) _rootProject = fol.FullName + "\\";
            }
            _loaded = true;
        }

        private void CboFolderSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string    searchIn       = _rootProject + (string)e.AddedItems[0];
            FileInfo  info           = new FileInfo(searchIn + "\\" + NeutralFile);
            // Strips the extension, e.g. Folder\AppResources.resx becomes Folder\AppResources, so
            // a culture can be inserted before it.
            string    neutralFile    = info.FullName.Replace(info.Extension, "");
                        
            string[] 
            arrKeys                  = EnvPhoneDevice.PhoneLanguageSupport().Keys.ToArray();
            List<string> listFolders = new List<string>();
            _previewFiles            = new List<string>();

            foreach(string key in arrKeys)
            {
                string filter        = neutralFile + "." + key + info.Extension;
                ProjectItem item     = Package.EnvDte.Solution.FindProjectItem(filter);
                if (item == null)
                {
                    // Falls back to the two-letter language, e.g. AppResources.de-DE.resx then
                    // AppResources.de.resx, so two keys sharing a language can find the same file.
                    filter           = neutralFile + "." + key.Substring(0,2) + info.Extension;
                    item             = Package.EnvDte.Solution.FindProjectItem(filter);
                }

                if (item != null && !_previewFiles.Contains(filter))
                {
                    // Keeps the path searched, not the item's path, and stays in step with
                    // listFolders so both lists hold the same variants in key order, each once.
                    _previewFiles.Add (filter);     
                    listFolders.Add(item.Name);
                }
            }

            LstFiles.ItemsSource     = null;
            LstFiles.ItemsSource     = listFolders.ToArray();
            // The count decides whether OK is enabled, so a folder with no variants leaves it
            // disabled.
            BntOk.IsEnabled          = listFolders.Count > 0;
        }

        private void BntOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectFolder = _previewFiles.ToArray();         
            Close();
        }
    }
}
