using System;
using System.IO;
using System.Linq;
using System.Text;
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
        /// True when every typed character is a digit '0'-'9', so the version and count boxes take numbers only.
        /// </summary>
        public static bool ValidNumericChars(string text)
        {
            return text.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// Callers assign the result through the XML DOM, which escapes markup itself; what is left
        /// to do is dropping the characters that XML cannot hold, so the manifest still saves; a valid
        /// surrogate pair stays.
        /// </summary>
        public static string XmlEscape(string text)
        {
            var kept = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                    kept.Append(text[i]);
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                    kept.Append(text, i++, 2);
            }
            return kept.ToString();
        }
    }
}
