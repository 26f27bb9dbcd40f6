/*
 * Shows a settings dictionary as a tree in a themed dialog. The caller sets RootNode and Settings
 * before the window loads. The Loaded handler puts RootNode in the name field, closes the dialog
 * when Settings is null, and otherwise builds the tree once. CreateTree adds one root item and one
 * key item per dictionary entry; each header gets a type suffix, and the children depend on the
 * value. XmlNode values are walked recursively by CreatesubTree, lists give one child per element,
 * and other values give a single text child. Exceptions during the build are shown in a message
 * box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using Microsoft.VisualStudio.PlatformUI;

namespace WindowsPhoneCommands
{
    /// <summary>
    /// Interaction logic for InspectAppSettingsDialog.xaml
    /// </summary>
    public partial class InspectAppSettingsDialog
    {
        /// <summary>
        /// Set at the end of every Loaded event, so a later Loaded event does not rebuild or close
        /// anything.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Gets or sets the root node.
        /// </summary>
        /// <value>The root node.</value>
        public string RootNode { get; set; }
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Dictionary<string, object> Settings { get; set; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InspectAppSettingsDialog"/> class.
        /// </summary>
        public InspectAppSettingsDialog()
        {
            InitializeComponent();
            Background = VsTheming.GetDialogBackground();
            Foreground = VsTheming.GetWindowText();
            Title = WindowsPhoneCommands.Resources.ToolWindowTitle + " " + WindowsPhoneCommands.Resources.InspectAppSettings;
            // Tree building waits for Loaded so that RootNode and Settings, assigned after the
            // constructor runs, are visible.
            Loaded += InspectAppSettingsDialogLoaded;
        }

        private void InspectAppSettingsDialogLoaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                NameProject.Text = RootNode;
                // Closing here still falls through to setting _loaded below, after the return
                // skips the build.
                if (Settings == null)
                {
                    Close();
                    return;
                }
                // Any exception from building the tree is reported here instead of propagating;
                // items added before the failure stay in the tree.
                try
                {
                    CreateTree();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, WindowsPhoneCommands.Resources.ToolWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            _loaded = true;
        }

        #endregion



        private void CreateTree()
        {
            // Clearing first makes a rebuild replace the tree rather than append a second root.
            TreeSettings.Items.Clear();
            var maintreeview = new TreeViewWithIcons()
                                   {
                                       HeaderText = WindowsPhoneCommands.Resources.AppSettings,
                                       Tag = null,
                                       Icon =
                                           new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/ApplicationIconLoaded.jpg",
                                                                   UriKind.RelativeOrAbsolute)),
                                       IconHeight = 16,
                                       IconWidth = 16,
                                       CheckedVisibled = false
                                   };
            TreeSettings.Items.Add(maintreeview);


            foreach (var item in Settings)
            {
                string header = item.Key;
                // nodeIsNode stays true for every value that is not an XmlNode, including null;
                // nodeIsIList is set only for non-null IList values.
                bool nodeIsNode = true;
                bool nodeIsIList = false;
                // Identifica se o node eh um elemento
                if (item.Value is XmlNode)
                {
                    nodeIsNode = false;
                    // Key "Color|MyType" gives header "Color (MyType)", and a key with no '|' such
                    // as "Color" gives "Color (Custom Type)". Parts after the second are dropped.
                    string[] parts = header.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 1)
                    {
                        header += " (Custom Type)";
                    } else
                    {
                        header = parts[0] + " (" + parts[1] + ")";
                    }
                } else if (item.Value != null) // Identifica se o node eh um IList
                {
                    // Null values skip this branch, so their header is the bare key.
                    Type typemain = item.Value.GetType();
                    var ilistvar = item.Value as IList;
                    if (ilistvar != null)
                    {
                        nodeIsIList = true;
                        if (ilistvar.Count > 0)
                        {
                            // A List<int> of 3 gives "Key (Int32[3])". An int[] of 3 has type name
                            // "Int32[]", which after removing "[]" also gives "Key (Int32[3])". A
                            // non-generic ArrayList of 3 gives "Key (ArrayList[3])".
                            if (typemain.IsGenericType)
                            {
                                Type typeilist = typemain.GetGenericArguments()[0];
                                header = header + " (" + typeilist.Name + "[" + ilistvar.Count + "])";
                            }
                            else
                            {
                                header = header + " (" + typemain.Name.Replace("[]", "") + "[" + ilistvar.Count + "])";
                            }
                        } else
                        {
                            // Empty generic lists show "(IList[0])", while an empty int[] shows
                            // "(Int32[0])".
                            if (typemain.IsGenericType)
                            {
                                header += " (IList[0])";
                            }
                            else
                            {
                                header = header + " (" + typemain.Name.Replace("[]", "") + "[0])";
                            }
                        }
                    } else
                    {
                        // Non-list values show their runtime type name, e.g. "Key (String)" or
                        // "Key (Int32)".
                        header = header + " (" + typemain.Name + ")";
                    }
                }

                var keyNode = new TreeViewWithIcons()
                                {
                                    HeaderText = header,
                                    Tag = null,
                                    Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/key.png", UriKind.RelativeOrAbsolute)),
                                    IconHeight = 16,
                                    IconWidth = 16,
                                    CheckedVisibled = false
                                };
                // Plain values get one child from ToString(), empty for null. Lists get one child
                // per element, in list order.
                if (nodeIsNode)
                {
                    if (!nodeIsIList)
                    {
                        keyNode.Items.Add(new TreeViewWithIcons()
                                              {
                                                  HeaderText = Convert.ToString(item.Value),
                                                  Tag = null,
                                                  Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/MineArrowRight.png", UriKind.RelativeOrAbsolute)),
                                                  IconHeight = 9,
                                                  IconWidth = 6,
                                                  CheckedVisibled = false
                                              });
                    }
                    else
                    {
                        // Convert.ToString turns a null element into an empty string, so null
                        // elements still get a blank child item.
                        var ilistsub = item.Value as IList;
                        foreach (object ivar in ilistsub)
                        {
                            keyNode.Items.Add(new TreeViewWithIcons()
                                                  {
                                                      HeaderText = Convert.ToString(ivar),
                                                      Tag = null,
                                                      Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/MineArrowRight.png", UriKind.RelativeOrAbsolute)),
                                                      IconHeight = 9,
                                                      IconWidth = 6,
                                                      CheckedVisibled = false
                                                  });
                        }
                    }
                }
                else
                {
                    // A leaf XmlNode shows its InnerText as the single child; a node with children
                    // is expanded recursively instead.
                    var nodesitem = item.Value as XmlNode;
                    // Cria o node com o valor do elemento
                    if (nodesitem.HasChildNodes == false)
                    {
                        keyNode.Items.Add(new TreeViewWithIcons()
                                              {
                                                  HeaderText = nodesitem.InnerText,
                                                  Tag = null,
                                                  Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/MineArrowRight.png", UriKind.RelativeOrAbsolute)),
                                                  IconHeight = 9,
                                                  IconWidth = 6,
                                                  CheckedVisibled = false
                                              });
                    } else
                    {
                        // CreatesubTree adds to and returns the same node, so this assignment
                        // leaves keyNode unchanged.
                        keyNode = CreatesubTree(keyNode, nodesitem);
                    }
                }
                // Key items are added under the root in the dictionary's enumeration order.
                maintreeview.Items.Add(keyNode);
            }

            // Only the root is expanded, so keys are visible and their values stay collapsed.
            maintreeview.IsExpanded = true;
        }

        /// <summary>
        /// Appends one item per child of nodev to mainode and returns mainode. Children that have
        /// their own children get a LocalName header and recurse; all others show InnerText. For
        /// example, &lt;a&gt;&lt;b&gt;1&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; gives a "b" item holding "1",
        /// plus an empty-text item for c. Attributes are not in ChildNodes, so they are not shown.
        /// </summary>
        private static TreeViewWithIcons CreatesubTree(TreeViewWithIcons mainode, XmlNode nodev)
        {
            foreach (XmlNode node in nodev.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    var treeview = new TreeViewWithIcons()
                                       {
                                           HeaderText = node.LocalName,
                                           Tag = null,
                                           Icon =
                                               new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/propes.PNG",
                                                                       UriKind.RelativeOrAbsolute)),
                                           IconHeight = 16,
                                           IconWidth = 16,
                                           CheckedVisibled = false
                                       };
                    // Recursion depth follows the XML nesting depth; the returned item is the same
                    // treeview instance, now filled.
                    mainode.Items.Add(CreatesubTree(treeview, node));
                }
                else
                {
                    mainode.Items.Add(new TreeViewWithIcons()
                                          {
                                              HeaderText = node.InnerText,
                                              Tag = null,
                                              Icon = new BitmapImage(new Uri("/WindowsPhoneCommands;component/Resources/MineArrowRight.png", UriKind.RelativeOrAbsolute)),
                                              IconHeight = 9,
                                              IconWidth = 6,
                                              CheckedVisibled = false
                                          });
                }
            }
            // The passed node itself is returned, not a copy.
            return mainode;
        }
    }
}
