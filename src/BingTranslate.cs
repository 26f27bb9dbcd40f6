/*
 * Translates text in two steps: a form POST of the decrypted client id and secret to the stored
 * token URL returns a JSON access token, which is then sent as a bearer header on a GET to the
 * stored translate URL. The translate response body holds the translation. Both requests go
 * through the same proxy from the user settings.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace WindowsPhoneCommands {
    internal static class BingTranslate {
        /// <summary>
        /// Takes an access token with the stored client id and secret, then asks for the translation with it;
        /// on any failure returns an empty string, with the error's message in errmsg.
        /// </summary>
        public static string TranslateText(string text, string from, string to, out string errmsg) {
            // errmsg stays null on success, so an empty translation with a null errmsg is a real
            // result, not a failure.
            errmsg = null;
            try {
                // The stored client id and secret are encrypted, and this password from the
                // settings decrypts both before they go into the form.
                string password = UserSettings.Current.Password();
                WebProxy proxy = UserSettings.Current.Proxy();

                // Each value is URL-encoded so that a '&' or '=' inside the id or secret cannot
                // split the form fields.
                byte[] form = Encoding.UTF8.GetBytes("grant_type=client_credentials" +
                                                     "&client_id=" + HttpUtility.UrlEncode(EncryptDecryptMd5.DecryptString(UserSettings.Current.BingClientId, password)) +
                                                     "&client_secret=" + HttpUtility.UrlEncode(EncryptDecryptMd5.DecryptString(UserSettings.Current.BingSecretCode, password)) +
                                                     "&scope=" + HttpUtility.UrlEncode("http://api.microsofttranslator.com"));
                var tokenRequest = (HttpWebRequest)WebRequest.Create(UserSettings.Current.BingTokenUrl);
                tokenRequest.Proxy = proxy;
                tokenRequest.Method = "POST";
                tokenRequest.ContentType = "application/x-www-form-urlencoded";
                // The length is set before GetRequestStream is called, and it counts UTF-8 bytes
                // rather than characters.
                tokenRequest.ContentLength = form.Length;
                using (Stream stream = tokenRequest.GetRequestStream()) {
                    stream.Write(form, 0, form.Length);
                }

                AdmAccessToken token;
                using (WebResponse response = tokenRequest.GetResponse()) {
                    // Only access_token of the parsed token is used below, as the bearer value.
                    token = (AdmAccessToken)new DataContractJsonSerializer(typeof(AdmAccessToken)).ReadObject(response.GetResponseStream());
                }

                // Only the text is escaped; the language codes are appended as given.
                var translateRequest = (HttpWebRequest)WebRequest.Create(UserSettings.Current.BingTranslateUrl + "?text=" + Uri.EscapeDataString(text) + "&from=" + from + "&to=" + to);
                translateRequest.Proxy = proxy;
                translateRequest.Headers.Add("Authorization", "Bearer " + token.access_token);
                using (WebResponse response = translateRequest.GetResponse()) {
                    // The body is an XML-serialized string element, so a DataContractSerializer
                    // for string yields the plain translated text.
                    return (string)new DataContractSerializer(typeof(string)).ReadObject(response.GetResponseStream());
                }
            }
            catch (Exception ex) {
                errmsg = ex.Message;
                return string.Empty;
            }
        }
    }
}
