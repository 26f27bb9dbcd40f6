// Stand-in for the Google and Bing translation services (Google's translate GET with a JSON answer;
// Bing's OAuth token endpoint and its translate GET with an XML string answer), served on loopback.
// Every reply is computed from the request: the translation is "[" + target + "] " + text.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace WindowsPhoneCommands.Tests
{
    public sealed class TranslateServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        /// A server on a free loopback port whose Bing token endpoint accepts only this client id and secret.
        /// </summary>
        public TranslateServer(string clientId, string clientSecret) : this(clientId, clientSecret, FreePort())
        {
        }

        public TranslateServer(string clientId, string clientSecret, int port)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; private set; }
        public string GoogleUrl { get { return BaseUrl + "language/translate/v2?key=k"; } }
        public string TokenUrl { get { return BaseUrl + "v2/OAuth2-13"; } }
        public string TranslateUrl { get { return BaseUrl + "v2/Http.svc/Translate"; } }

        /// <summary>
        /// A loopback port nothing listens on (free when asked).
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private string Token()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(_clientId + ":" + _clientSecret));
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = request.Url.AbsolutePath;
            byte[] body = new byte[0];

            if (path == "/language/translate/v2")
            {
                // The key in the query string is never read, so any key is accepted, unlike
                // Google's service, which rejects a request without a valid API key.
                string translated = "[" + request.QueryString["target"] + "] " + request.QueryString["q"];
                body = Encoding.UTF8.GetBytes("{\"data\":{\"translations\":[{\"translatedText\":" + Serialize(new DataContractJsonSerializer(typeof(string)), translated) + "}]}}");
                response.ContentType = "application/json";
            }
            else if (path == "/v2/OAuth2-13" && request.HttpMethod == "POST")
            {
                string form;
                using (var reader = new StreamReader(request.InputStream))
                    form = reader.ReadToEnd();
                var fields = form.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                if (fields["grant_type"] == "client_credentials" && fields["client_id"] == _clientId && fields["client_secret"] == _clientSecret)
                {
                    // The token is just the client id and secret in Base64, and the 600-second
                    // lifetime it reports is never enforced, whereas the real token service issues
                    // tokens that expire.
                    body = Encoding.UTF8.GetBytes("{\"access_token\":\"" + Token() + "\",\"token_type\":\"http://schemas.xmlsoap.org/ws/2009/11/swt-token-profile-1.0\",\"expires_in\":\"600\",\"scope\":\"" + fields["scope"] + "\"}");
                    response.ContentType = "application/json";
                }
                else
                    response.StatusCode = 400;
            }
            else if (path == "/v2/Http.svc/Translate")
            {
                if (request.Headers["Authorization"] == "Bearer " + Token())
                {
                    string translated = "[" + request.QueryString["to"] + "] " + request.QueryString["text"];
                    body = Encoding.UTF8.GetBytes(Serialize(new DataContractSerializer(typeof(string)), translated));
                    response.ContentType = "application/xml";
                }
                else
                    response.StatusCode = 401;
            }
            else
                response.StatusCode = 404;

            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static string Serialize(XmlObjectSerializer serializer, string value)
        {
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
