/*
 * Drives a tool-window editor that shows a neutral .resx file next to its culture .resx files in
 * one DataGrid, fills empty culture cells through the Google or Bing engine, and writes every file
 * back. Choosing a neutral file gathers its culture files into _filesLangResources.
 * CreateResxCollection then builds one ModelResxTranslateAll row per key and one grid column per
 * culture; culture values are reached by reflection through properties named Value_xx_YY and
 * Original_xx_YY. The counters _qtdKeyOrph and _qtdTargetNOk, and the progress bar, are kept in
 * step by the edit, translate, restore, add and delete handlers. Translation runs on a
 * BackgroundWorker, and SaveResources rewrites all files before reloading the grid from disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Binding = System.Windows.Data.Binding;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using Thickness = System.Windows.Thickness;

namespace WindowsPhoneCommands.ToolWindows
{
	/// <summary>
	/// Interaction logic for PhoneTranslateResx.xaml
	/// </summary>
	public partial class PhoneTranslateResx
	{
		/// <summary>
		/// Set at the end of LoadBackground, so a later Loaded event does not repeat the setup.
		/// </summary>
		private bool _loaded;
		/// <summary>
		/// Cast to WpcTranslteToolWindow to read OwnerProject, NeutralResource and
		/// SelectedResource; stays null when the designer constructor is used.
		/// </summary>
		private readonly ToolWindowPane _parentWindow;
		private string _projectName;
		/// <summary>
		/// Project folder with a trailing backslash; prefixed to the relative names held in
		/// CboFilesResx and stripped from full paths, so both sides rely on this exact form.
		/// </summary>
		private string _rootProject;

		/// <summary>
		/// Number of orphan rows, meaning keys found in a culture file but not in the neutral file;
		/// enables ChkSync and is shown in QtdOrph.
		/// </summary>
		private int _qtdKeyOrph;
		/// <summary>
		/// Number of empty culture cells in non-orphan string rows; drives BntTran and QtdTotrans.
		/// Example: 10 neutral string keys and 2 culture files start at 20, and each non-empty
		/// culture value read lowers it by one.
		/// </summary>
		private int _qtdTargetNOk;

		/// <summary>
		/// Full paths of the culture .resx files paired with the current neutral file, filled
		/// either by the sibling search in CboFilesResxSelectionChanged or by TargetFolderDialog.
		/// </summary>
		private string[] _filesLangResources;

		// ReSharper disable RedundantNameQualifier
		private List<System.Collections.Generic.KeyValuePair<string, string>> _headerLngs;
		// ReSharper restore RedundantNameQualifier

		private BackgroundWorker _workerTranlate;

        /// <summary>
        /// Filled by PreviewCommandHandler from NewKeyResourceDialog before the grid creates a new
        /// row, then read and cleared in DgResxInitializingNewItem.
        /// </summary>
        private string _newKeyResx;
        private string _newValueResx;
        private string _newCommentResx;

		/// <summary>
		/// Used with the captured dispatcher so the worker thread can restore the cursor on the UI
		/// thread.
		/// </summary>
		private delegate void UpdateCursorDelegate(Cursor cur);

		/// <summary>
		/// Used with the captured dispatcher so the worker thread can advance the progress bar on
		/// the UI thread.
		/// </summary>
		private delegate void UpdateProgressDelegate(int value);

		/// <summary>
		/// Used only for Editor Design
		/// </summary>
		public PhoneTranslateResx()
		{
			// Loaded is not hooked here, so no setup runs and _parentWindow stays null; Package
			// would fail in this case.
			InitializeComponent();
		}

		/// <summary>
		/// Only valid with the normal constructor, because it dereferences _parentWindow.
		/// </summary>
		public WindowsPhoneCommandsPackage Package { get { return (WindowsPhoneCommandsPackage)_parentWindow.Package; } }

		/// <summary>
		/// Normal Constructor user control
		/// </summary>
		public PhoneTranslateResx(ToolWindowPane parentWindow)
		{
			_parentWindow = parentWindow;
			InitializeComponent();
			// Setup waits for Loaded, when the visual tree and its sizes exist.
			Loaded += PhoneTranslateResxLoaded;
		}

		private void PhoneTranslateResxLoaded(object sender, RoutedEventArgs e)
		{
			// The theme colours and the deferred load are applied only the first time.
			if (!_loaded)
			{
				// Wait indicator stays visible until LoadBackground collapses it.
				Waitresx.Visibility = Visibility.Visible;
				// Set Colors for VS or Blend
				Background = VsTheming.GetDialogBackground();
				Foreground = VsTheming.GetWindowText();
				DGResx.Background = VsTheming.GetDialogBackground();
				DGResx.Foreground = VsTheming.GetWindowText();
				ChkSync.Foreground = VsTheming.GetColorError();
				QtdOrph.Foreground = VsTheming.GetColorError();
				titkeyorph.Foreground = VsTheming.GetColorError();
				// The target-folder button is shown only when a neutral file has no culture files.
				BntTargetFolder.Visibility = Visibility.Hidden;
				// Queued at Background priority, so higher-priority dispatcher work such as layout
				// runs first; LoadBackground reads GrdMain.ActualWidth.
				Dispatcher.BeginInvoke(new Action(LoadBackground), DispatcherPriority.Background, null);
			}
		}

		private void LoadBackground()
		{
			// The control only works inside a WpcTranslteToolWindow; any other parent makes this
			// cast throw.
			var winPar = (WpcTranslteToolWindow)_parentWindow;

			_projectName = winPar.OwnerProject;

			_parentWindow.Caption = WindowsPhoneCommands.Resources.TitleTranslateResx + " (" + _projectName + ")";

			// The engine logo follows the saved setting; an engine value not listed here hides the
			// logo.
			switch (UserSettings.Current.EngineTranslate)
			{
				case EngineTranslate.Google:
					Engine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/google_logo.png", UriKind.RelativeOrAbsolute));
					break;
				case EngineTranslate.Bing:
					Engine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/bing_logo.png", UriKind.RelativeOrAbsolute));
					break;
				default:
					Engine.Visibility = Visibility.Collapsed;
					break;
			}

			// Load Project for Neutral Resource FilePath.
			Project project = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName);

			// Root folder project
			var dirinfo = new FileInfo(project.FullName).Directory;
			// When the project file has no parent folder, _rootProject stays null and later
			// concatenations yield only the relative name.
			if (dirinfo != null)
			{
				_rootProject = dirinfo.FullName + "\\";
			}

			// Ajust DataGrid Width
			DGResx.Width = GrdMain.ActualWidth - 30;
			// Same sizing as TranslateResxControlSizeChanged, applied once before any resize
			// event.
			GrdCmd.Width = GrdMain.ActualWidth - 30;

			// Load Languages Project
			CboPrjLng.ItemsSource = EnvPhoneDevice.PhoneLanguageSupport().Values.ToArray();
			CboPrjLng.SelectedItem = EnvPhoneDevice.GetValuePhoneLanguageSupport(winPar.NeutralResource);

			if (CboPrjLng.SelectedItem != null)
			{
				// Once the neutral language is known it is locked, and the neutral .resx files of
				// the project fill the file combo.
				CboPrjLng.IsEnabled = false;

				List<string> l = EnvPhoneDevice.GetListNeutralResourcesFromProject(project);
				CboFilesResx.ItemsSource = l;
				// Cleared first so that a later selection always raises
				// CboFilesResxSelectionChanged.
				CboFilesResx.SelectedItem = null;

				if (CboFilesResx.Items.Count == 1)
				{
					// With a single file, selecting it at once raises SelectionChanged and loads
					// the grid.
					CboFilesResx.SelectedIndex = 0;
				}

				//	Select ResourceFile from OwnerProject.
				if (CboFilesResx.Items.Count > 1)
				{
					// SelectedResource may name a culture file; its culture segment is removed to
					// find the neutral name. Example: "Resources\AppResources.fr-FR.resx" with
					// "fr-FR" gives i at ".fr-FR.", s = "Resources\AppResources", and the last "."
					// adds ".resx", giving "Resources\AppResources.resx".
					if (winPar.SelectedResource != null)
					{
						string sr = winPar.SelectedResource.Replace(_rootProject, "");

						foreach (string lng in EnvPhoneDevice.PhoneLanguageSupport().Keys.ToArray())
						{
							int i = sr.IndexOf("." + lng + ".", StringComparison.InvariantCultureIgnoreCase);
							if (i < 0)
							{
								// Falls back to the two-letter form, so "AppResources.fr.resx"
								// also matches the code "fr-FR".
								i = sr.IndexOf("." + lng.Substring(0, 2) + ".", StringComparison.InvariantCultureIgnoreCase);
							}

							// A match at index 0 is not accepted; only a segment after some file
							// name counts.
							if (i > 0)
							{
								var s = sr.Substring(0, i);
								// LastIndexOf finds the extension, so only the text from the final
								// dot onward is appended.
								i = sr.LastIndexOf(".", StringComparison.Ordinal);
								s = s + sr.Substring(i);
								CboFilesResx.SelectedItem = s;
								break;
							}
						}

						// No culture segment was found, so the selected resource is taken as the
						// neutral file itself.
						if (CboFilesResx.SelectedItem == null)
						{
							CboFilesResx.SelectedItem = sr;
						}
					}
				}
			}
			else
			{
				// Without a neutral language no file can be chosen.
				CboFilesResx.IsEnabled = false;
			}

			// Marks any still-empty combo with the error border.
			ValidateFields();
			IsEnabled = true;
			Waitresx.Visibility = Visibility.Collapsed;
			_loaded = true;
		}

		private void TranslateResxControlSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the grid and the command bar 30 pixels narrower than GrdMain, as in
			// LoadBackground.
			DGResx.Width = GrdMain.ActualWidth - 30;
			GrdCmd.Width = GrdMain.ActualWidth - 30;
		}

		private void CboFilesResxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//	Validate We are goind to fill the DataGrid.
			DGResx.ItemsSource = null;
			// The grid is emptied before the checks, so every early return leaves an empty grid.
			DGResx.Columns.Clear();
			BntTargetFolder.Visibility = Visibility.Hidden;

			// A cleared selection adds no item, so nothing is loaded.
			if (e.AddedItems == null)
			{
				return;
			}

			if (e.AddedItems.Count == 0)
			{
				return;
			}

			// Without a neutral language the culture files cannot be paired.
			if (CboPrjLng.SelectedIndex == -1)
			{
				return;
			}

			Project project = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName);
			// Combo items are paths relative to the project folder.
			string filename = _rootProject + (string)e.AddedItems[0];
			var fi = new FileInfo(filename);
			// Base name without the extension, e.g. "AppResources.resx" gives "AppResources";
			// culture files must start with it.
			string fname = fi.Name.Replace(fi.Extension, "");

			var files = new List<string>();
			// Looks up the project folder item that matches the file's folder relative to the
			// project root.
			ProjectItem folderproject = EnvPhoneDevice.FolderExistProject(project, fi.Directory.FullName.Replace(_rootProject, ""));

			// Selected file is in root project
			if (folderproject == null && fi.Directory.FullName + "\\" == _rootProject)
			{
				// Neutral file in the project root: top-level project items are kept when their
				// name starts with the base name, ends with the same extension and is not the
				// neutral file, e.g. "AppResources.fr-FR.resx".
				files.AddRange((from projectItem in project.ProjectItems.OfType<ProjectItem>() select projectItem.Properties.Item("FullPath").Value.ToString() into fullname select new FileInfo(fullname) into finf where finf.Name.StartsWith(fname) && (finf.Name.EndsWith(fi.Extension) && finf.Name != fi.Name) select finf.FullName).ToList());
			}
			else
			{
				//	search culture resource in .resx full path selected 
				if (folderproject != null)
				{
					// Same filter applied to the items of the project folder that holds the
					// neutral file.
					files.AddRange((from ProjectItem projectItem in folderproject.ProjectItems.OfType<ProjectItem>() select projectItem.Properties.Item("FullPath").Value.ToString() into fullname select new FileInfo(fullname) into finf where finf.Name.StartsWith(fname) && (finf.Name.EndsWith(fi.Extension) && finf.Name != fi.Name) select finf.FullName).ToList());
				}
			}

			// save resources language culture not Neutras.
			_filesLangResources = files.ToArray();

			// No culture file was found: the combos stay usable and the target-folder button lets
			// the user choose culture files through BntTargetFolderClick.
			if (_filesLangResources.Length == 0)
			{
				CboPrjLng.IsEnabled = true;
				CboFilesResx.IsEnabled = true;
				BntTargetFolder.Visibility = Visibility.Visible;
			}
			else
			{
				// The grid is built only when both combos are valid; the combos stay locked until
				// BntNewTargetClick.
				if (ValidateFields() == 0)
				{
					CboPrjLng.IsEnabled = false;
					CboFilesResx.IsEnabled = false;
					Cursor oldcur = Cursor;
					Cursor = Cursors.Wait;
					// CreateResxCollection restores the saved cursor itself.
					CreateResxCollection(fi.FullName, oldcur);
				}
			}
		}

		/// <summary>
		/// Returns 1 when the control has an error and 0 otherwise, so ValidateFields can add the
		/// results. On error the current border brush is kept in Tag and replaced by the error
		/// brush; the brush comparison is by reference, so a repeated call with the same error
		/// brush keeps the saved brush.
		/// </summary>
		private static int Adorne(Control control, bool error, string tootip)
		{
			if (error)
			{

				var errorBrush = VsTheming.GetColorError();

				if (control.BorderBrush != errorBrush)
				{
					control.Tag = control.BorderBrush;
					control.BorderBrush = errorBrush;
					control.ToolTip = tootip;
				}

				return 1;
			}


			// Restores the brush saved in Tag, only when one was saved and is not already shown.
			if (control.BorderBrush != control.Tag && control.Tag != null)
			{
				control.BorderBrush = (Brush)control.Tag;
				control.ToolTip = null;
			}
			return 0;
		}

		/// <summary>
		/// Error count from 0 to 2; 0 means both the neutral language and the neutral file are
		/// chosen.
		/// </summary>
		private int ValidateFields()
		{
			int errors = 0;
			errors += Adorne(CboPrjLng, CboPrjLng.SelectedItem == null, WindowsPhoneCommands.Resources.RequiredField);
			errors += Adorne(CboFilesResx, CboFilesResx.SelectedItem == null, WindowsPhoneCommands.Resources.RequiredField);
			return errors;
		}

		private void CboFilesResxLostFocus(object sender, RoutedEventArgs e)
		{
			// Skipped while the drop-down is open, so moving focus into the popup does not mark
			// the field.
			if (CboFilesResx.IsDropDownOpen)
			{
				return;
			}
			ValidateFields();
		}

		private void CboPrjLngLostFocus(object sender, RoutedEventArgs e)
		{
			if (CboPrjLng.IsDropDownOpen)
			{
				return;
			}
			ValidateFields();
		}

		/// <summary>
		/// Reads the neutral file, then each culture file in _filesLangResources, into one row
		/// list, rebuilds all grid columns and sets the counters and progress bar. Any exception
		/// empties the grid and shows its message. Called on a neutral file selection, after the
		/// target-folder dialog and after each save.
		/// </summary>
		private void CreateResxCollection(string neutalfilename, Cursor oldcur)
		{
			try
			{
				// Counters start again, since this method also reloads after a save.
				_qtdKeyOrph = 0;
				_qtdTargetNOk = 0;

				// Important: use Generics List to very better performance. ArrayList or DataTable is very very very slow.
				List<ModelResxTranslateAll> collectionResx = new List<ModelResxTranslateAll>();
				// Rebuilt on each load; the columns, the translation loop and SaveResources all
				// iterate it.
				_headerLngs = new List<System.Collections.Generic.KeyValuePair<string, string>>();

				// get neutral resource
				ITypeResolutionService typeres = null;
				// For future improvements: Object ResXResourceSet have individual keys and values and better performance
				var reader = new ResXResourceReader(neutalfilename) { UseResXDataNodes = true }; // I need to extract FileRef of Image and other
				// if not load, I can't recover this information. 

				int qtdtotalnk = 0;

				// first read columns neutal Resources
				foreach (DictionaryEntry d in reader)
				{
					qtdtotalnk++;
					bool isValidString = true;
					var node = (ResXDataNode)d.Value;

					object sourcevalue = string.Empty;

					//throws exception if no value is in the resx 
					try
					{
						// A null value becomes an empty string; a value that cannot be resolved
						// throws and marks the entry as a non-string node.
						sourcevalue = node.GetValue(typeres) ?? string.Empty;
					}
					catch
					{
						isValidString = false;
					}

					var row = new ModelResxTranslateAll();
					row.KeyOrphans = false;
					row.Key = d.Key.ToString();
					row.Comment = node.Comment;

					if (isValidString)
					{
						row.IsValidString = true;
						// SourceValue is the edited neutral text; OriginalValue is the baseline
						// used for restore and change checks.
						row.SourceValue = sourcevalue.ToString();
						row.OriginalValue = sourcevalue.ToString();
					}
					else
					{
						row.IsValidString = false;
						// A non-string entry shows its file reference and keeps the node itself as
						// OriginalValue, so SaveResources writes it back unchanged.
						row.SourceValue = node.FileRef.ToString();
						row.OriginalValue = node;
						// Non-string entries are not counted among the cells to translate.
						qtdtotalnk--;
					}

					collectionResx.Add(row);
				}

				reader.Close();

				// Supported language codes, tried in dictionary order.
				var ctrllng = EnvPhoneDevice.PhoneLanguageSupport().Keys.ToArray();
				int qtdticket = 0, qtdtarget = 0;

				// read columns other language
				foreach (string file in _filesLangResources)
				{
					var fi = new FileInfo(file);
					string filename = fi.Name;
					string lngfound = string.Empty;
					foreach (string t in ctrllng)
					{
						// Same culture detection as LoadBackground: first ".code.", then the
						// two-letter ".xx."; the first supported code that matches wins and names
						// the column.
						int i = filename.IndexOf("." + t + ".", StringComparison.InvariantCultureIgnoreCase);
						if (i < 0)
						{
							i = filename.IndexOf("." + t.Substring(0, 2) + ".", StringComparison.InvariantCultureIgnoreCase);
						}
						if (i > 0)
						{
							lngfound = t;
							break;
						}
					}

					// A file whose name holds no recognised code gets no column and is not saved.
					if (!string.IsNullOrEmpty(lngfound))
					{
						string lname = EnvPhoneDevice.GetValuePhoneLanguageSupport(lngfound);

						if (string.IsNullOrEmpty(lname))
						{
							lname = WindowsPhoneCommands.Resources.Unknown;
						}
						_headerLngs.Add(new System.Collections.Generic.KeyValuePair<string, string>(lngfound, lname));

						// Property names come from the code with hyphens turned to underscores,
						// e.g. "pt-BR" gives "Value_pt_BR" and "Original_pt_BR"; without such a
						// property on ModelResxTranslateAll the reflection call fails and the
						// outer catch reports it.
						string value = "Value_" + lngfound.Replace("-", "_");
						string original = "Original_" + lngfound.Replace("-", "_");

						reader = new ResXResourceReader(file) { UseResXDataNodes = true }; // I need to extract FileRef of Image and other

						// if not load, I can't recover this information. 

						_qtdTargetNOk += qtdtotalnk;
						// qtdticket becomes the progress maximum and qtdtarget the progress value.
						qtdticket += qtdtotalnk;

						//	for better performance, I will look compare to grab key I leave IDictionaryEnumerator 
						//	instead foreach (DictionaryEntry d in reader)

						IDictionaryEnumerator entries = reader.GetEnumerator();

						try
						{
							while (entries.MoveNext())
							{
								DictionaryEntry d = entries.Entry;
								var node = (ResXDataNode)d.Value;
								// Linear, case-sensitive key lookup over all rows, including
								// orphan rows added by earlier culture files.
								ModelResxTranslateAll ch = collectionResx.FirstOrDefault(i => i.Key == d.Key.ToString());

								if (ch != null)
								{
									// update
									if (ch.IsValidString)
									{
										// This read has no own try block, so a culture value that
										// cannot be resolved ends the whole load in the outer
										// catch.
										object sourcevalue = node.GetValue(typeres);
										ch.GetType().GetProperty(value).SetValue(ch, sourcevalue.ToString(), null);
										ch.GetType().GetProperty(original).SetValue(ch, sourcevalue.ToString(), null);
										if (!string.IsNullOrEmpty(sourcevalue.ToString()))
										{
											// Only a non-empty culture value counts as translated.
											_qtdTargetNOk--;
											qtdtarget++;
										}
									}
									else
									{
										// For non-string rows the culture column shows the file
										// reference and keeps the node for saving.
										ch.GetType().GetProperty(value).SetValue(ch, node.FileRef.ToString(), null);
										ch.GetType().GetProperty(original).SetValue(ch, node, null);
									}
								}
								else
								{
									//not exist key in neutral resource. I can remove this its orphens
									bool isValidString = true;

									object sourcevalue = string.Empty;

									//throws exception if no value is in the resx 
									try
									{
										sourcevalue = node.GetValue(typeres);
									}
									catch
									{
										isValidString = false;
									}

									// A key not present in any existing row becomes an orphan; if
									// a later culture file has the same key, the lookup above
									// finds this row and fills it instead.
									_qtdKeyOrph++;
									var row = new ModelResxTranslateAll();
									row.KeyOrphans = true;
									row.Key = d.Key.ToString();

									if (isValidString)
									{
										row.IsValidString = true;
										row.GetType().GetProperty(value).SetValue(row, sourcevalue.ToString(), null);
										row.GetType().GetProperty(original).SetValue(row, sourcevalue.ToString(), null);
									}
									else
									{
										row.IsValidString = false;
										row.GetType().GetProperty(value).SetValue(row, node.FileRef.ToString(), null);
										row.GetType().GetProperty(original).SetValue(row, node, null);
									}
									// Orphans are inserted at the start of the list, so they
									// appear above the neutral keys.
									collectionResx.Insert(0, row);
								}
							}
						}
						finally
						{
							// The enumerator is disposed only when it implements IDisposable.
							var disposable = entries as IDisposable;
							if (disposable != null) disposable.Dispose();
						}

						reader.Close();
					}
				}

				// Columns are rebuilt on each load, because the set of cultures can change.
				DGResx.Columns.Clear();

				// Set Style Columns

				var hstyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
				hstyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
				hstyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
				hstyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.NoWrap));
				hstyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(5)));

				// Display style for text cells: wrapped and vertically centred.
				var mstyle = new Style(typeof(TextBlock));
				mstyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
				mstyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
				mstyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(5)));

				// Editing style for text cells, matching the display style.
				var estyle = new Style(typeof(TextBox));
				estyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
				estyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
				estyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(5)));

				// Both checkbox styles disable the box, so the orphan flag cannot be changed from
				// the grid.
				var estylecheck = new Style(typeof(CheckBox));
				estylecheck.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
				estylecheck.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
				estylecheck.Setters.Add(new Setter(IsEnabledProperty, false));

				var stylecheck = new Style(typeof(CheckBox));
				stylecheck.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
				stylecheck.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
				stylecheck.Setters.Add(new Setter(IsEnabledProperty, false));

				// Column 0 is the orphan flag, column 1 the key, column 2 the neutral value and
				// columns from 3 on the cultures; the edit, menu and delete handlers depend on
				// these display indexes.
				var chkcolumn = new DataGridCheckBoxColumn
				{
					CanUserReorder = false,
					CanUserResize = false,
					Header = WindowsPhoneCommands.Resources.XOrphans,
					Binding = new Binding("KeyOrphans"),
					MinWidth = 50,
					IsReadOnly = false,
					ElementStyle = stylecheck,
					EditingElementStyle = estylecheck,
					HeaderStyle = hstyle
				};

				DGResx.Columns.Add(chkcolumn);

				// Set Columns
				var txtcolumns = new DataGridTextColumn
				{
					CanUserReorder = false,
					CanUserResize = false,
					Header = WindowsPhoneCommands.Resources.XColKey,
					Binding = new Binding("Key"),
					IsReadOnly = false,
					MinWidth = 170,
					Width = new DataGridLength(20, DataGridLengthUnitType.Star),
					ElementStyle = mstyle,
					EditingElementStyle = estyle,
					HeaderStyle = hstyle
				};

				DGResx.Columns.Add(txtcolumns);

				// Resource Culture Neutral
				txtcolumns = new DataGridTextColumn
				{
					CanUserReorder = false,
					CanUserResize = false,
					Header = CboPrjLng.Text,
					Binding = new Binding("SourceValue"),
					IsReadOnly = false,
					MinWidth = 200,
					Width = new DataGridLength(40, DataGridLengthUnitType.Star),
					ElementStyle = mstyle,
					EditingElementStyle = estyle,
					HeaderStyle = hstyle
				};

				DGResx.Columns.Add(txtcolumns);

				// Resource  Priority First : Owner
				var winPar = (WpcTranslteToolWindow)_parentWindow;
				string langpriority = string.Empty;

				if (!string.IsNullOrEmpty(winPar.SelectedResource))
				{
					string filename = new FileInfo(winPar.SelectedResource).Name;
					foreach (System.Collections.Generic.KeyValuePair<string, string> lng in _headerLngs)
					{
						bool islng = false;
						// Tries the full code first, then the two-letter form, as in the load
						// loop.
						if (filename.Contains("." + lng.Key + "."))
						{
							islng = true;
						}
						else
						{
							if (filename.Contains("." + lng.Key.Substring(0, 2) + "."))
							{
								islng = true;
							}
						}

						if (islng)
						{
							string value = "Value_" + lng.Key.Replace("-", "_");
							txtcolumns = new DataGridTextColumn
							{
								CanUserReorder = true,
								CanUserResize = false,
								Header = lng.Value,
								Binding = new Binding(value),
								IsReadOnly = false,
								MinWidth = 200,
								Width = new DataGridLength(40, DataGridLengthUnitType.Star),
								ElementStyle = mstyle,
								EditingElementStyle = estyle,
								HeaderStyle = hstyle
							};
							DGResx.Columns.Add(txtcolumns);
							langpriority = lng.Key;
							break;
						}
					}
				}

				// The remaining cultures follow in _headerLngs order, skipping the one already
				// added.
				foreach (System.Collections.Generic.KeyValuePair<string, string> lng in _headerLngs)
				{
					if (lng.Key != langpriority)
					{
						string value = "Value_" + lng.Key.Replace("-", "_");
						txtcolumns = new DataGridTextColumn
						{
							CanUserReorder = true,
							CanUserResize = false,
							Header = lng.Value,
							Binding = new Binding(value),
							IsReadOnly = false,
							MinWidth = 200,
							Width = new DataGridLength(40, DataGridLengthUnitType.Star),
							ElementStyle = mstyle,
							EditingElementStyle = estyle,
							HeaderStyle = hstyle
						};
						DGResx.Columns.Add(txtcolumns);
					}
				}

				// Translation is offered only while empty culture cells remain; deleting orphans
				// only when orphans exist.
				BntTran.IsEnabled = _qtdTargetNOk > 0;
				BntNewTarget.IsEnabled = true;
				BntSave.IsEnabled = true;
				ChkSync.IsEnabled = _qtdKeyOrph > 0; // Enabled delete

				QtdOrph.Text = _qtdKeyOrph.ToString(CultureInfo.InvariantCulture);
				QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
				PrgbarTrans.Minimum = 0;
				// Example: 2 culture files with 10 string keys each give a maximum of 20, and the
				// value is the number of non-empty culture cells found.
				PrgbarTrans.Maximum = qtdticket;
				PrgbarTrans.Value = qtdtarget;

				// if come here is all right. Refresh items and column
				DGResx.ItemsSource = null;
				// The orphan, key and neutral columns stay fixed while culture columns scroll.
				DGResx.FrozenColumnCount = 3;
				// The previous list is detached first, and the new list is bound after the columns
				// are in place.
				DGResx.ItemsSource = collectionResx;
			}
			catch (Exception ex)
			{
				// On failure the grid is left empty and the message shown.
				Cursor = oldcur;
				DGResx.ItemsSource = null;
				MessageBox.Show(ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			Cursor = oldcur;
			// Re-enables the control, which BntTargetFolderClick and SaveResources disable before
			// calling this method.
			IsEnabled = true;
		}

		/// <summary>
		/// Orphan string rows use the error colour, non-string rows the disabled text colour,
		/// others the normal text colour.
		/// </summary>
		private void DgResxLoadingRow(object sender, DataGridRowEventArgs e)
		{
			//put red in row orfan
			if (e.Row.Item is ModelResxTranslateAll row)
            {
                if (row.IsValidString)
				{
					e.Row.Foreground = row.KeyOrphans ? VsTheming.GetColorError() : VsTheming.GetWindowText();
				}
				else
				{
					e.Row.Foreground = VsTheming.GetWindowDisabledText();
				}
			}
		}

		/// <summary>
		/// The same button starts a translation or cancels the running one.
		/// </summary>
		private void BntTranClick(object sender, RoutedEventArgs e)
		{
			// in the middle a Translate, I'm ordering cancel
			if (_workerTranlate != null)
			{
				// A cancel is already pending, so a further click does nothing.
				if (_workerTranlate.IsBusy && _workerTranlate.CancellationPending)
				{
					return;
				}

				if (_workerTranlate.IsBusy)
				{
					_workerTranlate.CancelAsync();
					return;
				}
			}

			// Stops when the engine is not configured or the password check fails.
			if (!CanTranslate())
			{
				return;
			}

			// save state button
			Cursor oldcur = Cursor;
			bool stateNewtarget = BntNewTarget.IsEnabled;
			bool stateChkSync = ChkSync.IsEnabled;
			bool stateSave = BntSave.IsEnabled;

			BntNewTarget.IsEnabled = false;
			ChkSync.IsEnabled = false;
			BntSave.IsEnabled = false;
			// The button caption switches to the cancel text while the worker runs.
			TextRunTranslation.Text = WindowsPhoneCommands.Resources.CancelTrans;
			// The grid is read-only while the worker writes into the rows.
			DGResx.IsReadOnly = true;

			var owner = (string)CboPrjLng.SelectedItem;

			// The neutral display name is turned back into its language code for the engine.
			string sourcelng = EnvPhoneDevice.GetKeyPhoneLanguageSupport(owner);

			// Captured so the worker thread can post UI updates.
			Dispatcher pdDispatcher = Dispatcher;

			_workerTranlate = new BackgroundWorker { WorkerSupportsCancellation = true };

			// Runs when the worker ends, whether it finished, was cancelled or failed, and brings
			// the controls back to their saved states.
			_workerTranlate.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs args)
				{
					Cursor = oldcur;
					// Refreshes the grid so values written by reflection in DoWork are shown.
					DGResx.Items.Refresh();
					DGResx.IsReadOnly = false;
					BntNewTarget.IsEnabled = stateNewtarget;
					ChkSync.IsEnabled = stateChkSync;
					BntSave.IsEnabled = stateSave;
					TextRunTranslation.Text = WindowsPhoneCommands.Resources.XRunTranslation;
					// Re-evaluated because the translated cells lowered the counter.
					BntTran.IsEnabled = _qtdTargetNOk > 0;
					IsEnabled = true;
				};

			_workerTranlate.DoWork += delegate(object ws, DoWorkEventArgs args)
				{
					try
					{
						// Walks the rows in grid order and stops at the next row or culture once
						// cancellation is requested.
						foreach (object q in DGResx.Items)
						{
							if (_workerTranlate.CancellationPending || args.Cancel)
							{
								args.Cancel = true; // se o trabalhador cancelou, ele mesmo deve confirmar o cancelamento
								break;
							}

							var row = q as ModelResxTranslateAll;
							if (row == null)
							{
								continue;
							}

							// Orphans and non-string rows are never translated.
							if (row.KeyOrphans || !row.IsValidString)
							{
								continue;
							}

							object sourcevalue = row.SourceValue ?? string.Empty;

							// Rows with an empty neutral value have nothing to translate.
							if (string.IsNullOrEmpty(sourcevalue.ToString()))
							{
								continue;
							}

							foreach (System.Collections.Generic.KeyValuePair<string, string> lng in _headerLngs)
							{
								Type t = row.GetType();
								string Value = "Value_" + lng.Key.Replace("-", "_");

								if (_workerTranlate.CancellationPending)
								{
									args.Cancel = true; // se o trabalhador cancelou, ele mesmo deve confirmar o cancelamento
									break;
								}

								// Only empty cells are translated; values already present are
								// kept.
								object resvalue = t.GetProperty(Value).GetValue(row, null) ?? string.Empty;

								// Update only cell empty
								if (!string.IsNullOrEmpty(resvalue.ToString()))
								{
									continue;
								}

								string targetlng = lng.Key;

								string s;
								string errmsg;

								// TranslateText passes only the first two letters of each code to
								// the engine.
								s = TranslateText(sourcevalue.ToString(), sourcelng, targetlng, out errmsg);

								// when process translate, throw error in webservice... invalit application id in microsoft
								if (!string.IsNullOrEmpty(errmsg))
								{
									// An engine error stops the whole run through the catch below;
									// cells already translated keep their new values.
									throw new Exception(errmsg);
								}

								if (!string.IsNullOrEmpty(s))
								{
									t.GetProperty(Value).SetValue(row, s, null);
									// Each translated cell lowers the counter by one and posts a
									// progress step of 1.
									_qtdTargetNOk--;
									pdDispatcher.BeginInvoke(new UpdateProgressDelegate(UpdateProgress), 1);
								}
							}
						}
					}
					catch (Exception)
					{
						// Marks the run as cancelled, restores the cursor on the UI thread and
						// reports an engine error.
						args.Cancel = true;
						pdDispatcher.BeginInvoke(new UpdateCursorDelegate(UpdateCursor), oldcur);
						MessageBox.Show(WindowsPhoneCommands.Resources.ErrEngine, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					}
				};
			_workerTranlate.RunWorkerAsync();
		}

		/// <summary>
		/// The checks made before any translation: Bing needs its credentials, and the password
		/// prompt, when set, must be answered with the stored password.
		/// </summary>
		private static bool CanTranslate()
		{
			switch (UserSettings.Current.EngineTranslate)
			{
				case EngineTranslate.Google:
					break;
				case EngineTranslate.Bing:
					if (!UserSettings.Current.HasBingCredencial)
					{
						var bingInfo = new BingTranslatorInfoDialog();
						bingInfo.ShowModal();
						return false;
					}
					break;
				default:
					// Engines other than Google and Bing are rejected.
					throw new ArgumentOutOfRangeException();
			}

			// Security: prompt pwd.
			if (UserSettings.Current.PromptPwd)
			{
				var dlg = new PwdDialog();
				dlg.ShowModal();
				// An empty answer to the password prompt refuses translation.
				if (string.IsNullOrEmpty(dlg.Key))
				{
					MessageBox.Show(WindowsPhoneCommands.Resources.PwdEmpty, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}

                // The typed password is compared with the stored password after decryption; any
                // difference refuses translation.
                if (dlg.Key != EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"))
                {
                    MessageBox.Show(WindowsPhoneCommands.Resources.PwdInvalid, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The text translated by the engine of the settings; errmsg tells of an engine error.
		/// </summary>
		private static string TranslateText(string text, string sourcelng, string targetlng, out string errmsg)
		{
			switch (UserSettings.Current.EngineTranslate)
			{
				case EngineTranslate.Google:
					// Codes are cut to two letters, e.g. "fr-FR" becomes "fr".
					return GoogleTranslate.TranslateText(text, sourcelng.Substring(0, 2), targetlng.Substring(0, 2), out errmsg);
				case EngineTranslate.Bing:
					return BingTranslate.TranslateText(text, sourcelng.Substring(0, 2), targetlng.Substring(0, 2), out errmsg);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void UpdateCursor(Cursor cur)
		{
			// Called through the dispatcher from the worker's catch block.
			Cursor = cur;
		}

		private void UpdateProgress(int value)
		{
			QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
			// Adds the given step to the bar and shows the current untranslated count.
			PrgbarTrans.Value += value;
		}

		private void DgResxBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Orphan rows and non-string rows cannot be edited.
			if (e.Row.Item is ModelResxTranslateAll row)
            {
                if (row.KeyOrphans)
				{
					e.Cancel = true; //view key orphan no edited
				}
				else if (!row.IsValidString)
				{
					e.Cancel = true; // resource is a node not string not editable
				}
			}

			// Edits on the checkbox column are committed at once.
			if (e.Column.DisplayIndex == 0)
			{
				//Force update checkbox
				DGResx.CommitEdit();
			}
			// Keeps the translate button in step with the counter.
			BntTran.IsEnabled = _qtdTargetNOk > 0;
		}

		private void DgResxPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// disable all columns readonly.
			if (e.Column.DisplayIndex == 0)
			{
				// The orphan checkbox stays disabled even in edit mode.
				var checkb = e.EditingElement as CheckBox;
				checkb.IsEnabled = false; // no edit key orphans
			}
			else
			{
				((TextBox)e.EditingElement).TextWrapping = TextWrapping.Wrap;
			}
		}

		private void RefreshItens()
		{
			// Queued at ApplicationIdle after changes made by reflection, so the grid shows them
			// and the counter is shown again.
			DGResx.Items.Refresh();
			QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Checks and applies an edit before it is committed: a key must be non-empty and unique, a
		/// neutral value non-empty; a changed neutral value clears all filled culture cells of the
		/// row, and culture edits adjust the untranslated counter.
		/// </summary>
		private void DgResxCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			if (e.Row.Item is ModelResxTranslateAll row)
            {
                bool update = false;
				bool sourchange = false;

				string k = string.Empty;

				// SortMemberPath holds the binding path of the column, e.g. "Value_fr_FR".
				string field = e.Column.SortMemberPath; //get name column orign value field edited 

				// field have to be a source value. work whit name
				if (e.Column.DisplayIndex == 0 || e.Column.DisplayIndex == 1)
				{
					k = field;
				}

				if (e.Column.DisplayIndex == 1)
				{
					// Only the key column sets sourchange, which triggers the empty and duplicate
					// checks.
					sourchange = true; // change key not rejected
				}
				else
				{
					if (field == "SourceValue")
					{
						// A neutral edit is compared with OriginalValue, and update marks it as a
						// neutral change.
						k = "OriginalValue";
						update = true;
					}
					else if (field.StartsWith("Value_"))
					{
						// A culture edit uses its own baseline, e.g. "Value_fr_FR" gives
						// "Original_fr_FR".
						k = "Original_" + field.Replace("Value_", "");
					}
				}

				// sourcefieledit is the baseline; sourcevalue is the bound property, which still
				// holds the value from before this edit.
				object sourcefieledit = row.GetType().GetProperty(k).GetValue(row, null) ?? string.Empty;
				object sourcevalue = row.GetType().GetProperty(field).GetValue(row, null) ?? string.Empty;
				string stringeditvalue;

				if (e.EditingElement is TextBox)
				{
					stringeditvalue = ((TextBox)e.EditingElement).Text;
					// A value made only of whitespace counts as empty.
					if (stringeditvalue.Trim().Length == 0)
					{
						stringeditvalue = string.Empty;
					}
				}
				else
				{
					// For a non-text editor the baseline stands in as the new value.
					stringeditvalue = sourcefieledit.ToString();
				}

				//Reject Empty value
				if (sourchange && string.IsNullOrEmpty(stringeditvalue))
				{
					MessageBox.Show(WindowsPhoneCommands.Resources.ErrEmptyKeyValue, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					((TextBox)e.EditingElement).Text = sourcevalue.ToString();
					return;
				}

				// Reject keys values
				if (sourchange)
				{
					// Keys are compared case-insensitively, so "Title" clashes with "title"; a
					// match with the selected row itself is not a conflict.
					bool keyexists = false;
					foreach (object item in DGResx.Items)
					{
						var ro = item as ModelResxTranslateAll;
						if (ro != null)
                        {
                            if (ro.Key.ToLower() == stringeditvalue.ToLower())
							{
								if (!ro.Equals(DGResx.SelectedItem))
								{
									keyexists = true;
								}
								break;
							}
						}
					}

					if (keyexists)
					{
						MessageBox.Show(WindowsPhoneCommands.Resources.ErrKeyExists, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
						((TextBox)e.EditingElement).Text = sourcevalue.ToString();
						return;
					}
				}

				if (sourchange)
				{
					// The new key is written at once.
					row.Key = stringeditvalue;
				}
				else
				{
					// The neutral value cannot be emptied; the editor text is put back.
					if (update && string.IsNullOrEmpty(stringeditvalue))
					{
						MessageBox.Show(WindowsPhoneCommands.Resources.ErrEmptyValueNeutralResx, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
						((TextBox)e.EditingElement).Text = sourcevalue.ToString();
						return;
					}

					// update text, object save
					var el = e.EditingElement as TextBox;
					if (el != null)
					{
						el.Text = stringeditvalue;
					}

					// update fileref neutral change, change all culture. Valid only reference equals.
					if (!string.IsNullOrEmpty(sourcefieledit.ToString()))
					{
						if (sourcefieledit.Equals(sourcevalue))
						{
							if (!sourcefieledit.Equals(stringeditvalue))
							{
								if (update)
								{
									for (int i = 3; i < DGResx.Columns.Count; i++)
									{
										var col = DGResx.Columns[i];
										object source = row.GetType().GetProperty(col.SortMemberPath).GetValue(row, null) ?? string.Empty;
										if (!string.IsNullOrEmpty(source.ToString()))
										{
											_qtdTargetNOk++;
											row.GetType().GetProperty(col.SortMemberPath).SetValue(row, null, null);
										}
									}
									// Queued so the cleared cells appear after the edit is
									// committed.
									Dispatcher.BeginInvoke(new Action(RefreshItens), DispatcherPriority.ApplicationIdle, null);
								}
							}
						}
						else
						{
							if (!sourcefieledit.Equals(stringeditvalue))
							{
								if (update)
								{
									for (int i = 3; i < DGResx.Columns.Count; i++)
									{
										var col = DGResx.Columns[i];
										object source = row.GetType().GetProperty(col.SortMemberPath).GetValue(row, null) ?? string.Empty;
										if (!string.IsNullOrEmpty(source.ToString()))
										{
											_qtdTargetNOk++;
											row.GetType().GetProperty(col.SortMemberPath).SetValue(row, null, null);
										}
									}
									Dispatcher.BeginInvoke(new Action(RefreshItens), DispatcherPriority.ApplicationIdle, null);
								}
							}
						}
					}

					// Culture edits move the counter: empty to filled gives -1, filled to empty
					// gives +1, and filled to other text leaves it unchanged.
					if (!update)
					{
						//update status, culture column not neutral resource
						if (string.IsNullOrEmpty(sourcevalue.ToString()) && !string.IsNullOrEmpty(stringeditvalue))
						{
							_qtdTargetNOk--;
						}
						if (!string.IsNullOrEmpty(sourcevalue.ToString()) && string.IsNullOrEmpty(stringeditvalue))
						{
							_qtdTargetNOk++;
						}
					}

					// The counter display and the translate button are updated after every
					// accepted value edit.
					BntTran.IsEnabled = _qtdTargetNOk > 0;
					QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		private void BntNewTargetClick(object sender, RoutedEventArgs e)
		{
			// Asks before leaving when orphans are set to be deleted or untranslated cells remain.
			if ((_qtdKeyOrph > 0 && ChkSync.IsChecked.Value) || _qtdTargetNOk > 0)
			{
				var dr = MessageBox.Show(WindowsPhoneCommands.Resources.QSaveDelOrphNotTranslated, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

				if (dr == MessageBoxResult.No)
				{
					return;
				}
			}

			// all right -  New Target
			_qtdKeyOrph = 0;
			_qtdTargetNOk = 0;
			_filesLangResources = new string[0];

			DGResx.ItemsSource = null;
			DGResx.Columns.Clear();
			BntTran.IsEnabled = false;
			BntSave.IsEnabled = false;
			ChkSync.IsEnabled = false;
			BntNewTarget.IsEnabled = false;
			CboFilesResx.IsEnabled = true;
			// Clearing the selection raises CboFilesResxSelectionChanged, which empties the grid
			// and returns early.
			CboFilesResx.SelectedItem = null;
			BntTargetFolder.Visibility = Visibility.Hidden;

			// reset
			QtdOrph.Text = "0";
			QtdTotrans.Text = "0";
			PrgbarTrans.Value = 0;
		}

		private void DgResxCurrentCellChanged(object sender, EventArgs e)
		{
			// make sure the newly selected cell is visible
			// especially after pressing tab with AutoGenerateColumns=True
			DGResx.ScrollIntoView(DGResx.CurrentCell.Item, DGResx.CurrentCell.Column);
		}

		private void CboPrjLngSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems == null || e.AddedItems.Count == 0)
			{
				// With no neutral language chosen, no file can be selected and no culture files
				// are held.
				CboFilesResx.SelectedItem = null;
				CboFilesResx.IsEnabled = false;
                _filesLangResources = new string[0];
			}
			else
			{
				CboFilesResx.IsEnabled = true;
			}
		}

		private void BntTargetFolderClick(object sender, RoutedEventArgs e)
		{
			// The neutral file is rebuilt from the project folder and the selected relative name.
			string filenameneutral = _rootProject + (string)CboFilesResx.SelectedItem;
			var fi = new FileInfo(filenameneutral);

			var dlg = new TargetFolderDialog { SelectedProject = EnvPhoneDevice.FindProjectByName(Package.EnvDte, _projectName), ParentWindow = _parentWindow, NeutralFile = fi.Name };

			dlg.ShowModal();

			// A null SelectFolder is treated as a cancelled dialog.
			if (dlg.SelectFolder == null)
			{
				return;
			}
			
			// The paths returned by the dialog become the culture files for the load.
			_filesLangResources = dlg.SelectFolder.ToArray();

			CboPrjLng.IsEnabled = false;
			CboFilesResx.IsEnabled = false;
			Cursor oldcur = Cursor;
			Cursor = Cursors.Wait;
			IsEnabled = false;
			// The control is disabled and the load queued, so the wait cursor can show before
			// CreateResxCollection runs.
			Dispatcher.BeginInvoke(new Action<string, Cursor>(CreateResxCollection), DispatcherPriority.Normal, fi.FullName, oldcur);
		}

		private void DgResxPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Walks up the visual tree from the clicked element to the enclosing cell or header;
			// only a cell gets a menu.
			DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            //	Grab traget column and row for context menu
            while ((originalSource != null) && !(originalSource is DataGridCell || originalSource is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
				originalSource = VisualTreeHelper.GetParent(originalSource);
			}

			if (originalSource == null)
			{
				return;
			}

            if (originalSource is DataGridCell)
            {
                var cell = originalSource as DataGridCell;

                //disable menu in row edit
                if (cell.IsEditing)
                {
					return;
				}

				var cm = new ContextMenu();
				// The first item selects the last row of the grid, moves focus to the next cell
				// and begins editing there.
				var mni = new MenuItem { Header = "New key Resource" };
				mni.Click += delegate
				{
					object selected = DGResx.Items[DGResx.Items.Count - 1];
					DGResx.ScrollIntoView(selected, DGResx.Columns[0]);
					DGResx.SelectedIndex = DGResx.Items.Count - 1;

					//get SelectedRow
					var row = (DataGridRow)DGResx.ItemContainerGenerator.ContainerFromIndex(DGResx.SelectedIndex);
					//go to cell two for begin edit
					row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					DGResx.BeginEdit();
				};
				cm.Items.Add(mni);

                //Context enable only edit value language
                if (cell.Column.DisplayIndex >= 2)
                {
					var editfield = cell.Column.SortMemberPath;

					// Same baseline mapping as DgResxCellEditEnding: SourceValue uses
					// OriginalValue, Value_x uses Original_x.
					string source = string.Empty;
					if (editfield == "SourceValue")
					{
						source = "OriginalValue";
					}
					else if (editfield.StartsWith("Value_"))
					{
						source = "Original_" + editfield.Replace("Value_", "");
					}

					// Grab Row entitie for DataContext
                    while ((originalSource != null) && !(originalSource is DataGridRow))
                    {
						originalSource = VisualTreeHelper.GetParent(originalSource);
					}

                    if (originalSource != null)
                    {
                        var row = originalSource as DataGridRow;
                        if (!(row.Item is ModelResxTranslateAll))
                        {
                            return;
                        }

                        // On an orphan row the method returns, so no menu opens, not even the
                        // new-key item.
                        if (((ModelResxTranslateAll)row.Item).KeyOrphans) return; // orphan cell cant edit

						// get values
						object valueori = row.Item.GetType().GetProperty(source).GetValue(row.Item, null) ?? string.Empty;
						object valueedt = row.Item.GetType().GetProperty(editfield).GetValue(row.Item, null) ?? string.Empty;

						// if NullOrEmpty cell
						if (string.IsNullOrEmpty(valueedt.ToString()) && cell.Column.DisplayIndex > 2)
						{
							string header = cell.Column.Header.ToString();
							var mitranslate = new MenuItem { Header = String.Format(WindowsPhoneCommands.Resources.MenuTransTo, header) };
							mitranslate.Click += delegate
							{
								if (!CanTranslate())
								{
									return;
								}

								string errmsg;
								// Translates this one cell: the target code comes from the
								// property name, e.g. "Value_fr_FR" gives "fr_FR", and
								// TranslateText keeps "fr".
								string s = TranslateText(row.Item.GetType().GetProperty("SourceValue").GetValue(row.Item, null) as string ?? string.Empty,
									EnvPhoneDevice.GetKeyPhoneLanguageSupport((string)CboPrjLng.SelectedItem), editfield.Replace("Value_", ""), out errmsg);
								if (!string.IsNullOrEmpty(errmsg))
								{
									MessageBox.Show(WindowsPhoneCommands.Resources.ErrEngine, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
									return;
								}

								if (!string.IsNullOrEmpty(s))
								{
									row.Item.GetType().GetProperty(editfield).SetValue(row.Item, s, null);
									// The filled cell lowers the untranslated count, and the
									// refresh shows the new value and count.
									_qtdTargetNOk--;
									Dispatcher.BeginInvoke(new Action(RefreshItens), DispatcherPriority.ApplicationIdle, null);
								}
							};
							cm.Items.Add(mitranslate);
						}

						// if Value != from sourcen nutral or if is neutral no Equals Original and not sourceValue
						if (!valueori.Equals(valueedt))
						{
							// recovery original value, first neutral parent origin recovery all culture
							var miresore = new MenuItem { Header = WindowsPhoneCommands.Resources.RecoverOriginalVakue };
							// For a culture cell the baseline is written back; an empty baseline
							// adds one untranslated cell, and a filled baseline replacing an empty
							// cell removes one.
							if (cell.Column.DisplayIndex > 2)
							{
								miresore.Click += delegate
								{
									row.Item.GetType().GetProperty(editfield).SetValue(row.Item, valueori, null);

									// Update translated columms
									if (string.IsNullOrEmpty(valueori.ToString()))
									{
										_qtdTargetNOk++; // add not Translated
									}
									else if (string.IsNullOrEmpty(valueedt.ToString()) && !string.IsNullOrEmpty(valueori.ToString()))
									{
										_qtdTargetNOk--;
									}
									Dispatcher.BeginInvoke(new Action(RefreshItens), DispatcherPriority.ApplicationIdle, null);
								};
								cm.Items.Add(miresore);
							}
							else if (cell.Column.DisplayIndex == 2)
							{
								// For the neutral cell the baseline is written back, and every
								// culture cell that differs from its own baseline is reset too,
								// with the same counter rules.
								miresore.Click += delegate
								{
									row.Item.GetType().GetProperty(editfield).SetValue(row.Item, valueori, null);

									// Update all culture translate columms
									for (int i = 3; i < DGResx.Columns.Count; i++)
									{
										var col = DGResx.Columns[i];
										object valuecol = row.Item.GetType().GetProperty(col.SortMemberPath).GetValue(row.Item, null) ?? string.Empty;
										string origcol = "Original_" + col.SortMemberPath.Replace("Value_", "");
										object valueorigcol = row.Item.GetType().GetProperty(origcol).GetValue(row.Item, null) ?? string.Empty;
										if (!valueorigcol.Equals(valuecol))
										{
											row.Item.GetType().GetProperty(col.SortMemberPath).SetValue(row.Item, valueorigcol, null);

											// Update translated columms
											if (string.IsNullOrEmpty(valueorigcol.ToString()))
											{
												_qtdTargetNOk++; // add not Translated
											}
											else if (string.IsNullOrEmpty(valuecol.ToString()) && !string.IsNullOrEmpty(valueorigcol.ToString()))
											{
												_qtdTargetNOk--;
											}
										}
									}
									Dispatcher.BeginInvoke(new Action(RefreshItens), DispatcherPriority.ApplicationIdle, null);
								};
								cm.Items.Add(miresore);
							}
						}
						//switch row selected
						DGResx.SelectedIndex = row.GetIndex();
					}
                }

                // The menu always holds the new-key item at this point, so it opens whenever this
                // is reached.
                if (cm.Items.Count > 0)
                {
					cm.IsOpen = true;
				}
			}
		}

		private void TranslateResxControlUnloaded(object sender, RoutedEventArgs e)
		{
			// Closing the control asks a running worker to stop, unless a cancel is already
			// pending.
			if (_workerTranlate != null)
			{
				if (_workerTranlate.IsBusy)
				{
					if (!_workerTranlate.CancellationPending)
					{
						_workerTranlate.CancelAsync();
					}
				}
			}
		}

		private void BntSaveClick(object sender, RoutedEventArgs e)
		{
			Cursor oldcur = Cursor;

			// Disabled until SaveResources ends; the save runs later at ApplicationIdle priority.
			IsEnabled = false;

			Dispatcher.BeginInvoke(new Action<Cursor>(SaveResources), DispatcherPriority.ApplicationIdle, oldcur);
		}

		/// <summary>
		/// Writes the neutral file first and then each culture file from the current rows, then
		/// reloads everything from disk; an error shows its message and still leads to the reload.
		/// </summary>
		private void SaveResources(Cursor cur)
		{
			Cursor = Cursors.Wait;
			try
			{
				// Neutral entry is added first with its full path; for the culture entries only
				// the code is used.
				var cultureres = new List<System.Collections.Generic.KeyValuePair<string, string>>(_headerLngs);
				string filenameneutral = _rootProject + (string)CboFilesResx.SelectedItem;
				var fi = new FileInfo(filenameneutral);
				string lngneutra = EnvPhoneDevice.GetKeyPhoneLanguageSupport((string)CboPrjLng.SelectedItem);
				cultureres.Insert(0, new System.Collections.Generic.KeyValuePair<string, string>(lngneutra, fi.FullName));

				foreach (System.Collections.Generic.KeyValuePair<string, string> lng in cultureres)
				{
					string filename;
					// The neutral file is found by its code; culture files are looked up in
					// _filesLangResources.
					if (lng.Key == lngneutra)
					{
						filename = lng.Value;
					}
					else
					{
						// witch is file resouce of culture select neutral
						string[] url = _filesLangResources;
						// Same match as the load: ".code." first, then the two-letter ".xx."; with
						// neither, the culture is skipped.
						string s = url.FirstOrDefault(f => f.Contains("." + lng.Key + "."));

						if (s == null)
						{
							// wirk culture less 2 chars
							s = url.FirstOrDefault(f => f.Contains("." + lng.Key.Substring(0, 2) + "."));
						}
						filename = s;
					}

					if (filename != null)
					{
						// Only files the solution knows are written.
						ProjectItem resxfound = Package.EnvDte.Solution.FindProjectItem(filename);

						if (resxfound != null)
						{
							// close Resource for release in file, if not, access deny.
							if (resxfound.Document != null)
							{
								// An open editor for the file is closed first, with a prompt to
								// save, so the file can be written.
								resxfound.Document.Close(vsSaveChanges.vsSaveChangesPrompt);
							}

							// The writer builds the whole file from the grid rows; keys absent
							// from the grid are not written.
							var resxwriter = new ResXResourceWriter(filename);

							// from Datagrid get values from update
							foreach (object item in DGResx.Items)
							{
								var row = item as ModelResxTranslateAll;
								if (row == null)
								{
									continue;
								}

								Type t = row.GetType();

								if (lng.Key == lngneutra)
								{
									// If valid and not empty
									if (row.IsValidString)
									{
										object value = row.SourceValue;
										var node = new ResXDataNode(row.Key, value);
										object cm = row.Comment ?? string.Empty;
										if (!string.IsNullOrEmpty(cm.ToString()))
										{
											node.Comment = cm.ToString();
										}
										resxwriter.AddResource(node);
									}
									else
									{
										var node = row.OriginalValue as ResXDataNode;
										if (node != null)
										{
											resxwriter.AddResource(node);
										}
									}
								}
								else
								{
									string Value = "Value_" + lng.Key.Replace("-", "_");
									string Original = "Original_" + lng.Key.Replace("-", "_");

									object value = t.GetProperty(Value).GetValue(row, null) ?? string.Empty;
									object valueori = t.GetProperty(Original).GetValue(row, null) ?? string.Empty;

									bool wexist = true;
									// With ChkSync checked, orphan rows are left out of the
									// culture files, which deletes them; otherwise they are kept.
									if (ChkSync.IsChecked.Value)
									{
										wexist = !row.KeyOrphans;
									}

									if (wexist)
									{
										// If valid and not empty
										if (row.IsValidString)
										{
											// Empty culture values are not written, so
											// untranslated keys are absent from the culture file.
											if (!string.IsNullOrEmpty(value.ToString()))
											{
												var node = new ResXDataNode(row.Key, value);
												resxwriter.AddResource(node);
											}

											// reacconciliate translate or edit value is like original
											if (!valueori.Equals(value))
											{
												t.GetProperty(Original).SetValue(row, value, null);
											}
										}
										else
										{
											// Non-string culture rows write the node read from the
											// file.
											var node = valueori as ResXDataNode;
											if (node != null)
											{
												resxwriter.AddResource(node);
											}
										}
									}
								}
							}
							// The writer produces the output before it is closed.
							resxwriter.Generate();
							resxwriter.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Cursor = cur;
				MessageBox.Show(ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// update CollectionResx
			string resxfile = _rootProject + (string)CboFilesResx.SelectedItem;
			var info = new FileInfo(resxfile);
			CreateResxCollection(info.FullName, cur);
			Cursor = cur;
			IsEnabled = true;
		}

		private void DgResxMouseMove(object sender, MouseEventArgs e)
		{
			// Walks up the visual tree to the cell under the mouse, as the right-click handler
			// does.
			DependencyObject originalSource = (DependencyObject)e.OriginalSource;

            while ((originalSource != null) && !(originalSource is DataGridCell || originalSource is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
				originalSource = VisualTreeHelper.GetParent(originalSource);
			}

			if (originalSource == null)
			{
				return;
			}

			if (originalSource is DataGridCell)
			{
				var cell = originalSource as DataGridCell;

				// A tooltip is built once per cell and then reused.
				if (cell.ToolTip != null)
				{
					return;
				}
				// only columns residents (others culture columns can't have comment, but can't have more one culture)
				if (cell.Column.DisplayIndex <= 2)
				{
                    while ((originalSource != null) && !(originalSource is DataGridRow))
                    {
						originalSource = VisualTreeHelper.GetParent(originalSource);
					}

                    if (originalSource != null)
                    {
                        var row = originalSource as DataGridRow;
                        if (row.Item is ModelResxTranslateAll item)
                        {
                            // Rows without a comment get no tooltip.
                            if (!string.IsNullOrEmpty(item.Comment))
                            {
                                var tbtl = new TextBlock
                                {
                                    Text = item.Comment,
                                    TextWrapping = TextWrapping.Wrap,
                                    Width = 150
                                };
                                cell.ToolTip = tbtl;
                            }
                        }
                    }
                }
            }
		}

		private void DgResxInitializingNewItem(object sender, InitializingNewItemEventArgs e)
		{
			// Fills the row the grid creates with the key, value and comment from
			// NewKeyResourceDialog, then clears them for the next add.
			var row = (ModelResxTranslateAll)e.NewItem;

			row.IsValidString = true;
			row.KeyOrphans = false;

			row.Key = _newKeyResx;
			row.OriginalValue = _newValueResx;
			row.SourceValue = _newValueResx;
			row.Comment = _newCommentResx;

            _newKeyResx = null;
			_newValueResx = null;
			_newCommentResx = null;

			// A new row has one empty cell per culture, so the counter and the progress maximum
			// both grow by the number of cultures.
			_qtdTargetNOk += _headerLngs.Count;
			PrgbarTrans.Maximum += _headerLngs.Count;
			QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
		}

		private void PreviewCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
            // Deletion asks first; answering No marks the command handled, which stops the delete.
            if (e.Command == DataGrid.DeleteCommand)
            {
                //	Check delete key
                var dr = MessageBox.Show(WindowsPhoneCommands.Resources.QDeletekey, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (dr == MessageBoxResult.No)
                {
                    e.Handled = true;
                }
                else
                {
                    if (DGResx.SelectedItem is ModelResxTranslateAll row)
                    {
                        // update counter
                        if (!row.IsValidString)
						{
							// Non-string rows are deleted without any counter change.
							return;
						}

                        if (row.KeyOrphans)
                        {
                            // An orphan row lowers only the orphan count.
                            _qtdKeyOrph--;
                        }
                        else
                        {
                            //	count valors
                            foreach (System.Collections.Generic.KeyValuePair<string, string> lng in _headerLngs)
                            {
                                string values = "Value_" + lng.Key.Replace("-", "_");
                                object sourcevalue = row.GetType().GetProperty(values).GetValue(row, null) ?? string.Empty;
                                if (string.IsNullOrEmpty(sourcevalue.ToString()))
                                {
                                    _qtdTargetNOk--;
                                }
                            }
                            // Orphans never counted in the progress range.
                            PrgbarTrans.Maximum -= _headerLngs.Count;
                        }

						//switch row, count now, after delete
						QtdTotrans.Text = _qtdTargetNOk.ToString(CultureInfo.InvariantCulture);
						QtdOrph.Text = _qtdKeyOrph.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
            else
            {
                //	Check begin edit
                if (e.Command is RoutedCommand routedCommand)
                {
                    // Beginning an edit on the new-item placeholder opens the new-key dialog
                    // instead of a plain empty row.
                    if (routedCommand.Name == "BeginEdit")
                    {
                        object selectedItem = DGResx.SelectedItem;
                        // The grid's new-item placeholder shows as "{NewItemPlaceholder}" through
                        // ToString.
                        if (selectedItem.ToString() == "{NewItemPlaceholder}")
                        {
                            var dlg = new NewKeyResourceDialog { Items = DGResx.Items };
                            dlg.ShowModal();

							// A missing key or value cancels the new row.
							if (string.IsNullOrEmpty(dlg.Key) || string.IsNullOrEmpty(dlg.Value))
                            {
                                e.Handled = true;
							}
                            else
                            {
                            	// Stored for DgResxInitializingNewItem, which the grid raises when
                            	// it creates the row.
                            	_newKeyResx = dlg.Key;
								_newValueResx = dlg.Value;
								_newCommentResx = dlg.Comment;
							}
						}
					}
				}
            }
        }

        private void ChangeEngineMouseEnter(object sender, MouseEventArgs e)
		{
			// Hover shows the highlighted rotate icon; leaving shows the normal one.
			ChangeEngine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/rotateOn.png", UriKind.RelativeOrAbsolute));
		}

		private void ChangeEngineMouseLeave(object sender, MouseEventArgs e)
		{
			ChangeEngine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/rotate.png", UriKind.RelativeOrAbsolute));
		}

		private void ChangeEngineMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A click swaps Bing and Google, changes the logo and saves the settings; any other
			// engine value is saved unchanged.
			switch (UserSettings.Current.EngineTranslate)
			{
				case EngineTranslate.Bing:


					Engine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/google_logo.png", UriKind.RelativeOrAbsolute));
					UserSettings.Current.EngineTranslate = EngineTranslate.Google;
					break;
				case EngineTranslate.Google:
					Engine.Source = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/bing_logo.png", UriKind.RelativeOrAbsolute));
					UserSettings.Current.EngineTranslate = EngineTranslate.Bing;
					break;
			}
			UserSettings.Save();
		}
    }
}
