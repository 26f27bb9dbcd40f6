/*
 * Sets up localization for one project from a Visual Studio tool-window panel: the neutral
 * resource language, a neutral .resx file, extra culture .resx files, an optional XAML helper
 * class and the SupportedCultures entry of the project file. The Loaded handler queues
 * LoadDataResources, which fills the combo boxes and spreads the language checkboxes over three
 * columns. SetNeutralLng and MarkPatternResources then keep those checkboxes in step with the
 * chosen language, file and folder, and ValidateFields gates the save button. Checkbox state
 * carries meaning: opacity 0 is the neutral language, disabled but visible is a culture file
 * already on disk, and checked and enabled is a culture to create. Save queues
 * CreateLocationProject, which edits the project through the automation model and ends in
 * UpdateProjectFile by unloading the project, rewriting its XML and reloading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.Windows.Input;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using System.Xml;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Interaction logic for PhoneProjectLocation.xaml
    /// </summary>
    public partial class PhoneProjectLocation : UserControl
    {
        /// <summary>
        /// Set by the first Loaded event; later Loaded events skip the whole initialization and
        /// data load.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Hosting tool window; cast to WpcLocationToolWindow to read the owner project, neutral
        /// resource and supported cultures, and used through Package to reach the package.
        /// </summary>
        readonly ToolWindowPane _parentWindow;
        /// <summary>
        /// Name of the project being configured, taken from the tool window on first load and used
        /// to look the project up again on load and on save.
        /// </summary>
        string _projectName;
        /// <summary>
        /// Project directory ending in a backslash, e.g. C:\Src\App\; relative resource paths and
        /// folder names from the combo boxes are appended to it, and full folder paths are turned
        /// back into relative ones by removing it.
        /// </summary>
        string _rootproject;


        /// <summary>
        /// Leaves the parent window null; Package and the load handler both dereference that
        /// window.
        /// </summary>
        public PhoneProjectLocation()
            : this(null)
        {
        }

        public PhoneProjectLocation(ToolWindowPane parentWindow)
            : base()
        {
            _parentWindow = parentWindow;
            InitializeComponent();
            // Work that needs the project and the package is deferred to the Loaded event rather
            // than done here.
            this.Loaded += PhoneProjectControlLoaded;
        }

        public WindowsPhoneCommandsPackage Package
        {
            get
            {
                // Throws if there is no parent window or its package is not a
                // WindowsPhoneCommandsPackage.
                return (WindowsPhoneCommandsPackage)(_parentWindow.Package);
            }
        }

        /// <summary>
        /// Second stage of loading, run through the dispatcher after the Loaded handler: fills
        /// every list from the project, sets the initial state of the new-resource checkbox and the
        /// file and folder combos, then restores oldcur and re-enables the control that the Loaded
        /// handler disabled.
        /// </summary>
        private void LoadDataResources(Cursor oldcur)
        {
            // The language checkboxes must exist before SetNeutralLng and MarkPatternResources
            // below look them up by tag.
            CreateListLng();
            Project proySelected = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName);
            // For a phone app the access-modifier combo starts on the item tagged N, which
            // CreateLocationProject maps to no code generator for culture files; otherwise the
            // combo keeps its current selection.
            if (EnvPhoneDevice.GetIsAppPhone(proySelected))
            {
                CboAccessMod.SelectedIndex = -1;
                foreach (ComboBoxItem item in CboAccessMod.Items.Cast<ComboBoxItem>().Where(item => item.Tag.ToString() == "N"))
                {
                    CboAccessMod.SelectedItem = item;
                    break;
                }
            }
            var di = new FileInfo(proySelected.FullName).Directory;
            // With no directory, _rootproject keeps its previous value.
            if (di != null) _rootproject = di.FullName + "\\";
            // The neutral-language combo shows display values; keys are recovered from them
            // through GetKeyPhoneLanguageSupport.
            CboPrjLng.ItemsSource = EnvPhoneDevice.PhoneLanguageSupport().Values;
            CboPrjLng.SelectedIndex = -1;
            List<string> liststrfolders = EnvPhoneDevice.GetListFolderFromProject(proySelected).ToList();
            // Index 0 is the project-root entry; MarkPatternResources maps it to an empty folder
            // and CreateLocationProject treats SelectedIndex 0 as the root.
            liststrfolders.Insert(0, WindowsPhoneCommands.Resources.RootProject);
            CboTargetFolder.ItemsSource = liststrfolders;
            CboTargetFolder.SelectedItem = null;
            List<string> resNeutralfilenames = EnvPhoneDevice.GetListNeutralResourcesFromProject(proySelected);
            CboFilesResx.ItemsSource = resNeutralfilenames;
            // If the default neutral file (configured folder plus configured name) already exists,
            // creating a new one is blocked and the warning shows; otherwise a new resource is the
            // default and the file and folder combos stay locked until the user unchecks it.
            if (System.IO.File.Exists(_rootproject + UserSettings.Current.FolderLanguages + "\\" + UserSettings.Current.NeutralResource))
            {
                ExistFile.Visibility = Visibility.Visible;
                ChkNewResource.IsChecked = false;
                ChkNewResource.IsEnabled = false;
            }
            else
            {
                ChkNewResource.IsChecked = true;
                ChkNewResource.IsEnabled = true;
                ExistFile.Visibility = Visibility.Hidden;
                CboFilesResx.IsEnabled = false;
                CboTargetFolder.IsEnabled = false;
            }
            // A project resx whose name contains the configured neutral name, compared
            // case-insensitively, is preselected and overrides the choice above, unlocking both
            // combos.
            string resNeutralfilename = resNeutralfilenames.FirstOrDefault(d => d.ToLower().Contains(UserSettings.Current.NeutralResource.ToLower()));
            if (resNeutralfilename != null)
            {
                ChkNewResource.IsChecked = false;
                CboFilesResx.IsEnabled = true;
                CboFilesResx.Text = resNeutralfilename;
                CboTargetFolder.IsEnabled = true;
            }

            WpcLocationToolWindow parentWindow = (WpcLocationToolWindow)(_parentWindow);
            // Joins the cultures with ';' and drops the last one, e.g. {en-US, fr-FR} gives
            // en-US;fr-FR; an empty list stays an empty string.
            string cultures = parentWindow.SupportedCultures.Aggregate(String.Empty, (current, s) => current + s + ";");
            if (cultures.EndsWith(";")) cultures = cultures.Substring(0, cultures.Length - 1);
            CurrSuppCult.Text = WindowsPhoneCommands.Resources.XSupportedCultures + " " + cultures;
            // With first=true the window's NeutralResource is treated as a key and turned into the
            // display text shown in the combo.
            SetNeutralLng(parentWindow.NeutralResource, true);
            // Marks cultures already on disk for the preselected file and folder; with either one
            // missing it only resets the checkboxes.
            MarkPatternResources((string)CboFilesResx.SelectedItem, (string)CboTargetFolder.SelectedItem);
            ValidateFields();
            this.Cursor = oldcur;
            IsEnabled = true;
        }

        #region Events



        /// <summary>
        /// Runs once: captures the project name, titles and themes the window, shows the configured
        /// defaults, then sets a wait cursor, disables the control and queues LoadDataResources so
        /// the project is read after this handler returns.
        /// </summary>
        void PhoneProjectControlLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded == false)
            {
                var parentWindow = (WpcLocationToolWindow)(_parentWindow);
                _projectName = parentWindow.OwnerProject;
                _parentWindow.Caption = WindowsPhoneCommands.Resources.TitePhoneLocation + " (" + _projectName + ")";
                this.Background = VsTheming.GetDialogBackground();
                this.Foreground = VsTheming.GetWindowText();
                ExistFile.Foreground = VsTheming.GetColorError();
                DefaultNewresource.Text = "(" + UserSettings.Current.FolderLanguages + "\\" + UserSettings.Current.NeutralResource + ")";
                DefaultHelper.Text = "(" + UserSettings.Current.XamlClassHelper + ")";
                Cursor oldcur = this.Cursor;
                this.Cursor = Cursors.Wait;
                this.IsEnabled = false;
                Dispatcher.BeginInvoke(new Action<Cursor>(LoadDataResources), DispatcherPriority.Normal, new object[] { oldcur });
            }
            _loaded = true;
        }

        /// <summary>
        /// Takes the neutral language out of the extra-culture choices. Every disabled checkbox in
        /// the three columns is first reset (unchecked, enabled, visible, *** marker removed),
        /// undoing earlier marks; then the checkbox whose tag is the neutral key is unchecked,
        /// disabled and hidden with opacity 0. With first=true defaultvalue is a key, converted to
        /// display text through the combo; otherwise it already is display text.
        /// </summary>
        private void SetNeutralLng(string defaultvalue, bool first)
        {
            if (first)
            {
                CboPrjLng.Text = EnvPhoneDevice.GetValuePhoneLanguageSupport(defaultvalue);
                defaultvalue = CboPrjLng.Text;
            }
            string knlg = EnvPhoneDevice.GetKeyPhoneLanguageSupport(defaultvalue);
            // Only disabled checkboxes are reset, so ticks the user set on enabled ones survive a
            // change of neutral language.
            foreach (CheckBox chk in Col0SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.IsEnabled == false))
            {
                chk.IsChecked = false;
                chk.IsEnabled = true;
                chk.Opacity = 1;
                chk.Content = chk.Content.ToString().Replace("***", "");
            }
            foreach (CheckBox chk in Col1SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.IsEnabled == false))
            {
                chk.IsChecked = false;
                chk.IsEnabled = true;
                chk.Opacity = 1;
                chk.Content = chk.Content.ToString().Replace("***", "");
            }
            foreach (CheckBox chk in Col2SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.IsEnabled == false))
            {
                chk.IsChecked = false;
                chk.IsEnabled = true;
                chk.Opacity = 1;
                chk.Content = chk.Content.ToString().Replace("***", "");
            }
            // No key for the value: all checkboxes stay reset and visible.
            if (knlg == null) return;
            foreach (CheckBox chk in Col0SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == knlg))
            {
                chk.IsChecked = false;
                chk.IsEnabled = false;
                chk.Opacity = 0;
            }
            foreach (CheckBox chk in Col1SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == knlg))
            {
                chk.IsChecked = false;
                chk.IsEnabled = false;
                chk.Opacity = 0;
            }
            foreach (CheckBox chk in Col2SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == knlg))
            {
                chk.IsChecked = false;
                chk.IsEnabled = false;
                chk.Opacity = 0;
            }
        }

        /// <summary>
        /// Rebuilds the three checkbox columns from the language table, each checkbox carrying the
        /// key as Tag and the display value as Content. Columns 0 and 1 get length/3 each and
        /// column 2 the rest, e.g. 20 languages give 6, 6 and 8. Keys and values come from two
        /// separate calls and are paired by index, so both calls must return the same order.
        /// </summary>
        private void CreateListLng()
        {
            string[] supplng = EnvPhoneDevice.PhoneLanguageSupport().Values.ToArray();
            string[] supplngkeys = EnvPhoneDevice.PhoneLanguageSupport().Keys.ToArray();
            int tam = supplng.Length / 3;
            Col0SupLng.Children.Clear();
            Col1SupLng.Children.Clear();
            Col2SupLng.Children.Clear();
            for (int i = 0; i < tam; i++)
            {
                CheckBox chk = new CheckBox()
                {
                    Tag = supplngkeys[i],
                    Content = supplng[i],
                    Margin = new Thickness(0, 5, 0, 3)
                };
                Col0SupLng.Children.Add(chk);
            }
            for (int i = tam; i < tam * 2; i++)
            {
                CheckBox chk = new CheckBox()
                {
                    Tag = supplngkeys[i],
                    Content = supplng[i],
                    Margin = new Thickness(0, 5, 0, 3)
                };
                Col1SupLng.Children.Add(chk);
            }
            for (int i = tam * 2; i < supplng.Length; i++)
            {
                CheckBox chk = new CheckBox()
                {
                    Tag = supplngkeys[i],
                    Content = supplng[i],
                    Margin = new Thickness(0, 5, 0, 3)
                };
                Col2SupLng.Children.Add(chk);
            }
        }

        private void CboPrjLngSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // The new display text comes from AddedItems; a cleared selection passes null.
            SetNeutralLng(e.AddedItems.Count > 0 ? (string)e.AddedItems[0] : null, false);
            // Queued rather than called, so it runs after this handler returns;
            // MarkPatternResources re-reads CboPrjLng.Text instead of using the new item.
            Dispatcher.BeginInvoke(new Action<string,string>(MarkPatternResources), DispatcherPriority.Normal, new object[] { CboFilesResx.SelectedItem, CboTargetFolder.SelectedItem });
        }


        /// <summary>
        /// Checked means a new neutral resx will be created, so existing file and folder choices
        /// are cleared and locked; unchecked reuses an existing file, which ValidateFields then
        /// requires together with its folder.
        /// </summary>
        private void ChkNewResourceClick(object sender, RoutedEventArgs e)
        {
            if (ChkNewResource.IsChecked.Value)
            {
                CboFilesResx.SelectedIndex = -1;
                CboFilesResx.IsEnabled = false;
                CboTargetFolder.SelectedIndex = -1;
                CboTargetFolder.IsEnabled = false;
            }
            else
            {
                CboFilesResx.IsEnabled = true;
                CboTargetFolder.IsEnabled = true;
            }
            MarkPatternResources((string)CboFilesResx.SelectedItem, (string)CboTargetFolder.SelectedItem);
            ValidateFields();
        }

        /// <summary>
        /// Marks cultures that already have a file next to the chosen neutral resx. For each key it
        /// checks the folder for name.key.ext and for name.xx.ext, where xx is the key's first two
        /// letters; e.g. AppResources.resx in Resources with fr-FR looks for
        /// AppResources.fr-FR.resx and AppResources.fr.resx. Each match leaves its checkbox
        /// unchecked and disabled but visible, adding *** when the solution has no item of that
        /// name. Without both a file and a folder it only reapplies the neutral language.
        /// </summary>
        void MarkPatternResources(string neutrallocalpath, string targetfolder)
        {
            if (string.IsNullOrEmpty(neutrallocalpath) || string.IsNullOrEmpty(targetfolder))
            {
                SetNeutralLng(CboPrjLng.Text, false);
                return;
            }
            string pathSelected = _rootproject + neutrallocalpath;
            FileInfo fileInfo = new FileInfo(pathSelected);
            string ext = fileInfo.Extension;
            // Name without extension, e.g. AppResources.resx gives AppResources; the culture file
            // names are built from it.
            string fname = fileInfo.Name.Replace(ext, "");
            // The root entry stands for the project folder itself, so it adds nothing to the path.
            if (targetfolder == WindowsPhoneCommands.Resources.RootProject) targetfolder = string.Empty;
            string resfolder = _rootproject + targetfolder;
            // Guarantees a separator before file names; with the root entry resfolder is
            // _rootproject, which already ends in one.
            if (!resfolder.EndsWith("\\")) resfolder = resfolder + "\\";
            string[] listitems = EnvPhoneDevice.PhoneLanguageSupport().Keys.ToArray();
            var listlanguages = listitems.Select(key => new { key, resfname = fname + "." + key + ext }).Where(a => System.IO.File.Exists(resfolder + a.resfname)).Select(a => a.key).ToList();
            // A two-letter file adds the full key of every language that shares those two letters,
            // so one file can mark several checkboxes.
            listlanguages.AddRange(listitems.Select(key => new { key, resfname = fname + "." + key.Substring(0, 2) + ext }).Where(a => System.IO.File.Exists(resfolder + a.resfname)).Select(a => a.key).ToArray());
            // Resets earlier marks before applying new ones, since the file or folder may have
            // changed.
            SetNeutralLng(CboPrjLng.Text, false);
            foreach (string suplng in listlanguages)
            {
                // The solution is searched for the file found on disk: the full-culture name, else
                // the two-letter one.
                string lngfile = System.IO.File.Exists(resfolder + fname + "." + suplng + ext) ? suplng : suplng.Substring(0, 2);
                foreach (
                    CheckBox chk in
                        Col0SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == suplng))
                {
                    // The solution is searched by file name only; *** flags a file on disk that no
                    // solution item of that name matches.
                    ProjectItem item = Package.EnvDte.Solution.FindProjectItem(fname + "." + lngfile + ext);
                    if (item == null) chk.Content += " ***";
                    chk.IsChecked = false;
                    // Disabled with opacity 1 is the state CreateLocationProject later reads as an
                    // existing culture file whose code generator must be set.
                    chk.IsEnabled = false;
                }
                foreach (
                    CheckBox chk in
                        Col1SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == suplng))
                {
                    ProjectItem item = Package.EnvDte.Solution.FindProjectItem(fname + "." + lngfile + ext);
                    if (item == null) chk.Content += " ***";
                    chk.IsChecked = false;
                    chk.IsEnabled = false;
                }

                foreach (
                    CheckBox chk in
                        Col2SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(chk => chk.Tag.ToString() == suplng))
                {
                    ProjectItem item = Package.EnvDte.Solution.FindProjectItem(fname + "." + lngfile + ext);
                    if (item == null) chk.Content += " ***";
                    chk.IsChecked = false;
                    chk.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Queued at ApplicationIdle, below render priority, so the wait cursor and disabled state
        /// appear before the long project edit; CreateLocationProject restores both.
        /// </summary>
        private void BntSaveClick(object sender, RoutedEventArgs e)
        {
            Cursor oldcur = this.Cursor;
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
            Dispatcher.BeginInvoke(new Action<Cursor>(CreateLocationProject), DispatcherPriority.ApplicationIdle, new object[] { oldcur });
        }

        #endregion

       

        #region Validations

        /// <summary>
        /// Shows or clears a validation error on a control and returns 1 for an error, 0 otherwise,
        /// so results can be summed. The original border brush is kept in the control's Tag; the
        /// check against the error brush stops a repeated call from storing the error brush over
        /// it. Clearing restores only when a brush was stored, so the Tag of validated controls is
        /// reserved for this.
        /// </summary>
        static int Adorne(Control control, bool error, string tootip)
        {
            if (error)
            {
                SolidColorBrush errorBrush = VsTheming.GetColorError();
                if (control.BorderBrush != errorBrush)
                {
                    control.Tag = control.BorderBrush;
                    control.BorderBrush = errorBrush;
                    //ADD tool tip to mark button
                    control.ToolTip = tootip;
                }
            }
            else
            {
                if (control.BorderBrush != control.Tag && control.Tag != null)
                {
                    // If no error restore the original brush and drop the error tooltip
                    control.BorderBrush = (Brush)control.Tag;
                    control.ToolTip = null;
                }
            }
            return error ? 1 : 0;
        }

        void ValidateFields()
        {
            int error = 0;
            // The language is always required; file and folder only when an existing resource is
            // reused. Save is enabled only with zero errors.
            error += Adorne(CboPrjLng, CboPrjLng.SelectedItem == null, WindowsPhoneCommands.Resources.RequiredField);
            if (!ChkNewResource.IsChecked.Value)
            {
                error += Adorne(CboFilesResx, CboFilesResx.SelectedItem == null, WindowsPhoneCommands.Resources.RequiredField);
                error += Adorne(CboTargetFolder, CboTargetFolder.SelectedItem == null, WindowsPhoneCommands.Resources.RequiredField);
            }
            BntSave.IsEnabled = (error == 0);
        }

        #endregion

        /// <summary>
        /// Focus loss revalidates; LoadDataResources and ChkNewResourceClick also validate after
        /// their changes.
        /// </summary>
        private void CboPrjLngLostFocus(object sender, RoutedEventArgs e)
        {
            ValidateFields();
        }

        private void CboFilesResxLostFocus(object sender, RoutedEventArgs e)
        {
            ValidateFields();
        }

        /// <summary>
        /// Applies the choices in order: neutral language property, resource folder, neutral resx,
        /// optional helper class, new culture files, generators of existing culture files, then
        /// SupportedCultures in the project file. The neutral resx must come before the helper and
        /// culture files, since their names and folder are taken from it. Any exception stops the
        /// remaining steps and is shown in a message box; the cursor and enabled state are restored
        /// either way.
        /// </summary>
        private void CreateLocationProject(Cursor oldcur)
        {
            Project seletedProject = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName);
            try
            {
                // Configura el idiom de aplication
                seletedProject.Properties.Item("NeutralResourcesLanguage").Value = EnvPhoneDevice.GetKeyPhoneLanguageSupport(CboPrjLng.Text);
                // The search covers the whole solution by file name; an AssemblyInfo.cs not yet
                // open is opened, saved if dirty and closed, while one already open is left alone.
                ProjectItem assemblyInfo =
                    Package.EnvDte.Solution.FindProjectItem("AssemblyInfo.cs");
                if (assemblyInfo != null)
                {
                    if (assemblyInfo.IsOpen[EnvDTE.Constants.vsViewKindAny] == false)
                    {
                        assemblyInfo.Open(EnvDTE.Constants.vsViewKindPrimary);
                        if (assemblyInfo.Document.Saved == false) assemblyInfo.Document.Save("");
                        assemblyInfo.Document.Close(vsSaveChanges.vsSaveChangesPrompt);
                    }
                }

                // Folder that receives the new files; a null value makes CreateUpdateHelperXml and
                // CreateUpdateLngResx add their files at the project root.
                ProjectItem folderResources;
                // We must create the resource file if do not exist it !!!
                if (ChkNewResource.IsChecked.Value)
                {
                    // Create de folder 
                    // Comprueba si hay una carpeta de este tipo, si no se da de alta y se utiliza
                    // Busca la carpeta si existe
                    folderResources = EnvPhoneDevice.CreateFolderProject(seletedProject, UserSettings.Current.FolderLanguages);
                }
                else
                {
                    // Index 0 is the root entry and maps to an empty folder. The chosen folder is
                    // normalized through DirectoryInfo and made relative again by removing
                    // _rootproject, e.g. C:\Src\App\ plus Resources gives Resources.
                    string targetfolder = string.Empty;
                    if (CboTargetFolder.SelectedIndex > 0) targetfolder = (string)CboTargetFolder.SelectedItem;
                    string relativeFolder = new DirectoryInfo(_rootproject + targetfolder).FullName.Replace(_rootproject, "");
                    folderResources = EnvPhoneDevice.FolderExistProject(seletedProject, relativeFolder);
                }

                // search if template is registered
                Solution2 soln = (Solution2)Package.EnvDte.Solution;
                // Item template for resource files of this project kind; used for the neutral file
                // and for every new culture file.
                string templatePath = soln.GetProjectItemTemplate(
                    "Resource.zip", seletedProject.Kind);
                #region Resource.neutral.resx
                // add resource
                ProjectItem neutralResourceItem;
                if (ChkNewResource.IsChecked.Value)
                {
                    folderResources.ProjectItems.AddFromTemplate(templatePath, UserSettings.Current.NeutralResource);

                    // Get the reference to the newly created resource
                    neutralResourceItem = folderResources.ProjectItems.Item(UserSettings.Current.NeutralResource);
                }
                else
                {
                    // An existing file is found by full path: the root plus the relative name
                    // shown in the combo.
                    neutralResourceItem = Package.EnvDte.Solution.FindProjectItem(_rootproject + CboFilesResx.Text);
                }

                if (neutralResourceItem.IsOpen[EnvDTE.Constants.vsViewKindAny])
                {
                    neutralResourceItem.Document.ActiveWindow.Visible = false;
                }

                // The neutral file always gets the public generator, whatever the access-modifier
                // choice, which only affects culture files.
                if (neutralResourceItem.Properties.Item("CustomTool").Value.Equals("PublicResXFileCodeGenerator") == false)
                    neutralResourceItem.Properties.Item("CustomTool").Value = "PublicResXFileCodeGenerator";

                // save
                if ((neutralResourceItem.Document != null) && (neutralResourceItem.Document.Saved == false))
                    neutralResourceItem.Document.Save("");

                // Close document
                if ((neutralResourceItem.Document != null) && (neutralResourceItem.Document.Saved))
                    neutralResourceItem.Document.Close(vsSaveChanges.vsSaveChangesPrompt);

                // Name parts and folder come from the item's real path, so they hold for both a
                // new and an existing file; e.g. C:\Src\App\Resources\AppResources.resx gives
                // AppResources, .resx and C:\Src\App\Resources.
                FileInfo fileInfoMes = new FileInfo(neutralResourceItem.Properties.Item("FullPath").Value.ToString());
                string ext = fileInfoMes.Extension;
                string fname = fileInfoMes.Name.Replace(ext, "");
                string dirresMessages = fileInfoMes.Directory.FullName;
                #endregion

                #region Resource.Help.cs

                // Crear fichero
                if (ChkHelperXml.IsChecked.Value)
                {
                    // Item 1 is the first file nested under the resx, read here as the generated
                    // code file whose namespace is needed.
                    ProjectItem messagesItem = neutralResourceItem.ProjectItems.Item(1);
                    if (messagesItem.IsOpen[EnvDTE.Constants.vsViewKindAny] == false)
                        messagesItem.Open(EnvDTE.Constants.vsViewKindPrimary);

                    // The project's default namespace is the fallback; the first namespace
                    // declared in the file wins.
                    string defNamespace = seletedProject.Properties.Item("DefaultNamespace").Value.ToString();
                    FileCodeModel2 code = (FileCodeModel2)messagesItem.FileCodeModel;
                    foreach (
                        CodeElement node in
                            code.CodeElements.Cast<CodeElement>().Where(
                                codeElement => codeElement.Kind == vsCMElement.vsCMElementNamespace))
                    {
                        defNamespace = node.Name;
                        break;
                    }

                    // Appends the resx name without extension, e.g. MyApp.Resources plus
                    // AppResources gives MyApp.Resources.AppResources, the class name written into
                    // the helper.
                    defNamespace += "." + new FileInfo(neutralResourceItem.Name).Name.Replace(neutralResourceItem.Properties.Item("Extension").Value.ToString(),"");

                    CreateUpdateHelperXml(seletedProject, dirresMessages, folderResources, defNamespace);
                }
                #endregion

                #region  Complementary languages (Fr,de,...)

                // Creates a file for every checked checkbox, e.g. AppResources, tag de-DE and
                // .resx give AppResources.de-DE.resx. Existing and neutral cultures were unchecked
                // by MarkPatternResources and SetNeutralLng, so they are not created again.
                foreach (
                    var fullNameCompResx in
                        Col0SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(
                                chk => chk.IsChecked.HasValue && chk.IsChecked.Value).Select(
                                    chk => fname + "." + chk.Tag + ext))
                {
                    CreateUpdateLngResx(seletedProject, folderResources, templatePath, fullNameCompResx);
                }
                foreach (
                    var fullNameCompResx in
                        Col1SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(
                                chk => chk.IsChecked.HasValue && chk.IsChecked.Value).Select(
                                    chk => fname + "." + chk.Tag + ext))
                {
                    CreateUpdateLngResx(seletedProject, folderResources, templatePath, fullNameCompResx);
                }
                foreach (
                    var fullNameCompResx in
                        Col2SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                            chk => chk != null && chk.Tag != null).Where(
                                chk => chk.IsChecked.HasValue && chk.IsChecked.Value).Select(
                                    chk => fname + "." + chk.Tag + ext))
                {
                    CreateUpdateLngResx(seletedProject, folderResources, templatePath, fullNameCompResx);
                }
                // obtiene todos los items
                string[] itemsCompResource =
                    Col0SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                        chk => chk != null && chk.Tag != null && chk.Opacity.Equals(1d)).Where(
                            chk => chk.IsChecked.HasValue && !chk.IsEnabled).Select(
                                chk => dirresMessages + "\\" + fname + "." + chk.Tag + ext).ToArray();

                // Set properties de los Items
                foreach (
                    ProjectItem itemResource in
                        itemsCompResource.Select(resfilename => Package.EnvDte.Solution.FindProjectItem(resfilename)).Where(item => item != null))
                {
                    switch (((ComboBoxItem)(CboAccessMod.SelectedItem)).Tag.ToString())
                    {
                        case "P":
                            itemResource.Properties.Item("CustomTool").Value = "PublicResXFileCodeGenerator";
                            break;
                        case "I":
                            itemResource.Properties.Item("CustomTool").Value = "ResXFileCodeGenerator";
                            break;
                        case "N":
                            itemResource.Properties.Item("CustomTool").Value = null;
                            break;
                    }
                    
                }

                
                // Same selection and generator update for the second column; the third column
                // follows.
                itemsCompResource =
                    Col1SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                        chk => chk != null && chk.Tag != null && chk.Opacity.Equals(1d)).Where(
                            chk => chk.IsChecked.HasValue && !chk.IsEnabled).Select(
                                chk => dirresMessages + "\\" + fname + "." + chk.Tag + ext).ToArray();

                // Set properties de los Items
                foreach (
                    ProjectItem itemResource in
                        itemsCompResource.Select(resfilename => Package.EnvDte.Solution.FindProjectItem(resfilename)).Where(item => item != null))
                {
                    switch (((ComboBoxItem)(CboAccessMod.SelectedItem)).Tag.ToString())
                    {
                        case "P":
                            itemResource.Properties.Item("CustomTool").Value = "PublicResXFileCodeGenerator";
                            break;
                        case "I":
                            itemResource.Properties.Item("CustomTool").Value = "ResXFileCodeGenerator";
                            break;
                        case "N":
                            itemResource.Properties.Item("CustomTool").Value = null;
                            break;
                    }
                }

                
                itemsCompResource =
                    Col2SupLng.Children.Cast<object>().Select(obj => obj as CheckBox).Where(
                        chk => chk != null && chk.Tag != null && chk.Opacity.Equals(1d)).Where(
                            chk => chk.IsChecked.HasValue && !chk.IsEnabled).Select(
                                chk => dirresMessages + "\\" + fname + "." + chk.Tag + ext).ToArray();

                // Set properties de los Items
                foreach (
                    ProjectItem itemResource in
                        itemsCompResource.Select(resfilename => Package.EnvDte.Solution.FindProjectItem(resfilename)).Where(item => item != null))
                {
                    switch (((ComboBoxItem)(CboAccessMod.SelectedItem)).Tag.ToString())
                    {
                        case "P":
                            itemResource.Properties.Item("CustomTool").Value = "PublicResXFileCodeGenerator";
                            break;
                        case "I":
                            itemResource.Properties.Item("CustomTool").Value = "ResXFileCodeGenerator";
                            break;
                        case "N":
                            itemResource.Properties.Item("CustomTool").Value = null;
                            break;
                    }
                }


                // Resx name without extension, e.g. AppResources; UpdateProjectFile collects
                // cultures from the items whose names start with it.
                string ns = new FileInfo(neutralResourceItem.Name).Name.Replace(neutralResourceItem.Properties.Item("Extension").Value.ToString(), "");
                UpdateProjectFile(seletedProject, folderResources, ns);
                #endregion
            }
            catch (Exception ex)
            {
                // Execution continues after the handler, so the control is re-enabled below.
                this.Cursor = oldcur;
                MessageBox.Show(ex.Message,
                    WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Reached after success and after a handled failure alike; steps completed before a
            // failure stay applied.
            this.Cursor = oldcur;
            this.IsEnabled = true;
        }

        /// <summary>
        /// Writes the XAML helper class for the neutral resx. The extension follows the project
        /// language: .cs for C#, .vb for anything else. With no such item in the solution and no
        /// file on disk, it is created from the Class.zip template in folderItem, or at the project
        /// root when that is null; a file on disk outside the solution leaves classItem null and
        /// nothing is written. Otherwise the whole text is replaced by the filled template, saved
        /// and closed.
        /// </summary>
        private void CreateUpdateHelperXml(Project seletedProject, string dirres, ProjectItem folderItem, string neutralFullName)
        {
            Solution2 soln = (Solution2)Package.EnvDte.Solution;
            string templatePath;
            string kindProject = seletedProject.CodeModel.Language;
            string extclass = ".vb";
            if (kindProject == CodeModelLanguageConstants.vsCMLanguageCSharp)
            {
                extclass = ".cs";
            }
            // Looked up by full path in the resx folder, e.g. C:\Src\App\Resources\ plus the
            // helper name plus .cs.
            ProjectItem classItem = Package.EnvDte.Solution.FindProjectItem(dirres + "\\" + UserSettings.Current.XamlClassHelper + extclass);
            if (classItem == null)
            {
                if (File.Exists(dirres + "\\" + UserSettings.Current.XamlClassHelper + extclass) == false)
                {
                    templatePath = soln.GetProjectItemTemplate("Class.zip", seletedProject.Kind);
                    if (folderItem == null)
                    {
                        seletedProject.ProjectItems.AddFromTemplate(templatePath, UserSettings.Current.XamlClassHelper + extclass);
                        classItem = seletedProject.ProjectItems.Item(UserSettings.Current.XamlClassHelper + extclass);
                    }
                    else
                    {
                        folderItem.ProjectItems.AddFromTemplate(templatePath, UserSettings.Current.XamlClassHelper + extclass);
                        classItem = folderItem.ProjectItems.Item(UserSettings.Current.XamlClassHelper + extclass);
                    }
                }
            }
            if (classItem != null)
            {
                if (classItem.IsOpen[EnvDTE.Constants.vsViewKindAny] == false)
                {
                    classItem.Open(EnvDTE.Constants.vsViewKindPrimary);
                    classItem.Document.ActiveWindow.Visible = false;
                }
                else
                {
                    classItem.Document.ActiveWindow.Visible = false;
                }
                string defNamespace = seletedProject.Properties.Item("DefaultNamespace").Value.ToString();
                FileCodeModel2 code = (FileCodeModel2)classItem.FileCodeModel;
                foreach (CodeElement node in code.CodeElements.Cast<CodeElement>().Where(codeElement => codeElement.Kind == vsCMElement.vsCMElementNamespace))
                {
                    defNamespace = node.Name;
                    break;
                }

                TextSelection acttext = (TextSelection)classItem.Document.Selection;
                acttext.SelectAll();
                acttext.Insert(ReadTemplateResxHelper(neutralFullName, defNamespace, UserSettings.Current.XamlClassHelper, extclass), (int)vsInsertFlags.vsInsertFlagsCollapseToEnd);
                acttext.GotoLine(1, false);
                classItem.Document.Save("");
                classItem.Document.Close(vsSaveChanges.vsSaveChangesPrompt);
            }
        }

        /// <summary>
        /// Writes the SupportedCultures property of the project file. The list starts with the
        /// neutral key and adds the culture part of each item in the resource folder, or at the
        /// project root, whose name starts with nameNeutralResource. The project is saved,
        /// unloaded, edited as XML and reloaded; when the solution service is unavailable the file
        /// is left untouched.
        /// </summary>
        private void UpdateProjectFile(Project seletedProject, ProjectItem folderResource, string nameNeutralResource)
        {
            string path;
            string supportedCultures;
            path = seletedProject.FullName;
            // The neutral culture comes first, as the key looked up from the combo's display text.
            supportedCultures = EnvPhoneDevice.GetKeyPhoneLanguageSupport(CboPrjLng.Text) + ";";

            ProjectItems settedItems = seletedProject.ProjectItems;
            if (folderResource != null) settedItems = folderResource.ProjectItems;
            foreach (ProjectItem language in settedItems)
            {
                string resName = language.Name;
                // With AppResources, AppResources.fr-FR.resx gives fr-FR.resx and then fr-FR;
                // AppResources.resx becomes resx, which has no dot and is skipped. After the
                // trailing ';' is cut the result reads like en-US;fr-FR.
                if (resName.StartsWith(nameNeutralResource))
                {
                    string file = resName.Replace(nameNeutralResource + ".", "");
                    int dotPos = file.IndexOf('.');
                    if (dotPos > 0)
                    {
                        string lng = file.Substring(0, dotPos);
                        supportedCultures = supportedCultures + lng + ";";
                    }
                }
            }
            if (supportedCultures.EndsWith(";"))
                supportedCultures = supportedCultures.Substring(0, supportedCultures.Length - 1);

            IVsSolution vssol = Package.GetServiceHelper(typeof(SVsSolution)) as IVsSolution;
            if (vssol != null)
            {
                // it must to unload the project or it return a exception memory
                IVsHierarchy hier;
                ErrorHandler.ThrowOnFailure(
                    vssol.GetProjectOfUniqueName(
                        seletedProject.UniqueName,
                        out hier));
                // Saved first if dirty, so the file edited below holds the current project state.
                vssol.SaveSolutionElement(
                    (uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty,
                    hier, 0);
                ErrorHandler.ThrowOnFailure(
                    vssol.CloseSolutionElement(
                        (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject,
                        hier, 0));

                try
                {
                    XmlDocument doc = new XmlDocument();
                    // No resolver, so loading the project XML does not fetch external DTDs or
                    // entities.
                    doc.XmlResolver = null;
                    doc.Load(path);
                    // Default namespace of the root; the new element is created in it so it is not
                    // written with an empty xmlns.
                    string prefix = doc.GetElementsByTagName("Project")[0].Attributes["xmlns"].Value;
                    XmlNodeList childNodes = doc.GetElementsByTagName("SupportedCultures");
                    // Exactly one existing SupportedCultures is overwritten; otherwise a new one
                    // goes into the parent of the single AssemblyName element. With neither found
                    // the file is saved unchanged.
                    if (childNodes.Count == 1)
                    {
                        childNodes[0].InnerText = supportedCultures;
                    }
                    else
                    {
                        childNodes = doc.GetElementsByTagName("AssemblyName");
                        if (childNodes.Count == 1 && childNodes[0].ParentNode != null)
                        {
                            XmlElement xnode = doc.CreateElement("SupportedCultures", prefix);
                            xnode.InnerText = supportedCultures;
                            childNodes[0].ParentNode.AppendChild(xnode);
                        }
                    }
                    doc.Save(path);
                }
                finally
                {
                    // Reloads the project unloaded above, also when the edit failed; this runs only
                    // when the solution service is available, which is also the only case where it
                    // was unloaded.
                    Package.EnvDte.ExecuteCommand("Project.ReloadProject", "");
                }
            }
        }

        /// <summary>
        /// Loads the embedded helper template matching the language and fills its placeholders;
        /// CreateUpdateHelperXml passes only .cs or .vb, and the resource names must match the
        /// assembly's embedded resources exactly.
        /// </summary>
        private static string ReadTemplateResxHelper(string fullNameNeutralResxClass, string nameSpace, string className, string extclass)
        {
            string templatecode = string.Empty;

            // Read Template
            string templateresource = string.Empty;
            if (extclass == ".cs")
            {
                templateresource = "WindowsPhoneCommands.TemplateCode.XamlHelperTemplatecs.txt";
            }
            else if (extclass == ".vb")
            {
                templateresource = "WindowsPhoneCommands.TemplateCode.XamlHelperTemplatevb.txt";
            }
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(templateresource))
            {
                if (stream != null)
                    using (var sr = new StreamReader(stream))
                    {
                        templatecode = sr.ReadToEnd();
                    }

                // Placeholders {0}, {1} and {2} receive namespace, class name and resource class;
                // the VB template has no {0}, as VB puts the root namespace in front itself. With
                // no embedded template the result is empty.
                templatecode = templatecode.Replace("{0}", nameSpace);
                templatecode = templatecode.Replace("{1}", className);
                templatecode = templatecode.Replace("{2}", fullNameNeutralResxClass);
            }

            return templatecode;
        }

        /// <summary>
        /// Selecting a resx selects its folder, which fires CboTargetFolderSelectionChanged and so
        /// re-marks the cultures. A file in the root selects the root entry at index 0; otherwise
        /// the folder relative to the root is selected, e.g. C:\Src\App\Resources gives Resources.
        /// </summary>
        private void CboFilesResxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string neutrallocalpath = string.Empty;
            if (e.AddedItems.Count != 0) neutrallocalpath = (string)e.AddedItems[0];

            FileInfo fileInfo = new FileInfo(_rootproject + neutrallocalpath);
            if (_rootproject == fileInfo.Directory.FullName + "\\")
            {
                CboTargetFolder.SelectedIndex = 0;
            }
            else
            {
                CboTargetFolder.SelectedItem = fileInfo.Directory.FullName.Replace(_rootproject, "");
            }
        }

        private void CreateUpdateLngResx(Project seletedProject, ProjectItem folderItem, string templatePath, string resfilename)
        {
            ProjectItem resxItem;
            if (folderItem == null)
            {
                seletedProject.ProjectItems.AddFromTemplate(templatePath, resfilename);
                resxItem = seletedProject.ProjectItems.Item(resfilename);
            }
            else
            {
                folderItem.ProjectItems.AddFromTemplate(templatePath, resfilename);
                resxItem = folderItem.ProjectItems.Item(resfilename);
            }
            resxItem.Document.ActiveWindow.Visible = false;
            switch (((ComboBoxItem)(CboAccessMod.SelectedItem)).Tag.ToString())
            {
                case "P":
                    resxItem.Properties.Item("CustomTool").Value = "PublicResXFileCodeGenerator";
                    break;
                case "I":
                    resxItem.Properties.Item("CustomTool").Value = "ResXFileCodeGenerator";
                    break;
                case "N":
                    resxItem.Properties.Item("CustomTool").Value = null;
                    break;
            }
            if ((resxItem.Document != null) && (resxItem.Document.Saved == false))
                resxItem.Document.Save("");

            // Close document
            if ((resxItem.Document != null) && (resxItem.Document.Saved))
                resxItem.Document.Close(vsSaveChanges.vsSaveChangesPrompt);

        }

        private void CboTargetFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-marks cultures for the current file and the newly selected folder; a selection
            // cleared to nothing leaves the marks as they are.
            if (e.AddedItems.Count > 0) MarkPatternResources((string)CboFilesResx.SelectedItem, (string)e.AddedItems[0]);
        }
    }
}
