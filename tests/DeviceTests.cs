/*
 * Tests WPhoneDevice and EnvPhoneDevice against a device folder made per test, with Dispose
 * undoing each step of the constructor. Deploy builds a XAP with XapFileTests.MakeXap, reads it
 * back through XapFile and installs it. The tests cover the app listing, device info, mapping of
 * error codes to text, and reading an app's stored settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace WindowsPhoneCommands.Tests
{
    /// <summary>
    /// The phone is the device stand-in's folder (SMARTDEVICE_FOLDER), here a temp folder; the
    /// deployed-apps cache is the user's, restored after each test. One class, so no test runs in
    /// parallel with another on this static state.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "wpc-device-" + Guid.NewGuid().ToString("N"));
        private readonly string _phone;
        private readonly string _cache = Path.Combine(Common.FolderData(), "DeployedApps.xml");
        private readonly byte[] _savedCache;

        public DeviceTests()
        {
            Directory.CreateDirectory(_folder);
            _phone = Path.Combine(_folder, "Phone");
            // Set before Connect, so the connection made next uses this test's folder.
            Environment.SetEnvironmentVariable("SMARTDEVICE_FOLDER", _phone);
            // null records that no cache file existed, so Dispose deletes the file instead of
            // writing old bytes back.
            _savedCache = File.Exists(_cache) ? File.ReadAllBytes(_cache) : null;
            WPhoneDevice.Connect();
        }

        public void Dispose()
        {
            // Disconnected first, while the folder still exists and the variable still points at
            // it.
            WPhoneDevice.Disconnect();
            Environment.SetEnvironmentVariable("SMARTDEVICE_FOLDER", null);
            if (_savedCache == null)
                File.Delete(_cache);
            else
                File.WriteAllBytes(_cache, _savedCache);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Deploys a XAP made by the test as XapDeployDialog does, and returns what XapFile read.
        /// </summary>
        private XapFile Deploy(string productId, string title)
        {
            string path = XapFileTests.MakeXap(_folder, productId, title);
            var xap = new XapFile(path);
            // The product ID from XapFile has no braces; the Guid constructor accepts that form.
            WPhoneDevice.CurrentDevice.InstallApplication(new Guid(xap.Guid), new Guid(), xap.Genre, xap.Icon, path);
            return xap;
        }

        [Fact]
        public void DeployedXapIsInstalledAndListedOnce()
        {
            XapFile xap = Deploy("6B1E0C2A-3D4F-4E5A-8B9C-0D1E2F3A4B5C", "Deployed");

            EnvPhoneDevice.UpdateCacheApp(xap.Title, xap.Title, xap.Guid);
            // The same call twice must still leave one entry in the listing.
            EnvPhoneDevice.UpdateCacheApp(xap.Title, xap.Title, xap.Guid);

            Assert.True(WPhoneDevice.CurrentDevice.IsApplicationInstalled(new Guid(xap.Guid)));
            WpDeployApplication app = Assert.Single(WPhoneDevice.GetInstalledApps());
            Assert.Equal(xap.Guid, app.Guid);
        }

        [Fact]
        public void RedeployWithBracesUpdatesTitleAndAlias()
        {
            XapFile xap = Deploy("7C2F1D3B-4E5A-4F6B-9CAD-1E2F3A4B5C6D", "First");
            EnvPhoneDevice.UpdateCacheApp(xap.Title, "Alias", xap.Guid);

            // The braced form of the same GUID still matches the existing entry, so both title and
            // alias are replaced instead of a second app being added.
            EnvPhoneDevice.UpdateCacheApp("Second", "Second", "{" + xap.Guid + "}");

            WpDeployApplication app = Assert.Single(WPhoneDevice.GetInstalledApps());
            Assert.Equal("Second", app.Title);
            Assert.Equal("Second", app.RenameTitle);
        }

        [Fact]
        public void DeviceInfoNamesTheDevice()
        {
            List<KeyValuePair<string, string>> info = WPhoneDevice.GetDeviceInfo();

            // The first line is the platform; its value equals the name of the Phone folder set in
            // the constructor.
            Assert.Equal(new KeyValuePair<string, string>(Resources.Plataform, "Phone"), info[0]);
            Assert.Contains(info, line => line.Key == Resources.AvailableMemory);
        }

        [Fact]
        public void ErrorCodeInMessageGivesItsText()
        {
            // The code is found inside other text and matched without regard to case, as
            // 0X8973180e in the next line shows.
            Assert.Equal(Resources.Err0X81030110, WPhoneDevice.ErroCodeDevice("Install failed: 0x81030110."));
            Assert.Equal(Resources.Err0X8973180E, WPhoneDevice.ErroCodeDevice("Error 0X8973180e"));
        }

        [Fact]
        public void MessageWithoutKnownCodePassesThrough()
        {
            Assert.Equal("Timed out", WPhoneDevice.ErroCodeDevice("Timed out"));
            // A well-formed code with no text of its own is returned with the rest of the message
            // unchanged.
            Assert.Equal("Failed 0x80004005", WPhoneDevice.ErroCodeDevice("Failed 0x80004005"));
        }

        [Fact]
        public void ReadsAppSettingsWithKnownAndUnknownTypes()
        {
            XapFile xap = Deploy("8D3A2E4C-5F6B-4A7C-8DBE-2F3A4B5C6D7E", "Settings");
            // The settings file starts with a line of assembly-qualified type names split by NUL
            // characters, then CRLF and the DataContract XML; the last type names an assembly that
            // is not present here.
            string types = typeof(int).AssemblyQualifiedName + "\0" + typeof(string).AssemblyQualifiedName + "\0" +
                           typeof(List<string>).AssemblyQualifiedName + "\0" + "MyGame.Player, MyGame, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
            // The file sits under Apps, the lower-case GUID and IsolatedStore in the phone folder.
            File.WriteAllText(Path.Combine(_phone, "Apps", xap.Guid.ToLowerInvariant(), "IsolatedStore", "__ApplicationSettings"),
                types + "\r\n" +
                "<ArrayOfKeyValueOfstringanyType xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">" +
                "<KeyValueOfstringanyType><Key>count</Key><Value i:type=\"d3p1:int\" xmlns:d3p1=\"http://www.w3.org/2001/XMLSchema\">3</Value></KeyValueOfstringanyType>" +
                "<KeyValueOfstringanyType><Key>name</Key><Value i:type=\"d3p1:string\" xmlns:d3p1=\"http://www.w3.org/2001/XMLSchema\">Ann</Value></KeyValueOfstringanyType>" +
                "<KeyValueOfstringanyType><Key>levels</Key><Value i:type=\"ArrayOfstring\"><string>one</string><string>two</string></Value></KeyValueOfstringanyType>" +
                "<KeyValueOfstringanyType><Key>player</Key><Value i:type=\"d3p1:Player\" xmlns:d3p1=\"http://schemas.datacontract.org/2004/07/MyGame\"><d3p1:Score>10</d3p1:Score></Value></KeyValueOfstringanyType>" +
                "</ArrayOfKeyValueOfstringanyType>", Encoding.UTF8);

            Dictionary<string, object> settings = WPhoneDevice.GetAppSettings(new Guid(xap.Guid));

            Assert.Equal(4, settings.Count);
            Assert.Equal(3, settings["count"]);
            Assert.Equal("Ann", settings["name"]);
            // An ArrayOfstring value comes back as a List<string>.
            Assert.Equal(new List<string> { "one", "two" }, settings["levels"]);
            // A value of an unknown type stays a raw XmlNode, stored under the key plus '|' and
            // the type's local name: player becomes player|Player.
            Assert.Equal("10", Assert.IsAssignableFrom<XmlNode>(settings["player|Player"]).InnerText);
        }

        [Fact]
        public void AppWithoutSettingsGivesNull()
        {
            XapFile xap = Deploy("9E4B3F5D-6A7C-4B8D-9ECF-3A4B5C6D7E8F", "NoSettings");

            // With no settings file the result is null, not an empty dictionary.
            Assert.Null(WPhoneDevice.GetAppSettings(new Guid(xap.Guid)));
        }
    }
}
