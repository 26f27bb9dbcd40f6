// SKELETON (issues 3 and 5 fill it)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace WindowsPhoneCommands
{
    internal static class EnvPhoneDevice
    {
        public static bool IsValidProject(IVsHierarchy hierarchy) { throw new NotImplementedException(); }
        public static bool IsPhoneProject(IVsHierarchy hierarchy) { throw new NotImplementedException(); }
        public static bool IsPhoneProject(IVsSolution solution, Project project) { throw new NotImplementedException(); }
        public static bool IsCSharpProject(IVsHierarchy hierarchy) { throw new NotImplementedException(); }
        public static bool IsVbProject(IVsHierarchy hierarchy) { throw new NotImplementedException(); }
        public static bool GetIsAppPhone(Project project) { throw new NotImplementedException(); }
        public static Project GetCurrentProject(DTE2 dte) { throw new NotImplementedException(); }
        public static Project FindProjectByName(DTE2 dte, string name) { throw new NotImplementedException(); }
        public static Guid GetProjectGuid(IVsSolution solution, Project project) { throw new NotImplementedException(); }
        public static ProjectItem GetProjectManifestWp(Project project) { throw new NotImplementedException(); }
        public static ProjectItem GetManifestWp(ProjectItem item) { throw new NotImplementedException(); }
        public static string GetPathFileManifest(Project project) { throw new NotImplementedException(); }
        public static WmAppManifest ReadWmAppManifest(DTE2 dte, string projectName) { throw new NotImplementedException(); }
        public static List<string> GetListFilesFromProject(Project project, string[] extensions) { throw new NotImplementedException(); }
        public static List<string> GetListFolderFromProject(Project project) { throw new NotImplementedException(); }
        public static List<string> GetListNeutralResourcesFromProject(Project project) { throw new NotImplementedException(); }
        public static ProjectItem FolderExistProject(Project project, string folder) { throw new NotImplementedException(); }
        public static ProjectItem CreateFolderProject(Project project, string folder) { throw new NotImplementedException(); }
        public static string GetNeutralResourcesLanguage(Project project) { throw new NotImplementedException(); }
        public static string GetSupportedCultures(Project project) { throw new NotImplementedException(); }
        public static Dictionary<string, string> PhoneLanguageSupport() { throw new NotImplementedException(); }
        public static string GetValuePhoneLanguageSupport(string culture) { throw new NotImplementedException(); }
        public static string GetKeyPhoneLanguageSupport(string name) { throw new NotImplementedException(); }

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
        /// Adds the app to the cache, or updates the title of the entry with the same product id
        /// (braces or not), keeping the alias it has.
        /// </summary>
        public static void UpdateCacheApp(string title, string renameTitle, string productId)
        {
            string guid = productId.Replace("{", "").Replace("}", "");
            List<WpDeployApplication> apps = ReadCacheApp();
            WpDeployApplication app = apps.FirstOrDefault(a => string.Equals(a.Guid, guid, StringComparison.OrdinalIgnoreCase));
            if (app == null)
                apps.Add(new WpDeployApplication { Guid = guid, Title = title, RenameTitle = renameTitle });
            else
                app.Title = title;
            using (var stream = File.Create(Path.Combine(Common.FolderData(), CacheAppFile)))
            {
                new XmlSerializer(typeof(List<WpDeployApplication>)).Serialize(stream, apps);
            }
        }

        #endregion
    }
}
