using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace WindowsPhoneCommands
{
    internal static class Common
    {
        /// <summary>
        /// This extension's data folder (deployed-apps cache, user settings), created on demand.
        /// </summary>
        public static string FolderData()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsPhoneCommands");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// True when every typed character is a digit, so the version and count boxes take numbers only.
        /// </summary>
        public static bool ValidNumericChars(string text)
        {
            return text.All(char.IsDigit);
        }

        /// <summary>
        /// Callers assign the result through the XML DOM, which escapes markup itself; what is left
        /// to do is dropping the characters that XML cannot hold, so the manifest still saves.
        /// </summary>
        public static string XmlEscape(string text)
        {
            return new string(text.Where(XmlConvert.IsXmlChar).ToArray());
        }
    }
}
