/*
 * Tests EnvPhoneDevice against Moq mocks of the Visual Studio automation and shell interfaces,
 * with no running IDE. Item, NewProject, Dte and SolutionFolder build a solution tree in which
 * every item's FullPath is the project folder plus a relative path, so results can be checked as
 * relative paths. The project file and manifest are real files in a temp folder made per test,
 * since the code under test reads them from disk. Hierarchy mocks answer project-type GUIDs either
 * through the aggregatable-project interface or through the type GUID property.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using Moq;
using Xunit;

namespace WindowsPhoneCommands.Tests
{
    public class EnvPhoneDeviceTests : IDisposable
    {
        /// <summary>
        /// Item gives this Kind to paths ending with '\' and FileKind to the rest.
        /// </summary>
        private const string FolderKind = "{6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C}";
        private const string FileKind = "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wpc-env-" + Guid.NewGuid().ToString("N"));
        private readonly string _projectFile;
        // The project folder plus '\', as the callers join it; item paths are made from it.
        private readonly string _root;

        public EnvPhoneDeviceTests()
        {
            _projectFile = Path.Combine(_folder, "App", "App.csproj");
            Directory.CreateDirectory(Path.GetDirectoryName(_projectFile));
            _root = Path.GetDirectoryName(_projectFile) + "\\";
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static Mock<ProjectItems> ItemsMock(params ProjectItem[] items)
        {
            var mock = new Mock<ProjectItems>();
            // Each lambda returns a fresh enumerator per call, so the same items can be walked
            // more than once; the IEnumerable setup serves code that enumerates through that
            // interface instead of the ProjectItems method.
            mock.Setup(m => m.GetEnumerator()).Returns(() => items.GetEnumerator());
            mock.As<IEnumerable>().Setup(m => m.GetEnumerator()).Returns(() => items.GetEnumerator());
            return mock;
        }

        /// <summary>
        /// A project item at this project-relative path; a path ending with '\' is a folder.
        /// </summary>
        private ProjectItem Item(string relative, params ProjectItem[] children)
        {
            var item = new Mock<ProjectItem>();
            // The Name is the last path segment: Images\Tiles\ is trimmed to Images\Tiles and
            // gives Tiles.
            item.Setup(i => i.Name).Returns(relative.TrimEnd('\\').Split('\\').Last());
            item.Setup(i => i.Kind).Returns(relative.EndsWith("\\") ? FolderKind : FileKind);
            // Moq mocks the chained Properties.Item call on its own; the path is absolute, e.g.
            // the project folder plus Images\Back.JPG.
            item.Setup(i => i.Properties.Item("FullPath").Value).Returns(_root + relative);
            // Items without children get an empty collection, not null, so a recursive walk stops
            // there.
            item.Setup(i => i.ProjectItems).Returns(ItemsMock(children).Object);
            return item.Object;
        }

        private Project NewProject(string name, ProjectItems items)
        {
            var project = new Mock<Project>();
            project.Setup(p => p.Name).Returns(name);
            project.Setup(p => p.Kind).Returns("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}");
            // GetSupportedCultures reads the project file at this path, which its test writes.
            project.Setup(p => p.FullName).Returns(_projectFile);
            project.Setup(p => p.ProjectItems).Returns(items);
            return project.Object;
        }

        private Project NewProject(params ProjectItem[] items)
        {
            return NewProject("App", ItemsMock(items).Object);
        }

        private static DTE2 Dte(params Project[] projects)
        {
            var list = new Mock<Projects>();
            // Only the IEnumerable enumerator is set up, so the projects are reached through that
            // interface.
            list.As<IEnumerable>().Setup(m => m.GetEnumerator()).Returns(() => projects.GetEnumerator());
            var dte = new Mock<DTE2>();
            dte.Setup(d => d.Solution.Projects).Returns(list.Object);
            return dte.Object;
        }

        private static Project SolutionFolder(Project inner)
        {
            var entry = new Mock<ProjectItem>();
            entry.Setup(i => i.SubProject).Returns(inner);
            var folder = new Mock<Project>();
            folder.Setup(p => p.Name).Returns("Phone");
            // A solution folder holds its project as the SubProject of an item, one level below
            // the solution's own list.
            folder.Setup(p => p.Kind).Returns("{66A26720-8FB5-11D2-AA7E-00C04F688DDE}");
            folder.Setup(p => p.ProjectItems).Returns(ItemsMock(entry.Object).Object);
            return folder.Object;
        }

        [Fact]
        public void ReadsTheManifestOfAProjectInASolutionFolder()
        {
            // XmlDocument.Load takes a path as a URI, which turns '\' into '/': a real path here.
            string path = Path.Combine(_folder, "wmappmanifest.xml");
            // The Title holds &amp;, read back as a single &; three capabilities are set and the
            // rest stay absent.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2009/deployment\" AppPlatformVersion=\"7.1\">" +
                "<App xmlns=\"\" ProductID=\"{0D3AE2B1-7C3F-4A55-9E0B-6C1D2E3F4A5B}\" Title=\"My &amp; App\" RuntimeType=\"Silverlight\" Version=\"1.2.3.4\" Genre=\"apps.normal\" Author=\"Jane\" Description=\"Desc\" Publisher=\"Pub\" IsBeta=\"true\" SingleInstanceHost=\"true\">" +
                "<IconPath IsRelative=\"true\" IsResource=\"false\">Images\\Icon.png</IconPath>" +
                "<Capabilities><Capability Name=\"ID_CAP_GAMERSERVICES\" /><Capability Name=\"ID_CAP_ISV_CAMERA\" /><Capability Name=\"ID_CAP_PUSH_NOTIFICATION\" /></Capabilities>" +
                "<Tasks><DefaultTask Name=\"_default\" NavigationPage=\"MainPage.xaml\" /></Tasks>" +
                "<Tokens><PrimaryToken TokenID=\"AppToken\" TaskName=\"_default\"><TemplateType5>" +
                "<BackgroundImageURI IsRelative=\"true\" IsResource=\"false\">Background.png</BackgroundImageURI>" +
                "<Count>3</Count><Title>Tile</Title>" +
                "</TemplateType5></PrimaryToken></Tokens></App></Deployment>");
            var manifestItem = new Mock<ProjectItem>();
            manifestItem.Setup(i => i.Name).Returns("wmappmanifest.xml");
            // The manifest item is matched by this Name and located by FullPath, a file outside
            // the project folder.
            manifestItem.Setup(i => i.Properties.Item("FullPath").Value).Returns(path);
            // The Other project comes first and is passed over by name; App is found inside the
            // solution folder, with the manifest nested under Properties beside AppManifest.xml.
            var dte = Dte(NewProject("Other", ItemsMock().Object), SolutionFolder(NewProject(Item("App.xaml"), Item("Properties\\", Item("Properties\\AppManifest.xml"), manifestItem.Object))));

            WmAppManifest manifest = EnvPhoneDevice.ReadWmAppManifest(dte, "App");

            Assert.Equal("{0D3AE2B1-7C3F-4A55-9E0B-6C1D2E3F4A5B}", manifest.ProductId);
            Assert.Equal("My & App", manifest.Title);
            Assert.Equal("Jane", manifest.Author);
            Assert.Equal("Desc", manifest.Description);
            Assert.Equal("Pub", manifest.Publisher);
            Assert.Equal("1.2.3.4", manifest.Version);
            Assert.True(manifest.IsBeta);
            Assert.False(manifest.HasSettings);
            Assert.True(manifest.SingleInst);
            // The icon path keeps its backslash as written in the manifest.
            Assert.Equal("Images\\Icon.png", manifest.IconApp);
            Assert.Equal("MainPage.xaml", manifest.StartPage);
            Assert.Equal("AppToken", manifest.TokenId);
            Assert.Equal("Background.png", manifest.TileBackground);
            Assert.Equal("3", manifest.TileCount);
            Assert.Equal("Tile", manifest.TileTitle);
            Assert.True(manifest.CapGamerSrv);
            Assert.True(manifest.CapCamera);
            Assert.True(manifest.CapPushNotif);
            // Capabilities missing from the list read as false.
            Assert.False(manifest.CapNetworking);
            Assert.False(manifest.CapContacts);
        }

        [Fact]
        public void ProjectWithoutManifestHasNone()
        {
            // Only AppManifest.xml is present, which is not taken as the manifest.
            var dte = Dte(NewProject(Item("Properties\\", Item("Properties\\AppManifest.xml"))));

            Assert.Null(EnvPhoneDevice.ReadWmAppManifest(dte, "App"));
        }

        [Fact]
        public void ListsFilesOfTheExtensionsThroughFolders()
        {
            // The extensions match without regard to case (.PNG finds ApplicationIcon.png); the
            // .cs and .txt files are left out whatever their depth.
            var project = NewProject(Item("ApplicationIcon.png"), Item("MainPage.xaml", Item("MainPage.xaml.cs")),
                Item("Images\\", Item("Images\\Back.JPG"), Item("Images\\Readme.txt")));

            var files = EnvPhoneDevice.GetListFilesFromProject(project, new[] { ".PNG", ".JPG" });

            // Results are relative to the project folder, in the order the tree is walked.
            Assert.Equal(new[] { "ApplicationIcon.png", "Images\\Back.JPG" }, files);
        }

        [Fact]
        public void ListsEveryFolderRelativeWithoutTrailingSeparator()
        {
            // Folders are listed depth first, nested ones included and an empty one too; the file
            // App.xaml is not.
            var project = NewProject(Item("App.xaml"), Item("Images\\", Item("Images\\Tiles\\", Item("Images\\Tiles\\Small.png"))), Item("Resources\\"));

            Assert.Equal(new[] { "Images", "Images\\Tiles", "Resources" }, EnvPhoneDevice.GetListFolderFromProject(project));
        }

        [Fact]
        public void NeutralResourcesLeaveOutCultureFiles()
        {
            var project = NewProject(Item("Strings.resx"), Item("Strings.de.resx"),
                Item("Resources\\", Item("Resources\\AppResources.resx", Item("Resources\\AppResources.Designer.cs")), Item("Resources\\AppResources.fr-FR.resx"), Item("Resources\\My.Messages.resx")));

            // Files with a culture before .resx, as .de and .fr-FR, are dropped, while
            // My.Messages.resx stays, so not every extra dot counts as a culture.
            Assert.Equal(new[] { "Strings.resx", "Resources\\AppResources.resx", "Resources\\My.Messages.resx" }, EnvPhoneDevice.GetListNeutralResourcesFromProject(project));
        }

        [Fact]
        public void FindsNestedFolderButNotRootOrMissing()
        {
            ProjectItem tiles = Item("Images\\Tiles\\");
            var project = NewProject(Item("Images\\", tiles), Item("Tiles.png"));

            // A folder is found by its full relative path: Tiles alone matches neither the nested
            // folder nor the file Tiles.png, and an empty path does not give the project root.
            Assert.Same(tiles, EnvPhoneDevice.FolderExistProject(project, "Images\\Tiles"));
            Assert.Null(EnvPhoneDevice.FolderExistProject(project, ""));
            Assert.Null(EnvPhoneDevice.FolderExistProject(project, "Tiles"));
        }

        [Fact]
        public void CreatesOnlyAMissingFolder()
        {
            ProjectItem resources = Item("Resources\\");
            ProjectItem added = Item("Lang\\");
            var items = ItemsMock(resources);
            // AddFolder is set up only for Lang.
            items.Setup(m => m.AddFolder("Lang", It.IsAny<string>())).Returns(added);
            var project = NewProject("App", items.Object);

            Assert.Same(resources, EnvPhoneDevice.CreateFolderProject(project, "Resources"));
            Assert.Same(added, EnvPhoneDevice.CreateFolderProject(project, "Lang"));
            // Resources already exists and is returned as is, so AddFolder runs only once, for
            // Lang.
            items.Verify(m => m.AddFolder(It.IsAny<string>(), It.IsAny<string>()), Times.Once());
        }

        [Fact]
        public void LanguageTableBothWays()
        {
            var table = EnvPhoneDevice.PhoneLanguageSupport();

            // First and Last check the order in which the table lists its 24 cultures, from zh-CN
            // to sv-SE.
            Assert.Equal(24, table.Count);
            Assert.Equal("zh-CN", table.Keys.First());
            Assert.Equal("sv-SE", table.Keys.Last());
            Assert.Equal(WindowsPhoneCommands.Resources.LngfrFR, EnvPhoneDevice.GetValuePhoneLanguageSupport("fr-FR"));
            Assert.Equal("pt-PT", EnvPhoneDevice.GetKeyPhoneLanguageSupport(WindowsPhoneCommands.Resources.LngptPT));
            // Unknown names and null give null in both directions rather than throwing.
            Assert.Null(EnvPhoneDevice.GetValuePhoneLanguageSupport("xx-XX"));
            Assert.Null(EnvPhoneDevice.GetKeyPhoneLanguageSupport("Klingon"));
            Assert.Null(EnvPhoneDevice.GetValuePhoneLanguageSupport(null));
            Assert.Null(EnvPhoneDevice.GetKeyPhoneLanguageSupport(null));
        }

        [Fact]
        public void SupportedCulturesOfTheProjectFile()
        {
            var project = NewProject();
            File.WriteAllText(_projectFile,
                "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>" +
                "<AssemblyName>App</AssemblyName><SupportedCultures>en-US;fr-FR</SupportedCultures></PropertyGroup></Project>");
            // The value comes back exactly as written, separators included.
            Assert.Equal("en-US;fr-FR", EnvPhoneDevice.GetSupportedCultures(project));

            File.WriteAllText(_projectFile,
                "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup>" +
                "<AssemblyName>App</AssemblyName></PropertyGroup></Project>");
            // Without a SupportedCultures element the result is an empty string, not null.
            Assert.Equal("", EnvPhoneDevice.GetSupportedCultures(project));
        }

        [Fact]
        public void FlavoredPhoneProjectIsCSharpAndPhone()
        {
            var hierarchy = new Mock<IVsHierarchy>();
            string guids = "{C089C8C0-30E0-4E22-80C0-CE093F111A43};{fae04ec0-301f-11d3-bf4b-00c04f79efbc}";
            // As<> makes the same mock also implement IVsAggregatableProject; the out value is the
            // semicolon-separated GUID list and 0 is the success code.
            hierarchy.As<IVsAggregatableProject>().Setup(a => a.GetAggregateProjectTypeGuids(out guids)).Returns(0);

            Assert.True(EnvPhoneDevice.IsPhoneProject(hierarchy.Object));
            Assert.True(EnvPhoneDevice.IsCSharpProject(hierarchy.Object));
            // A project flavored as phone over C# passes both checks and counts as valid.
            Assert.True(EnvPhoneDevice.IsValidProject(hierarchy.Object));
            Assert.False(EnvPhoneDevice.IsVbProject(hierarchy.Object));
        }

        [Fact]
        public void PlainProjectIsKnownByItsTypeGuid()
        {
            var hierarchy = new Mock<IVsHierarchy>();
            Guid vb = new Guid("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}");
            // This mock has no aggregatable interface, so the GUID comes from the type GUID
            // property; the GUID here is the one the test calls vb.
            hierarchy.Setup(h => h.GetGuidProperty(It.IsAny<uint>(), (int)__VSHPROPID.VSHPROPID_TypeGuid, out vb)).Returns(0);

            Assert.True(EnvPhoneDevice.IsVbProject(hierarchy.Object));
            Assert.False(EnvPhoneDevice.IsPhoneProject(hierarchy.Object));
            // A null hierarchy is reported as not valid rather than raising an error.
            Assert.False(EnvPhoneDevice.IsValidProject(null));
        }
    }
}
