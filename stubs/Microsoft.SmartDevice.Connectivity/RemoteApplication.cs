// Stand-in for an app installed on the phone, of the Microsoft.SmartDevice.Connectivity assembly
// (outside code): its folder Apps/<product id> in the device folder holds Application.xap (the XAP
// copy), Application.txt (genre and icon path), Running (present while it runs) and IsolatedStore/.
using System;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class RemoteApplication
    {
        private readonly Device _device;
        private readonly string _folder;

        internal RemoteApplication(Device device, string folder)
        {
            _device = device;
            _folder = folder;
        }

        private string RunningFile
        {
            get { return Path.Combine(_folder, "Running"); }
        }

        public void Launch()
        {
            _device.CheckConnected();
            File.WriteAllText(RunningFile, string.Empty);
        }

        public void TerminateRunningInstances()
        {
            _device.CheckConnected();
            File.Delete(RunningFile);
        }

        public void Uninstall()
        {
            CheckNotRunning();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Replaces the XAP, genre and icon path; the isolated store stays.
        /// </summary>
        public void UpdateApplication(string genre, string iconPath, string xapPath)
        {
            CheckNotRunning();
            Store(genre, iconPath, xapPath);
        }

        public RemoteIsolatedStorageFile GetIsolatedStore()
        {
            _device.CheckConnected();
            return new RemoteIsolatedStorageFile(_device, Path.Combine(_folder, "IsolatedStore"));
        }

        internal void Store(string genre, string iconPath, string xapPath)
        {
            Directory.CreateDirectory(Path.Combine(_folder, "IsolatedStore"));
            File.Copy(xapPath, Path.Combine(_folder, "Application.xap"), true);
            File.WriteAllLines(Path.Combine(_folder, "Application.txt"), new[] { genre, iconPath });
        }

        private void CheckNotRunning()
        {
            _device.CheckConnected();
            if (File.Exists(RunningFile))
                throw new InvalidOperationException("The application is running.");
        }
    }
}
