// SKELETON (issue 4 fills it)
using System;

namespace WindowsPhoneCommands
{
    public enum EngineTranslate
    {
        Google,
        Bing
    }

    public class UserSettings
    {
        public static UserSettings Current { get; private set; }
        public static void ReLoad() { throw new NotImplementedException(); }
        public static void Save() { throw new NotImplementedException(); }

        public string FolderLanguages { get; set; }
        public string NeutralResource { get; set; }
        public string XamlClassHelper { get; set; }
        public EngineTranslate EngineTranslate { get; set; }
        public bool PromptPwd { get; set; }
        public string Md5Password { get; set; }
        public string UrlGoogle { get; set; }
        public string FindjsonGoogle { get; set; }
        public string BingClientId { get; set; }
        public string BingSecretCode { get; set; }
        public string ProxyAddressAndPort { get; set; }
        public string ProxyUserDomain { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public bool HasBingCredencial { get { throw new NotImplementedException(); } }
    }
}
