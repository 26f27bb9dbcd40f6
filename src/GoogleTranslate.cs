/*
 * Translates text with one GET to a URL decrypted from the user settings, with the text and
 * language codes added as query parameters. The JSON answer is read through a JSON-to-XML reader,
 * and the result is the text of the first element named after a field that is also decrypted from
 * the settings. Any exception, including a missing field, ends as an empty result with its message
 * in errmsg.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Linq;

namespace WindowsPhoneCommands {
    internal static class GoogleTranslate {
        /// <summary>
        /// Asks the stored Google URL for the translation and returns the stored JSON field of the answer;
        /// on any failure returns an empty string, with the error's message in errmsg.
        /// </summary>
        public static string TranslateText(string text, string from, string to, out string errmsg) {
            errmsg = null;
            try {
                string password = UserSettings.Current.Password();
                string url = EncryptDecryptMd5.DecryptString(UserSettings.Current.UrlGoogle, password);
                string field = EncryptDecryptMd5.DecryptString(UserSettings.Current.FindjsonGoogle, password);

                // A stored URL that already has a query gets '&', so "…?key=x" becomes
                // "…?key=x&q=…"; otherwise '?' starts the query.
                var wr = (HttpWebRequest)WebRequest.Create(url + (url.Contains("?") ? "&" : "?") + "q=" + Uri.EscapeDataString(text) + "&source=" + from + "&target=" + to);
                wr.Proxy = UserSettings.Current.Proxy();

                XElement json;
                using (WebResponse response = wr.GetResponse())
                using (var stream = new MemoryStream()) {
                    response.GetResponseStream().CopyTo(stream);
                    // The body is buffered into a byte array for CreateJsonReader. The reader
                    // turns JSON object keys into element names, which Descendants then searches
                    // at any depth.
                    json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(stream.ToArray(), XmlDictionaryReaderQuotas.Max));
                }

                XElement value = json.Descendants(field).FirstOrDefault();
                if (value == null)
                    throw new InvalidOperationException("The answer has no field '" + field + "'.");
                return value.Value;
            }
            catch (Exception ex) {
                errmsg = ex.Message;
                return string.Empty;
            }
        }
    }
}
