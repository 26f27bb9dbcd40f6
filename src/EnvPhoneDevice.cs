using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace WindowsPhoneCommands
{
    internal static class EnvPhoneDevice
    {
        private const string CSharpProjectType = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private const string VbProjectType = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        private const string SolutionFolderKind = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";
        private const string ManifestFileName = "WMAppManifest.xml";

        /// <summary>
        /// The project type GUIDs of Windows Phone projects (C# app, app of the newer SDK, VB app).
        /// </summary>
        private static readonly string[] PhoneProjectTypes =
        {
            "{C089C8C0-30E0-4E22-80C0-CE093F111A43}",
            "{76F1466A-8B6D-4E39-A767-685A06062A39}",
            "{DB03555F-0C8B-43BE-9FF9-57896B3C5E56}"
        };

        #region Project kind

        /// <summary>
        /// A project the solution builds: C# or Visual Basic.
        /// </summary>
        public static bool IsValidProject(IVsHierarchy hierarchy)
        {
            return IsCSharpProject(hierarchy) || IsVbProject(hierarchy);
        }

        public static bool IsPhoneProject(IVsHierarchy hierarchy)
        {
            return HasProjectType(hierarchy, PhoneProjectTypes);
        }

        public static bool IsPhoneProject(IVsSolution solution, Project project)
        {
            IVsHierarchy hierarchy;
            solution.GetProjectOfUniqueName(project.UniqueName, out hierarchy);
            return IsPhoneProject(hierarchy);
        }

        public static bool IsCSharpProject(IVsHierarchy hierarchy)
        {
            return HasProjectType(hierarchy, CSharpProjectType);
        }

        public static bool IsVbProject(IVsHierarchy hierarchy)
        {
            return HasProjectType(hierarchy, VbProjectType);
        }

        /// <summary>
        /// A phone application, unlike a phone class library, has a WMAppManifest.xml.
        /// </summary>
        public static bool GetIsAppPhone(Project project)
        {
            return GetProjectManifestWp(project) != null;
        }

        /// <summary>
        /// True when one of the given type GUIDs is among the project's types: the aggregate list
        /// of a flavored project, else the hierarchy's own type GUID. A null hierarchy has none.
        /// </summary>
        private static bool HasProjectType(IVsHierarchy hierarchy, params string[] projectTypes)
        {
            if (hierarchy == null)
                return false;
            string typeGuids;
            var aggregatable = hierarchy as IVsAggregatableProject;
            if (aggregatable != null)
            {
                aggregatable.GetAggregateProjectTypeGuids(out typeGuids);
            }
            else
            {
                Guid typeGuid;
                hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_TypeGuid, out typeGuid);
                typeGuids = typeGuid.ToString("B");
            }
            return typeGuids != null && projectTypes.Any(t => typeGuids.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        #endregion

        #region Projects of the solution

        /// <summary>
        /// The project selected in Solution Explorer, or the project of the selected item; null
        /// when there is none.
        /// </summary>
        public static Project GetCurrentProject(DTE2 dte)
        {
            var projects = dte.ActiveSolutionProjects as Array;
            if (projects != null && projects.Length > 0)
                return (Project)projects.GetValue(0);
            if (dte.SelectedItems.Count > 0 && dte.SelectedItems.Item(1).ProjectItem != null)
                return dte.SelectedItems.Item(1).ProjectItem.ContainingProject;
            return null;
        }

        /// <summary>
        /// The solution's project with this name, also when it is inside solution folders; null
        /// when there is none.
        /// </summary>
        public static Project FindProjectByName(DTE2 dte, string name)
        {
            return FindProjectByName(dte.Solution.Projects.Cast<Project>(), name);
        }

        private static Project FindProjectByName(IEnumerable<Project> projects, string name)
        {
            foreach (Project project in projects)
            {
                if (project.Kind == SolutionFolderKind)
                {
                    Project found = FindProjectByName(project.ProjectItems.Cast<ProjectItem>().Select(i => i.SubProject).Where(p => p != null), name);
                    if (found != null)
                        return found;
                }
                else if (project.Name == name)
                {
                    return project;
                }
            }
            return null;
        }

        public static Guid GetProjectGuid(IVsSolution solution, Project project)
        {
            IVsHierarchy hierarchy;
            solution.GetProjectOfUniqueName(project.UniqueName, out hierarchy);
            Guid guid;
            solution.GetGuidOfProject(hierarchy, out guid);
            return guid;
        }

        #endregion

        #region Manifest

        /// <summary>
        /// The WMAppManifest.xml item among the project's items and their sub-items; null when the
        /// project has none.
        /// </summary>
        public static ProjectItem GetProjectManifestWp(Project project)
        {
            return project.ProjectItems.Cast<ProjectItem>().Select(GetManifestWp).FirstOrDefault(i => i != null);
        }

        /// <summary>
        /// The item itself when it is the WMAppManifest.xml (any case), else the manifest found
        /// among its sub-items (folders such as Properties); null when there is none.
        /// </summary>
        public static ProjectItem GetManifestWp(ProjectItem item)
        {
            if (string.Equals(item.Name, ManifestFileName, StringComparison.OrdinalIgnoreCase))
                return item;
            return item.ProjectItems.Cast<ProjectItem>().Select(GetManifestWp).FirstOrDefault(i => i != null);
        }

        public static string GetPathFileManifest(Project project)
        {
            ProjectItem item = GetProjectManifestWp(project);
            return item == null ? null : FullPath(item);
        }

        /// <summary>
        /// The manifest of the named project, read from the nodes the manifest editor writes; null
        /// when the project has no manifest. A node that is missing leaves its field empty.
        /// </summary>
        public static WmAppManifest ReadWmAppManifest(DTE2 dte, string projectName)
        {
            string path = GetPathFileManifest(FindProjectByName(dte, projectName));
            if (path == null)
                return null;
            var xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.Load(path);
            XmlNode app = xmlDoc.GetElementsByTagName("App")[0];
            List<string> caps = xmlDoc.GetElementsByTagName("Capability").Cast<XmlNode>().Select(c => AttributeValue(c, "Name")).ToList();
            XmlNode tile = xmlDoc.GetElementsByTagName("TemplateType5")[0];
            return new WmAppManifest
            {
                ProductId = AttributeValue(app, "ProductID"),
                Title = AttributeValue(app, "Title"),
                Author = AttributeValue(app, "Author"),
                Description = AttributeValue(app, "Description"),
                Publisher = AttributeValue(app, "Publisher"),
                Version = AttributeValue(app, "Version"),
                IsBeta = IsTrue(AttributeValue(app, "IsBeta")),
                HasSettings = IsTrue(AttributeValue(app, "HasSettings")),
                SingleInst = IsTrue(AttributeValue(app, "SingleInstanceHost")),
                IconApp = InnerText(xmlDoc.GetElementsByTagName("IconPath")[0]),
                StartPage = AttributeValue(xmlDoc.GetElementsByTagName("DefaultTask")[0], "NavigationPage"),
                TokenId = AttributeValue(xmlDoc.GetElementsByTagName("PrimaryToken")[0], "TokenID"),
                TileBackground = InnerText(tile?["BackgroundImageURI"]),
                TileCount = InnerText(tile?["Count"]),
                TileTitle = InnerText(tile?["Title"]),
                CapGamerSrv = caps.Contains("ID_CAP_GAMERSERVICES"),
                CapIdentDevive = caps.Contains("ID_CAP_IDENTITY_DEVICE"),
                CapIdentUser = caps.Contains("ID_CAP_IDENTITY_USER"),
                CapLocation = caps.Contains("ID_CAP_LOCATION"),
                CapMediaLib = caps.Contains("ID_CAP_MEDIALIB"),
                CapMicrophone = caps.Contains("ID_CAP_MICROPHONE"),
                CapNetworking = caps.Contains("ID_CAP_NETWORKING"),
                CapPhoneDialer = caps.Contains("ID_CAP_PHONEDIALER"),
                CapPushNotif = caps.Contains("ID_CAP_PUSH_NOTIFICATION"),
                CapSensor = caps.Contains("ID_CAP_SENSORS"),
                CapWebBrowser = caps.Contains("ID_CAP_WEBBROWSERCOMPONENT"),
                CapCamera = caps.Contains("ID_CAP_ISV_CAMERA"),
                CapContacts = caps.Contains("ID_CAP_CONTACTS"),
                CapAppointments = caps.Contains("ID_CAP_APPOINTMENTS")
            };
        }

        private static string AttributeValue(XmlNode node, string name)
        {
            return node?.Attributes?[name]?.Value;
        }

        private static string InnerText(XmlNode node)
        {
            return node?.InnerText;
        }

        private static bool IsTrue(string value)
        {
            return string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Files and folders of a project

        /// <summary>
        /// The project's files with one of the extensions (any case), as paths relative to the
        /// project folder, e.g. "Images\Logo.png".
        /// </summary>
        public static List<string> GetListFilesFromProject(Project project, string[] extensions)
        {
            return AllItems(project.ProjectItems)
                .Where(i => i.Kind != EnvDTE.Constants.vsProjectItemKindPhysicalFolder)
                .Select(FullPath)
                .Where(p => extensions.Any(e => string.Equals(Path.GetExtension(p), e, StringComparison.OrdinalIgnoreCase)))
                .Select(p => RelativePath(project, p))
                .ToList();
        }

        /// <summary>
        /// Every folder of the project, relative to the project folder and without a trailing
        /// separator; nested ones as "A\B".
        /// </summary>
        public static List<string> GetListFolderFromProject(Project project)
        {
            return AllItems(project.ProjectItems)
                .Where(i => i.Kind == EnvDTE.Constants.vsProjectItemKindPhysicalFolder)
                .Select(i => RelativePath(project, FullPath(i)))
                .ToList();
        }

        /// <summary>
        /// The project's .resx files, relative to the project folder, that are not a culture's
        /// file: "Strings.resx" is listed, "Strings.fr-FR.resx" and "Strings.fr.resx" are not.
        /// </summary>
        public static List<string> GetListNeutralResourcesFromProject(Project project)
        {
            var cultures = new HashSet<string>(CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name).Where(n => n.Length > 0), StringComparer.OrdinalIgnoreCase);
            return GetListFilesFromProject(project, new[] { ".RESX" })
                .Where(p => !cultures.Contains(Path.GetExtension(Path.GetFileNameWithoutExtension(p)).TrimStart('.')))
                .ToList();
        }

        /// <summary>
        /// The folder item at this path relative to the project folder ("A\B"); null for the
        /// project root (an empty path) and when the project has no such folder.
        /// </summary>
        public static ProjectItem FolderExistProject(Project project, string folder)
        {
            return AllItems(project.ProjectItems)
                .FirstOrDefault(i => i.Kind == EnvDTE.Constants.vsProjectItemKindPhysicalFolder && string.Equals(RelativePath(project, FullPath(i)), folder, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The project's folder with this name, added to the project when it is not there yet.
        /// </summary>
        public static ProjectItem CreateFolderProject(Project project, string folder)
        {
            return FolderExistProject(project, folder) ?? project.ProjectItems.AddFolder(folder);
        }

        /// <summary>
        /// The items and, depth first, their sub-items.
        /// </summary>
        private static IEnumerable<ProjectItem> AllItems(ProjectItems items)
        {
            foreach (ProjectItem item in items)
            {
                yield return item;
                foreach (ProjectItem sub in AllItems(item.ProjectItems))
                    yield return sub;
            }
        }

        private static string FullPath(ProjectItem item)
        {
            return item.Properties.Item("FullPath").Value.ToString();
        }

        /// <summary>
        /// The full path without the project folder and without a trailing '\', as the callers
        /// strip "&lt;project folder&gt;\" from full paths.
        /// </summary>
        private static string RelativePath(Project project, string fullPath)
        {
            string root = new FileInfo(project.FullName).Directory.FullName + "\\";
            return fullPath.Replace(root, "").TrimEnd('\\');
        }

        #endregion

        #region Project properties

        public static string GetNeutralResourcesLanguage(Project project)
        {
            return (string)project.Properties.Item("NeutralResourcesLanguage").Value;
        }

        /// <summary>
        /// The SupportedCultures element of the project file ("en-US;fr-FR"); empty when it has
        /// none.
        /// </summary>
        public static string GetSupportedCultures(Project project)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(project.FullName);
            XmlNodeList nodes = doc.GetElementsByTagName("SupportedCultures");
            return nodes.Count > 0 ? nodes[0].InnerText : string.Empty;
        }

        #endregion

        #region Phone languages

        /// <summary>
        /// Culture -> display name of the cultures a phone app can be translated to, in the order
        /// of the translator's columns (ModelResxTranslateAll).
        /// </summary>
        public static Dictionary<string, string> PhoneLanguageSupport()
        {
            return new Dictionary<string, string>
            {
                { "zh-CN", Resources.LngzhCN },
                { "zh-TW", Resources.LngzhTW },
                { "cs-CZ", Resources.LngcsCZ },
                { "da-DK", Resources.LngDaDK },
                { "nl-NL", Resources.LngnlNL },
                { "en-US", Resources.LngenUS },
                { "en-GB", Resources.LngenGB },
                { "fi-FI", Resources.LngfiFI },
                { "fr-FR", Resources.LngfrFR },
                { "de-DE", Resources.LngdeDE },
                { "el-GR", Resources.LngelGR },
                { "hu-HU", Resources.LnghuHU },
                { "id-ID", Resources.LngidID },
                { "it-IT", Resources.LngitIT },
                { "ja-JP", Resources.LngjaJP },
                { "ko-KR", Resources.LngkoKR },
                { "ms-MY", Resources.LngmsMY },
                { "nb-NO", Resources.LngnbNO },
                { "pl-PL", Resources.LngplPL },
                { "pt-BR", Resources.LngptBR },
                { "pt-PT", Resources.LngptPT },
                { "ru-RU", Resources.LngruRU },
                { "es-ES", Resources.LngesES },
                { "sv-SE", Resources.LngsvSE }
            };
        }

        /// <summary>
        /// The display name of a culture of the table; null for any other culture and for null.
        /// </summary>
        public static string GetValuePhoneLanguageSupport(string culture)
        {
            string name;
            return culture != null && PhoneLanguageSupport().TryGetValue(culture, out name) ? name : null;
        }

        /// <summary>
        /// The culture of a display name of the table; null for any other name and for null.
        /// </summary>
        public static string GetKeyPhoneLanguageSupport(string name)
        {
            return name == null ? null : PhoneLanguageSupport().FirstOrDefault(l => l.Value == name).Key;
        }

        #endregion

        #region Deployed apps cache

        private const string CacheAppFile = "DeployedApps.xml";

        /// <summary>
        /// The deployed apps cache, one entry per product id; empty when nothing was deployed yet.
        /// </summary>
        public static List<WpDeployApplication> ReadCacheApp()
        {
            string file = Path.Combine(Common.FolderData(), CacheAppFile);
            if (!File.Exists(file))
                return new List<WpDeployApplication>();
            using (var stream = File.OpenRead(file))
            {
                return (List<WpDeployApplication>)new XmlSerializer(typeof(List<WpDeployApplication>)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Adds the app to the cache, or updates the title and the alias of the entry with the same
        /// product id (braces or not).
        /// </summary>
        public static void UpdateCacheApp(string title, string renameTitle, string productId)
        {
            string guid = productId.Replace("{", "").Replace("}", "");
            List<WpDeployApplication> apps = ReadCacheApp();
            WpDeployApplication app = apps.FirstOrDefault(a => string.Equals(a.Guid, guid, StringComparison.OrdinalIgnoreCase));
            if (app == null)
                apps.Add(new WpDeployApplication { Guid = guid, Title = title, RenameTitle = renameTitle });
            else
            {
                app.Title = title;
                app.RenameTitle = renameTitle;
            }
            using (var stream = File.Create(Path.Combine(Common.FolderData(), CacheAppFile)))
            {
                new XmlSerializer(typeof(List<WpDeployApplication>)).Serialize(stream, apps);
            }
        }

        #endregion
    }
}
