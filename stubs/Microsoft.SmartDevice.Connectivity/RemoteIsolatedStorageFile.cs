// Stand-in for an installed app's isolated store on the phone, of the Microsoft.SmartDevice.Connectivity
// assembly (outside code): the IsolatedStore folder of the app's folder in the device folder.
using System.IO;

namespace Microsoft.SmartDevice.Connectivity
{
    public class RemoteIsolatedStorageFile
    {
        private readonly Device _device;
        private readonly string _folder;

        internal RemoteIsolatedStorageFile(Device device, string folder)
        {
            _device = device;
            _folder = folder;
        }

        public bool FileExists(string deviceRelativePath)
        {
            _device.CheckConnected();
            return File.Exists(Path.Combine(_folder, deviceRelativePath));
        }

        /// <summary>
        /// Copies a file of the store to this machine.
        /// </summary>
        public void ReceiveFile(string deviceRelativePath, string desktopPath)
        {
            _device.CheckConnected();
            File.Copy(Path.Combine(_folder, deviceRelativePath), desktopPath, true);
        }
    }
}
