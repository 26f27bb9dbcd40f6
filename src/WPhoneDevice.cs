// SKELETON (issue 3 fills it): the signatures are fixed, MainControl (issue 6) calls them.
using System;
using System.Collections.Generic;
using Microsoft.SmartDevice.Connectivity;

namespace WindowsPhoneCommands
{
    internal static class WPhoneDevice
    {
        public static bool IsConnected { get; private set; }

        public static Device CurrentDevice { get; private set; }

        /// <summary>Connects to the phone; throws with the device's message when it can't.</summary>
        public static void Connect() { throw new NotImplementedException(); }

        public static void Disconnect() { throw new NotImplementedException(); }

        /// <summary>The connected device's system info, as (Resources label, value) lines for the main window.</summary>
        public static List<KeyValuePair<string, string>> GetDeviceInfo() { throw new NotImplementedException(); }

        /// <summary>The cached deployed apps (EnvPhoneDevice.ReadCacheApp) that are installed on the current device.</summary>
        public static List<WpDeployApplication> GetInstalledApps() { throw new NotImplementedException(); }

        /// <summary>The app's __ApplicationSettings read from its isolated store; null when it has none.</summary>
        public static Dictionary<string, object> GetAppSettings(Guid productId) { throw new NotImplementedException(); }

        public static string ErroCodeDevice(string message) { throw new NotImplementedException(); }
    }
}
