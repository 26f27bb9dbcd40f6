// Stand-in for the phone device of the Microsoft.SmartDevice.Connectivity assembly (outside code):
// only the members the package calls. The phone is a folder on this machine, named by the
// SMARTDEVICE_FOLDER environment variable (default: LocalApplicationData/SmartDevice); it holds one
// folder per installed app (Apps/<product id>) with the app's XAP copy, its genre and icon path, its
// running state and its isolated store. Every answer is worked out from that folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.SmartDevice.Connectivity
{
    public class Device
    {
        private readonly string _folder;
        private bool _connected;

        private Device(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// The device's name: the name of its folder.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(_folder); }
        }

        /// <summary>
        /// Finds the device in the folder that SMARTDEVICE_FOLDER names, or in the default one.
        /// </summary>
        public static Device Find()
        {
            string folder = Environment.GetEnvironmentVariable("SMARTDEVICE_FOLDER");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartDevice");
            return new Device(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));
        }

        public void Connect()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Apps"));
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
        }

        public bool IsConnected()
        {
            return _connected;
        }

        /// <summary>
        /// The system of the machine the folder lives on; the memory is the folder's drive.
        /// </summary>
        public SystemInfo GetSystemInfo()
        {
            CheckConnected();
            var drive = new DriveInfo(Path.GetPathRoot(_folder));
            Version os = Environment.OSVersion.Version;
            return new SystemInfo
                       {
                           OSMajor = os.Major,
                           OSMinor = os.Minor,
                           OSBuildNo = os.Build,
                           NumberOfProcessors = Environment.ProcessorCount,
                           ProcessorArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                           TotalPhys = drive.TotalSize,
                           AvailPhys = drive.AvailableFreeSpace
                       };
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return Directory.Exists(AppFolder(productId));
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            if (!IsApplicationInstalled(productId))
                throw new InvalidOperationException("Application " + productId + " is not installed.");
            return new RemoteApplication(this, AppFolder(productId));
        }

        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            if (IsApplicationInstalled(productId))
                throw new InvalidOperationException("Application " + productId + " is already installed.");
            var application = new RemoteApplication(this, AppFolder(productId));
            application.Store(genre, iconPath, xapPath);
            return application;
        }

        /// <summary>
        /// Brings the device to the front; the folder has nothing to show, so only the connection counts.
        /// </summary>
        public void Activate()
        {
            CheckConnected();
        }

        internal void CheckConnected()
        {
            if (!_connected)
                throw new InvalidOperationException("The device " + Name + " is not connected.");
        }

        private string AppFolder(Guid productId)
        {
            CheckConnected();
            return Path.Combine(_folder, "Apps", productId.ToString("D"));
        }
    }
}
