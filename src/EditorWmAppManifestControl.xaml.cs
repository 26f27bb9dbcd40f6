/*
 * A WPF control hosted in a tool window edits a project's app manifest XML through form fields. On
 * first load it takes the project name and manifest path from its parent window, fills the combo
 * boxes with the project's image and XAML files, and copies the manifest values into the fields.
 * Each edit re-runs validation, which draws an error border on empty or unknown fields. Saving
 * rebuilds the XML from the file on disk, writes it into the manifest's editor document, saves
 * that document and closes the tool window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Text;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using EnvDTE;
using EnvDTE80;

namespace WindowsPhoneCommands
{
    public partial class EditorWmAppManifestControl : UserControl
    {
        /// <summary>
        /// Guards the one-time setup: WPF can raise Loaded again when the control re-enters a
        /// visual tree, and without this flag LoadXml would overwrite the user's edits.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Reads through _parentWindow, so it can only be used when the control was built with a
        /// parent window.
        /// </summary>
        public WindowsPhoneCommandsPackage Package
        {
            get { return (WindowsPhoneCommandsPackage)_parentWindow.Package; }
        }
        /// <summary>
        /// Set once by the constructor. The Loaded handler casts it to WmAppManifestToolWindow, so
        /// it must be that type. It also receives the caption and is the window closed after a save
        /// or after Show XML.
        /// </summary>
        private readonly ToolWindowPane _parentWindow;
        /// <summary>
        /// Used only to fill the fields. Saving reloads the manifest file from disk instead of
        /// using this object.
        /// </summary>
        private WmAppManifest _initialManifest;
        private string _projectName;
        /// <summary>
        /// Loaded as XML when saving, and compared by exact string with each open document's
        /// FullName to find the editor buffer.
        /// </summary>
        private string _pathFileManifest;

        public EditorWmAppManifestControl() : this(null){}

        public EditorWmAppManifestControl(ToolWindowPane parentWindow)
        {
            this._parentWindow = parentWindow;
            // InitializeComponent must run first so the named controls exist. Setup that needs the
            // parent's project data and the DTE is left to the Loaded handler.
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(EditorWmAppManifestControlLoaded);
        }

        private void EditorWmAppManifestControlLoaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                 WmAppManifestToolWindow wmp =(WmAppManifestToolWindow) _parentWindow;
                _projectName = wmp.OwnerProject;
                _pathFileManifest = wmp.WmAppManifestFilePath;
                // FileInfo.Name drops the directory, so "C:\proj\Properties\Manifest.xml" with
                // project "MyApp" gives the caption "Manifest.xml (MyApp)".
                string filename = new FileInfo(_pathFileManifest).Name;
                LblProjectAssembly.Text = wmp.AssemblyProject;
                _parentWindow.Caption = filename + " (" + _projectName + ")";
                Background = VsTheming.GetDialogBackground();
                Foreground = VsTheming.GetWindowText();
                Project prj = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName);
                // Both the icon and the tile background combo share this one list of image files.
                List<string> iconfiles = EnvPhoneDevice.GetListFilesFromProject(prj, new String[] { ".PNG", ".JPG", ".JPEG", ".BMP" });
                List<string> xamlfiles = EnvPhoneDevice.GetListFilesFromProject(prj, new String[] { ".XAML" });
                CboIcon.ItemsSource = iconfiles;
                CboTileBg.ItemsSource = iconfiles;
                // NavigationPage is a page address, with '/' between folders.
                CboStartPage.ItemsSource = xamlfiles.ConvertAll(f => f.Replace('\\', '/'));
                // Runs after the ItemsSource assignments because its closing validation checks
                // each combo's Text against its Items. Without the lists, every combo would be
                // flagged.
                LoadXml();
            }
            // Set outside the if, so each later Loaded event skips the setup.
            _loaded = true;
        }

        /// <summary>
        /// Preview text handler: marking the event handled when Common.ValidNumericChars rejects
        /// the typed text keeps that text out of the TextBox.
        /// </summary>
        private void NumericTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.ValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }


        /// <summary>
        /// Reads the manifest through EnvPhoneDevice by project name, not from _pathFileManifest,
        /// and copies each value into its control.
        /// </summary>
        private void LoadXml()
        {
            _initialManifest = EnvPhoneDevice.ReadWmAppManifest(Package.EnvDte,_projectName);
            TxtAuthor.Text = _initialManifest.Author;
            TxtDesc.Text = _initialManifest.Description;
            TxtPublisher.Text = _initialManifest.Publisher;         
            TxtTile.Text = _initialManifest.TileTitle;
            TxtTileCount.Text = _initialManifest.TileCount;
            TxtTitle.Text = _initialManifest.Title;
            TxtToken.Text = _initialManifest.TokenId;
            string[] ver = _initialManifest.Version.Split(new char[] { '.' });
            TxtVerMax.Text = ver[0];
            if (ver.Length > 1) TxtVerMin.Text = ver[1];
            if (ver.Length > 2) TxtVerRev.Text = ver[2];
            if (ver.Length > 3) TxtVerBld.Text = ver[3];
            ChkApp.IsChecked = _initialManifest.CapAppointments;
            ChkBeta.IsChecked = _initialManifest.IsBeta;
            ChkCam.IsChecked = _initialManifest.CapCamera;
            ChkCont.IsChecked = _initialManifest.CapContacts;
            ChkDiler.IsChecked = _initialManifest.CapPhoneDialer;
            ChkGame.IsChecked = _initialManifest.CapGamerSrv;
            ChkIdDev.IsChecked = _initialManifest.CapIdentDevive;
            ChkIdUser.IsChecked = _initialManifest.CapIdentUser;
            ChkLoc.IsChecked = _initialManifest.CapLocation;
            ChkMedLib.IsChecked = _initialManifest.CapMediaLib;
            ChkMic.IsChecked = _initialManifest.CapMicrophone;
            ChkPush.IsChecked = _initialManifest.CapPushNotif;
            ChkSen.IsChecked = _initialManifest.CapSensor;
            ChkSett.IsChecked = _initialManifest.HasSettings;
            ChkSingle.IsChecked = _initialManifest.SingleInst;
            ChkWeb.IsChecked = _initialManifest.CapWebBrowser;
            ChklNet.IsChecked = _initialManifest.CapNetworking;
            // A combo's Text may be set to a value that is not in its list. The validation below
            // then flags it.
            CboIcon.Text = _initialManifest.IconApp;
            CboStartPage.Text = _initialManifest.StartPage;
            CboTileBg.Text = _initialManifest.TileBackground;
            // Passes false so error borders appear on load without a message box.
            ValidateValues(false);
        }

        private void SupressSpaceLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox src =(TextBox) sender;
            // Trimming before validating turns a whitespace-only entry into an empty one, so a
            // required field filled with spaces is still flagged.
            src.Text = src.Text.Trim();
            ValidateValues(false);
        }

        private void CheckCbo(object sender, RoutedEventArgs e)
        {
            ValidateValues(false);
        }

        private void LnkCopyAssemblyMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for the copy-assembly link. The leave handler restores the normal
            // theme text color.
            LblCopyAssembly.Foreground = VsTheming.GetWindowHighlightText();
            LblProjectAssembly.Foreground = VsTheming.GetWindowHighlightText();
        }

        private void LnkCopyAssemblyMouseLeave(object sender, MouseEventArgs e)
        {
            LblCopyAssembly.Foreground = VsTheming.GetWindowText();
            LblProjectAssembly.Foreground = VsTheming.GetWindowText();
        }

        private void LnkCopyAssemblyMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string[] ver = LblProjectAssembly.Text.Split(new char[] { '.' });
            TxtVerMax.Text = ver[0];
            if (ver.Length > 1) TxtVerMin.Text = ver[1];
            if (ver.Length > 2) TxtVerRev.Text = ver[2];
            if (ver.Length > 3) TxtVerBld.Text = ver[3];
            ValidateValues(false);
        }

        /// <summary>
        /// Returns 1 for an error and 0 otherwise, so callers can add up the results. The control's
        /// original border brush is kept in Tag when it first turns to the error color and is put
        /// back when the error clears, so Tag must not be used for anything else on these controls.
        /// </summary>
        private static int Adorne(Control control, bool error, string tootip)
        {
            if (error)
            {
                SolidColorBrush colorerr = VsTheming.GetColorError();
                // Skipping when the border already shows the error color keeps Tag from being
                // overwritten with the error brush on repeated failures.
                if (control.BorderBrush != colorerr)
                {
                    control.Tag = control.BorderBrush;
                    control.BorderBrush = colorerr;
                    control.ToolTip = tootip;
                }
            }
            else
            {
                // Restores only when a brush was saved in Tag. Tag keeps that brush afterwards, so
                // the next error finds it again.
                if (control.BorderBrush != control.Tag && control.Tag != null)
                {
                    control.BorderBrush = (SolidColorBrush)control.Tag;
                    control.ToolTip = null;
                }
            }
            return error ? 1 : 0;
        }

        /// <summary>
        /// Counts failing fields through Adorne and returns true only when none fail. Only the Save
        /// click passes showmsg true, so only a save attempt shows the message box.
        /// </summary>
        private bool ValidateValues(bool showmsg)
        {
            int errs = 0;
            errs += Adorne(TxtAuthor, TxtAuthor.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtDesc, TxtDesc.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtPublisher, TxtPublisher.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            // The tile title, revision and build are always cleared here, so leaving them empty is
            // allowed.
            errs += Adorne(TxtTile, false, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtTileCount, TxtTileCount.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtTitle, TxtTitle.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtToken, TxtToken.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtVerMax, TxtVerMax.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtVerMin, TxtVerMin.Text.Length == 0, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtVerRev, false, WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(TxtVerBld, false, WindowsPhoneCommands.Resources.RequiredField);
             // A build needs a revision, because the save step drops the build when the revision
             // is empty. Rev is cleared above and re-marked here; swapping that order would erase
             // the mark.
             if (TxtVerBld.Text.Length>0)
                if (TxtVerRev.Text.Length == 0)
                    errs += Adorne(TxtVerRev, true, WindowsPhoneCommands.Resources.RequiredField);
            // Text must match one item in the list exactly, so a file name typed by hand that is
            // not in the project is an error.
            errs += Adorne(CboIcon, !CboIcon.Items.Contains(CboIcon.Text), WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(CboStartPage, !CboStartPage.Items.Contains(CboStartPage.Text), WindowsPhoneCommands.Resources.RequiredField);
            errs += Adorne(CboTileBg, !CboTileBg.Items.Contains(CboTileBg.Text), WindowsPhoneCommands.Resources.RequiredField);
            if (errs > 0 && showmsg)
                MessageBox.Show(WindowsPhoneCommands.Resources.ErrCompleteFields, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            return errs == 0;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. oldcur is the cursor from before the wait
        /// cursor, and it is restored on every exit path. A missing element or attribute throws
        /// inside the try and ends in the error message below.
        /// </summary>
        private void BackgroundSaveManifest(Cursor oldcur)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver keeps Load from resolving external resources referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(_pathFileManifest);
                // Only the first element with each tag name is edited.
                XmlNode node = xmlDoc.GetElementsByTagName("App")[0];
                node.Attributes["Title"].Value = Common.XmlEscape(TxtTitle.Text.Trim());
                // The revision is added only when present, and the build only when the revision is
                // also present. So "1","2","3","" gives "1.2.3", and "1","0","","7" would give
                // "1.0", a case validation prevents.
                string ver = TxtVerMax.Text.Trim() + "." + TxtVerMin.Text.Trim();
                if (TxtVerRev.Text.Trim().Length > 0)
                {
                    ver += "." + TxtVerRev.Text.Trim();
                    if (TxtVerBld.Text.Trim().Length > 0)
                        ver += "." + TxtVerBld.Text.Trim();
                }
                node.Attributes["Version"].Value = ver;
                node.Attributes["Author"].Value = Common.XmlEscape(TxtAuthor.Text.Trim());
                node.Attributes["Description"].Value = Common.XmlEscape(TxtDesc.Text.Trim());
                node.Attributes["Publisher"].Value = Common.XmlEscape(TxtPublisher.Text.Trim());
                // Each flag is written as "true" (lowercased TrueString) when checked, created if
                // missing. When unchecked the attribute is removed, never set to false.
                XmlAttribute atr;
                //Beta
                if (ChkBeta.IsChecked.HasValue && ChkBeta.IsChecked.Value)
                {
                    if (node.Attributes["IsBeta"] == null)
                    {
                        atr = xmlDoc.CreateAttribute("IsBeta");
                        atr.Value = bool.TrueString.ToLower();
                        node.Attributes.Append(atr);
                    }
                    else
                        node.Attributes["IsBeta"].Value = bool.TrueString.ToLower();
                }
                else
                {
                    if (node.Attributes["IsBeta"] != null)
                        node.Attributes.Remove(node.Attributes["IsBeta"]);
                }
                //ChkSett
                if (ChkSett.IsChecked.HasValue && ChkSett.IsChecked.Value)
                {
                    if (node.Attributes["HasSettings"] == null)
                    {
                        atr = xmlDoc.CreateAttribute("HasSettings");
                        atr.Value = bool.TrueString.ToLower();
                        node.Attributes.Append(atr);
                    }
                    else
                        node.Attributes["HasSettings"].Value = bool.TrueString.ToLower();
                }
                else
                {
                    if (node.Attributes["HasSettings"] != null)
                        node.Attributes.Remove(node.Attributes["HasSettings"]);
                }
                //Single
                if (ChkSingle.IsChecked.HasValue && ChkSingle.IsChecked.Value)
                {
                    if (node.Attributes["SingleInstanceHost"] == null)
                    {
                        atr = xmlDoc.CreateAttribute("SingleInstanceHost");
                        atr.Value = bool.TrueString.ToLower();
                        node.Attributes.Append(atr);
                    }
                    else
                        node.Attributes["SingleInstanceHost"].Value = bool.TrueString.ToLower();
                }
                else
                {
                    if (node.Attributes["SingleInstanceHost"] != null)
                        node.Attributes.Remove(node.Attributes["SingleInstanceHost"]);
                }
                node = xmlDoc.GetElementsByTagName("IconPath")[0];
                node.InnerText = Common.XmlEscape(CboIcon.Text);
                node = xmlDoc.GetElementsByTagName("Capabilities")[0];
                // RemoveAll removes every child and attribute of Capabilities. One Capability
                // element is then appended for each checked box in the fixed order below, so
                // capabilities without a checkbox here are dropped and the saved order follows
                // this code.
                node.RemoveAll();
                XmlNode capnod;
                if (ChkGame.IsChecked.HasValue && ChkGame.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_GAMERSERVICES";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkIdDev.IsChecked.HasValue && ChkIdDev.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_IDENTITY_DEVICE";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkIdUser.IsChecked.HasValue && ChkIdUser.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_IDENTITY_USER";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkLoc.IsChecked.HasValue && ChkLoc.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_LOCATION";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkMedLib.IsChecked.HasValue && ChkMedLib.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_MEDIALIB";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkMic.IsChecked.HasValue && ChkMic.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_MICROPHONE";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChklNet.IsChecked.HasValue && ChklNet.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_NETWORKING";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkDiler.IsChecked.HasValue && ChkDiler.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_PHONEDIALER";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkPush.IsChecked.HasValue && ChkPush.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_PUSH_NOTIFICATION";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkSen.IsChecked.HasValue && ChkSen.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_SENSORS";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkWeb.IsChecked.HasValue && ChkWeb.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_WEBBROWSERCOMPONENT";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkCam.IsChecked.HasValue && ChkCam.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_ISV_CAMERA";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkCont.IsChecked.HasValue && ChkCont.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_CONTACTS";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                if (ChkApp.IsChecked.HasValue && ChkApp.IsChecked.Value)
                {
                    capnod = xmlDoc.CreateNode(XmlNodeType.Element, "Capability", string.Empty);
                    atr = xmlDoc.CreateAttribute("Name");
                    atr.Value = "ID_CAP_APPOINTMENTS";
                    capnod.Attributes.Append(atr);
                    node.AppendChild(capnod);
                }
                node = xmlDoc.GetElementsByTagName("DefaultTask")[0];
                node.Attributes["NavigationPage"].Value = Common.XmlEscape(CboStartPage.Text);
                node = xmlDoc.GetElementsByTagName("PrimaryToken")[0];
                node.Attributes["TokenID"].Value = Common.XmlEscape(TxtToken.Text.Trim());
                node = xmlDoc.GetElementsByTagName("TemplateType5")[0];
                // Only element children with exactly these three names are updated. Other children
                // stay as they were.
                foreach (XmlNode chld in node.ChildNodes)
                {
                    if (chld.NodeType == XmlNodeType.Element && chld.Name == "BackgroundImageURI")
                    {
                        chld.InnerText = Common.XmlEscape(CboTileBg.Text);
                    }
                    else if (chld.NodeType == XmlNodeType.Element && chld.Name == "Count")
                    {
                        chld.InnerText = TxtTileCount.Text.Trim();
                    }
                    else if (chld.NodeType == XmlNodeType.Element && chld.Name == "Title")
                    {
                        chld.InnerText = Common.XmlEscape(TxtTile.Text.Trim());
                    }
                }
                //Buscamos el archivo abierto si lo hay
                Documents dts = Package.EnvDte.Documents;
                // Looks first for the manifest among open documents, by exact full-path match, and
                // activates it when found.
                Document doc = null;
                var enu = dts.GetEnumerator();
                while (enu.MoveNext())
                {
                    Document tmpDoc = (Document)enu.Current;
                    if (tmpDoc.FullName == _pathFileManifest)
                    {
                        doc = tmpDoc;
                        doc.Activate();
                        break;
                    }
                }
                // If it is not open, walks only the project's top-level items, passes each to
                // GetManifestWp, and opens the first non-null result in its primary view.
                if (doc == null)
                {
                    //Buscamos en la lista de archivos del proyecto para tratar de abrirlo
                    var enumfi = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName).ProjectItems.GetEnumerator();
                    while (enumfi.MoveNext())
                    {
                        ProjectItem item = EnvPhoneDevice.GetManifestWp((ProjectItem)enumfi.Current);
                        if (item != null)
                        {
                            item.Open(EnvDTE.Constants.vsViewKindPrimary);
                            doc = item.Document;
                            doc.Activate();
                            break;
                        }
                    }
                }
                if (doc == null)
                {
                    // The original cursor is shown while the dialog is up, then the wait cursor is
                    // put back. Control then falls through to the final reset.
                    Cursor backcur = this.Cursor;
                    this.Cursor = oldcur;
                    MessageBox.Show(WindowsPhoneCommands.Resources.ManifNotFound, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.Cursor = backcur;
                }
                else
                {
                    // Creamos y usamos un XmlWriter para tener control total de la generación del XML incluido
                    // los espacios en blanco
                    XmlWriterSettings xmlsett = new XmlWriterSettings
                    {
                        Indent = true,
                        IndentChars = "\t",
                        OmitXmlDeclaration = true,
                        NewLineOnAttributes = false
                    };
                    // Serializes the whole document with tab indentation and no XML declaration
                    // into a string, instead of saving the XmlDocument to disk.
                    StringBuilder sb = new StringBuilder();
                    XmlWriter xwriter = XmlWriter.Create(sb, xmlsett);
                    xmlDoc.WriteContentTo(xwriter);
                    xwriter.Flush();
                    // Replaces the entire editor buffer with the new text, so what doc.Save writes
                    // is the editor's content and the open buffer matches the file. GotoLine moves
                    // the caret back to the top.
                    TextSelection sel = (TextSelection)doc.Selection;
                    sel.SelectAll();
                    sel.Insert(sb.ToString());
                    sel.GotoLine(1, false);
                    xwriter.Close();
                    doc.Save("");
                    this.Cursor = oldcur;
                    IsEnabled = true;
                    // On success the tool window is closed, and the return skips the shared reset
                    // below.
                    Package.CloseWindow(_parentWindow);
                    return;
                }
            }
            catch (Exception ex)
            {
                this.Cursor = oldcur;
                // Concatenating the exception shows its full ToString text, including the type and
                // stack trace.
                MessageBox.Show(WindowsPhoneCommands.Resources.ErrSavingFileManif + ex, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Reached after the not-found message or an exception, so the form is usable again for
            // another try.
            this.Cursor = oldcur;
            IsEnabled = true;
        }

        /// <summary>
        /// Runs only when validation passes, which shows the message box otherwise. The wait cursor
        /// and IsEnabled=false block further edits and clicks. Queuing the save at Background
        /// priority lets WPF draw those changes before the work starts. The original cursor is
        /// passed along so the save can restore it.
        /// </summary>
        private void BntSaveClick(object sender, RoutedEventArgs e)
        {
            if (ValidateValues(true))
            {
                Cursor backcur = this.Cursor;
                Cursor = Cursors.Wait;
                IsEnabled = false;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<Cursor>(BackgroundSaveManifest), backcur);                
            }
        }

        /// <summary>
        /// Uses the same two-step lookup as saving, but only activates the document and closes the
        /// tool window, so form edits not yet saved are discarded. If neither search finds the
        /// manifest, nothing happens and the window stays open.
        /// </summary>
        private void BntShowXmlClick(object sender, RoutedEventArgs e)
        {
            //Buscamos la vista XML referente al proyecto
            try
            {
                Documents dts = Package.EnvDte.Documents;
                Document doc = null;
                var enu = dts.GetEnumerator();
                while (enu.MoveNext())
                {
                    Document tmpDoc = (Document)enu.Current;
                    if (tmpDoc.FullName == _pathFileManifest)
                    {
                        doc = tmpDoc;
                        doc.Activate();
                        Package.CloseWindow(_parentWindow);
                        break;
                    }
                }
                if (doc == null)
                {
                    var enumfi = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName).ProjectItems.GetEnumerator();
                    while (enumfi.MoveNext())
                        {
                            ProjectItem item = EnvPhoneDevice.GetManifestWp((ProjectItem)enumfi.Current);
                            if (item != null)
                            {
                                item.Open(EnvDTE.Constants.vsViewKindPrimary);
                                doc = item.Document;
                                doc.Activate();
                                Package.CloseWindow(_parentWindow);
                                break;
                            }
                        }
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is shown here, unlike the save path, which shows the
                // full exception text.
                MessageBox.Show(ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
