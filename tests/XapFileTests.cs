/*
 * Builds small XAP files in a temp folder made per test and checks what XapFile reads from them;
 * MakeXap is internal and static so DeviceTests can deploy the same kind of file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace WindowsPhoneCommands.Tests
{
    public class XapFileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wpc-xap-" + Guid.NewGuid().ToString("N"));

        public XapFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes a XAP (a zip) holding a WMAppManifest.xml under Properties/, as a phone build makes it.
        /// </summary>
        internal static string MakeXap(string folder, string productId, string title)
        {
            string path = Path.Combine(folder, title + ".xap");
            // Create mode writes a new archive at the path, and the using block finishes it before
            // XapFile opens it.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // An empty App.dll entry, so the manifest is found among other entries.
                zip.CreateEntry("App.dll");
                // The entry path uses '/' inside the zip, under Properties.
                var entry = zip.CreateEntry("Properties/WMAppManifest.xml");
                using (var writer = new StreamWriter(entry.Open(), Encoding.UTF8))
                {
                    // The product ID is wrapped in braces here and XapFile gives it back without
                    // them; the title goes into the attribute and the file name as given, so it
                    // must be valid in both.
                    writer.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                 "<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2009/deployment\" AppPlatformVersion=\"7.1\">" +
                                 "<App xmlns=\"\" ProductID=\"{" + productId + "}\" Title=\"" + title + "\" RuntimeType=\"Silverlight\" Version=\"1.2.0.0\" Genre=\"apps.normal\" Author=\"Jane Doe\" Description=\"d\" Publisher=\"p\">" +
                                 "<IconPath IsRelative=\"true\" IsResource=\"false\">ApplicationIcon.png</IconPath>" +
                                 "</App></Deployment>");
                }
            }
            return path;
        }

        [Fact]
        public void ReadsTheManifestOfAXap()
        {
            var xap = new XapFile(MakeXap(_folder, "0D3AE2B1-7C3F-4A55-9E0B-6C1D2E3F4A5B", "MyApp"));

            Assert.Equal("0D3AE2B1-7C3F-4A55-9E0B-6C1D2E3F4A5B", xap.Guid);
            Assert.Equal("MyApp", xap.Title);
            Assert.Equal("Jane Doe", xap.Author);
            Assert.Equal("1.2.0.0", xap.Version);
            Assert.Equal("apps.normal", xap.Genre);
            Assert.Equal("ApplicationIcon.png", xap.Icon);
        }

        [Fact]
        public void MissingFileThrows()
        {
            // The constructor throws for a missing file rather than giving an empty result.
            Assert.Throws<FileNotFoundException>(() => new XapFile(Path.Combine(_folder, "none.xap")));
        }
    }
}
