// SKELETON (issue 3 fills it): stand-in for the phone device of Microsoft.SmartDevice.Connectivity.
using System;

namespace Microsoft.SmartDevice.Connectivity
{
    public class Device
    {
        public bool IsApplicationInstalled(Guid productId) { throw new NotImplementedException(); }
        public RemoteApplication GetApplication(Guid productId) { throw new NotImplementedException(); }
        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath) { throw new NotImplementedException(); }
        public void Activate() { throw new NotImplementedException(); }
    }

    public class RemoteApplication
    {
        public void Launch() { throw new NotImplementedException(); }
        public void TerminateRunningInstances() { throw new NotImplementedException(); }
        public void Uninstall() { throw new NotImplementedException(); }
        public void UpdateApplication(string genre, string iconPath, string xapPath) { throw new NotImplementedException(); }
    }
}
