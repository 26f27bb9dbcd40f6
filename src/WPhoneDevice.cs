using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SmartDevice.Connectivity;

namespace WindowsPhoneCommands
{
    internal static class WPhoneDevice
    {
        private const string SettingsFile = "__ApplicationSettings";

        public static bool IsConnected { get; private set; }

        public static Device CurrentDevice { get; private set; }

        /// <summary>Connects to the phone; throws with the device's message when it can't.</summary>
        public static void Connect()
        {
            Device device = Device.Find();
            device.Connect();
            CurrentDevice = device;
            IsConnected = true;
        }

        public static void Disconnect()
        {
            if (CurrentDevice != null)
                CurrentDevice.Disconnect();
            CurrentDevice = null;
            IsConnected = false;
        }

        /// <summary>The connected device's system info, as (Resources label, value) lines for the main window.</summary>
        public static List<KeyValuePair<string, string>> GetDeviceInfo()
        {
            SystemInfo info = CurrentDevice.GetSystemInfo();
            return new List<KeyValuePair<string, string>>
                       {
                           new KeyValuePair<string, string>(Resources.Plataform, CurrentDevice.Name),
                           new KeyValuePair<string, string>(Resources.Version, info.OSMajor + "." + info.OSMinor),
                           new KeyValuePair<string, string>(Resources.Build, info.OSBuildNo.ToString()),
                           new KeyValuePair<string, string>(Resources.Processor, info.NumberOfProcessors.ToString()),
                           new KeyValuePair<string, string>(Resources.Architecture, info.ProcessorArchitecture),
                           new KeyValuePair<string, string>(Resources.TotalMemory, (info.TotalPhys / 1048576).ToString("N0") + " MB"),
                           new KeyValuePair<string, string>(Resources.AvailableMemory, (info.AvailPhys / 1048576).ToString("N0") + " MB")
                       };
        }

        /// <summary>The cached deployed apps (EnvPhoneDevice.ReadCacheApp) that are installed on the current device.</summary>
        public static List<WpDeployApplication> GetInstalledApps()
        {
            return EnvPhoneDevice.ReadCacheApp().Where(app => CurrentDevice.IsApplicationInstalled(new Guid(app.Guid))).ToList();
        }

        /// <summary>The app's __ApplicationSettings read from its isolated store; null when it has none.</summary>
        public static Dictionary<string, object> GetAppSettings(Guid productId)
        {
            RemoteIsolatedStorageFile store = CurrentDevice.GetApplication(productId).GetIsolatedStore();
            if (!store.FileExists(SettingsFile))
                return null;
            string file = Path.GetTempFileName();
            string text;
            try
            {
                store.ReceiveFile(SettingsFile, file);
                text = File.ReadAllText(file, Encoding.UTF8);
            }
            finally
            {
                File.Delete(file);
            }
            return ReadSettings(text);
        }

        /// <summary>
        /// The settings file: its first line lists the assembly-qualified names of the value types,
        /// separated by '\0'; the rest is the DataContractSerializer XML of the settings dictionary.
        /// A value of a type that loads is read as that type; any other stays XML, under "key|Type".
        /// </summary>
        private static Dictionary<string, object> ReadSettings(string text)
        {
            int endLine = text.IndexOf('\n');
            List<AssembliesTypes> types = text.Substring(0, endLine).Trim('\r')
                .Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => new AssembliesTypes { Name = name, Type = Type.GetType(name) })
                .ToList();
            types.ForEach(t => t.KnownType = t.Type != null);
            var serializer = new DataContractSerializer(typeof(object), types.Where(t => t.KnownType).Select(t => t.Type));

            var doc = new XmlDocument();
            doc.LoadXml(text.Substring(endLine + 1));
            var settings = new Dictionary<string, object>();
            foreach (XmlElement pair in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string key = pair["Key", doc.DocumentElement.NamespaceURI].InnerText;
                XmlElement value = pair["Value", doc.DocumentElement.NamespaceURI];
                try
                {
                    settings.Add(key, serializer.ReadObject(new XmlNodeReader(value), false));
                }
                catch (SerializationException)
                {
                    string typeName = value.GetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance");
                    settings.Add(key + "|" + typeName.Substring(typeName.IndexOf(':') + 1), value);
                }
            }
            return settings;
        }

        /// <summary>
        /// The Resources text of the device error code (0x........) found in the message; the message
        /// itself when it holds none or one without a text.
        /// </summary>
        public static string ErroCodeDevice(string message)
        {
            Match code = Regex.Match(message, "0x([0-9a-f]{8})", RegexOptions.IgnoreCase);
            if (!code.Success)
                return message;
            return Resources.ResourceManager.GetString("Err0X" + code.Groups[1].Value.ToUpperInvariant(), Resources.Culture) ?? message;
        }
    }
}
