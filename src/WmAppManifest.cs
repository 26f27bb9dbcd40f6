/*
 * Holds the manifest values as plain settable properties, with no checks, logic or defaults, so
 * each text field stays null and each flag stays false until a reader assigns it.
 */
namespace WindowsPhoneCommands
{
    /// <summary>
    /// The fields of a project's WMAppManifest.xml that the manifest editor shows and the package
    /// caches, as EnvPhoneDevice.ReadWmAppManifest reads them.
    /// </summary>
    public class WmAppManifest
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string Publisher { get; set; }
        public string Version { get; set; }
        public bool IsBeta { get; set; }
        public bool HasSettings { get; set; }
        public bool SingleInst { get; set; }
        public string IconApp { get; set; }
        public string StartPage { get; set; }
        public string TokenId { get; set; }
        public string TileBackground { get; set; }
        /// <summary>
        /// TileCount is kept as a string rather than a number, so nothing here parses it or checks
        /// its range.
        /// </summary>
        public string TileCount { get; set; }
        public string TileTitle { get; set; }
        /// <summary>
        /// Each Cap property is an independent boolean, one per capability, and setting one never
        /// touches another.
        /// </summary>
        public bool CapGamerSrv { get; set; }
        public bool CapIdentDevive { get; set; }
        public bool CapIdentUser { get; set; }
        public bool CapLocation { get; set; }
        public bool CapMediaLib { get; set; }
        public bool CapMicrophone { get; set; }
        public bool CapNetworking { get; set; }
        public bool CapPhoneDialer { get; set; }
        public bool CapPushNotif { get; set; }
        public bool CapSensor { get; set; }
        public bool CapWebBrowser { get; set; }
        public bool CapCamera { get; set; }
        public bool CapContacts { get; set; }
        public bool CapAppointments { get; set; }
    }
}
