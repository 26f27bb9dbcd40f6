using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace WindowsPhoneCommands {
    public enum EngineTranslate {
        Google,
        Bing
    }

    /// <summary>
    /// The user's settings, kept as XML in this extension's data folder. UrlGoogle, FindjsonGoogle,
    /// BingClientId, BingSecretCode and ProxyPassword are stored encrypted with the settings password.
    /// </summary>
    public class UserSettings {
        private static UserSettings _current;

        public static UserSettings Current {
            get {
                if (_current == null)
                    ReLoad();
                return _current;
            }
        }

        internal static string FilePath {
            get { return Path.Combine(Common.FolderData(), "UserSettings.xml"); }
        }

        public static void ReLoad() {
            if (!File.Exists(FilePath)) {
                _current = new UserSettings();
                return;
            }
            using (var stream = File.OpenRead(FilePath)) {
                _current = (UserSettings)new XmlSerializer(typeof(UserSettings)).Deserialize(stream);
            }
        }

        public static void Save() {
            using (var stream = File.Create(FilePath)) {
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, Current);
            }
        }

        public string FolderLanguages { get; set; } = "Resources";
        public string NeutralResource { get; set; } = "AppResources.resx";
        public string XamlClassHelper { get; set; } = "LocalizedStrings";
        public EngineTranslate EngineTranslate { get; set; } = EngineTranslate.Google;
        public bool PromptPwd { get; set; }
        public string Md5Password { get; set; }
        public string UrlGoogle { get; set; }
        public string FindjsonGoogle { get; set; }
        public string BingClientId { get; set; }
        public string BingSecretCode { get; set; }
        public string BingTokenUrl { get; set; } = "https://datamarket.accesscontrol.windows.net/v2/OAuth2-13";
        public string BingTranslateUrl { get; set; } = "http://api.microsofttranslator.com/v2/Http.svc/Translate";
        public string ProxyAddressAndPort { get; set; }
        public string ProxyUserDomain { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }

        public bool HasBingCredencial {
            get { return !string.IsNullOrEmpty(BingClientId) && !string.IsNullOrEmpty(BingSecretCode); }
        }

        /// <summary>
        /// The settings password, which the stored secrets are encrypted with.
        /// </summary>
        internal string Password() {
            return EncryptDecryptMd5.DecryptString(Md5Password, "ENCRYPTION-KEY-PLACEHOLDER");
        }

        /// <summary>
        /// The proxy the engines go through, built as the settings dialog's connection test builds it:
        /// no address means the default proxy with the default credentials.
        /// </summary>
        internal WebProxy Proxy() {
            if (string.IsNullOrEmpty(ProxyAddressAndPort))
                return new WebProxy {
                    UseDefaultCredentials = true
                };
            return new WebProxy(ProxyAddressAndPort, true, null, new NetworkCredential(ProxyUserName, EncryptDecryptMd5.DecryptString(ProxyPassword, Password()), ProxyUserDomain)) {
                UseDefaultCredentials = false
            };
        }
    }
}
