/*
 * Tests the saved user settings and the Google and Bing translators against a local
 * TranslateServer started per test. The constructor keeps a copy of the settings file, reloads the
 * settings and sets a known password; Dispose stops the server, puts the file back and reloads
 * again so later tests see the old state. Translator settings are stored encrypted with that
 * password, which is itself stored encrypted under a fixed key; Stored repeats that two-step
 * scheme.
 */
using System;
using System.IO;
using Xunit;

namespace WindowsPhoneCommands.Tests
{
    /// <summary>
    /// UserSettings.Current is static: every test that touches it belongs to this collection.
    /// </summary>
    [CollectionDefinition("UserSettings", DisableParallelization = true)]
    public class UserSettingsCollection
    {
    }

    [Collection("UserSettings")]
    public class TranslateTests : IDisposable
    {
        private const string Password = "pa55word";
        private readonly byte[] _savedFile;
        /// <summary>
        /// Built with the client ID and secret it accepts; the tests pass these or others through
        /// UseBing.
        /// </summary>
        private readonly TranslateServer _server = new TranslateServer("my-client", "my-secret");

        public TranslateTests()
        {
            _savedFile = File.Exists(UserSettings.FilePath) ? File.ReadAllBytes(UserSettings.FilePath) : null;
            _server.Start();
            // ReLoad comes before the assignments below, since it replaces the values in Current
            // with those from the file.
            UserSettings.ReLoad();
            UserSettings.Current.Md5Password = EncryptDecryptMd5.EncryptString(Password, "ENCRYPTION-KEY-PLACEHOLDER");
            // Clears any proxy left in the saved settings.
            UserSettings.Current.ProxyAddressAndPort = string.Empty;
        }

        public void Dispose()
        {
            _server.Stop();
            if (_savedFile != null)
                File.WriteAllBytes(UserSettings.FilePath, _savedFile);
            else
                File.Delete(UserSettings.FilePath);
            UserSettings.ReLoad();
        }

        /// <summary>
        /// Encrypts a value as UserSettingsDialog stores it.
        /// </summary>
        private static string Stored(string value)
        {
            return EncryptDecryptMd5.EncryptString(value, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER"));
        }

        private void UseGoogle(string url, string field)
        {
            UserSettings.Current.UrlGoogle = Stored(url);
            UserSettings.Current.FindjsonGoogle = Stored(field);
        }

        private void UseBing(string clientId, string secret)
        {
            UserSettings.Current.BingClientId = Stored(clientId);
            UserSettings.Current.BingSecretCode = Stored(secret);
            // The Bing URLs are stored in plain text, unlike the credentials.
            UserSettings.Current.BingTokenUrl = _server.TokenUrl;
            UserSettings.Current.BingTranslateUrl = _server.TranslateUrl;
        }

        [Fact]
        public void SettingsSavedAreReadBackAfterReLoad()
        {
            UserSettings.Current.EngineTranslate = EngineTranslate.Bing;
            UserSettings.Current.FolderLanguages = "Lang";
            UserSettings.Current.BingClientId = Stored("my-client");
            UserSettings.Save();
            // Changed after Save, so the assertion below proves ReLoad read the file back.
            UserSettings.Current.EngineTranslate = EngineTranslate.Google;

            UserSettings.ReLoad();

            Assert.Equal(EngineTranslate.Bing, UserSettings.Current.EngineTranslate);
            Assert.Equal("Lang", UserSettings.Current.FolderLanguages);
            // NeutralResource was never set here yet reads AppResources.resx, a default filled in
            // on load.
            Assert.Equal("AppResources.resx", UserSettings.Current.NeutralResource);
            Assert.Equal("my-client", EncryptDecryptMd5.DecryptString(UserSettings.Current.BingClientId, EncryptDecryptMd5.DecryptString(UserSettings.Current.Md5Password, "ENCRYPTION-KEY-PLACEHOLDER")));
        }

        [Fact]
        public void WithoutFileReLoadGivesDefaults()
        {
            File.Delete(UserSettings.FilePath);

            UserSettings.ReLoad();

            Assert.Equal("Resources", UserSettings.Current.FolderLanguages);
            Assert.Equal("LocalizedStrings", UserSettings.Current.XamlClassHelper);
            Assert.Equal(EngineTranslate.Google, UserSettings.Current.EngineTranslate);
            Assert.False(UserSettings.Current.PromptPwd);
        }

        [Fact]
        public void HasBingCredencialNeedsBothValues()
        {
            UserSettings.Current.BingClientId = Stored("my-client");
            // With only the client ID set, the credential check fails.
            UserSettings.Current.BingSecretCode = null;

            Assert.False(UserSettings.Current.HasBingCredencial);
        }

        [Fact]
        public void GoogleReturnsTheStoredField()
        {
            UseGoogle(_server.GoogleUrl, "translatedText");

            string errmsg;
            string result = GoogleTranslate.TranslateText("Hello world & more", "en", "pt", out errmsg);

            // The server echoes the text behind the target language in brackets; the & survives
            // the round trip.
            Assert.Equal("[pt] Hello world & more", result);
            Assert.True(string.IsNullOrEmpty(errmsg));
        }

        [Fact]
        public void GoogleAnswerWithoutTheFieldGivesError()
        {
            // The server answers in translatedText, so asking for translation finds nothing.
            UseGoogle(_server.GoogleUrl, "translation");

            string errmsg;
            string result = GoogleTranslate.TranslateText("Hello", "en", "pt", out errmsg);

            Assert.Equal(string.Empty, result);
            // The error names the missing field.
            Assert.Contains("translation", errmsg);
        }

        [Fact]
        public void GoogleUnreachableGivesEmptyAndError()
        {
            // A port from FreePort, where no server was started, makes the request fail.
            UseGoogle("http://127.0.0.1:" + TranslateServer.FreePort() + "/translate", "translatedText");

            string errmsg;
            string result = GoogleTranslate.TranslateText("Hello", "en", "pt", out errmsg);

            Assert.Equal(string.Empty, result);
            Assert.False(string.IsNullOrEmpty(errmsg));
        }

        [Fact]
        public void BingTakesTokenAndTranslates()
        {
            UseBing("my-client", "my-secret");

            string errmsg;
            string result = BingTranslate.TranslateText("Good morning", "en", "de", out errmsg);

            Assert.Equal("[de] Good morning", result);
            Assert.True(string.IsNullOrEmpty(errmsg));
        }

        [Fact]
        public void BingWrongSecretGivesEmptyAndError()
        {
            UseBing("my-client", "other-secret");

            string errmsg;
            string result = BingTranslate.TranslateText("Good morning", "en", "de", out errmsg);

            Assert.Equal(string.Empty, result);
            // The server rejects the token request for the wrong secret, and the 400 status shows
            // in the error.
            Assert.Contains("400", errmsg);
        }
    }
}
