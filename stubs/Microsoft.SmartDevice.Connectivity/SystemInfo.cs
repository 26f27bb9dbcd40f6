// Stand-in for the device system info of the Microsoft.SmartDevice.Connectivity assembly (outside
// code): the values Device.GetSystemInfo works out from its folder and this machine.
namespace Microsoft.SmartDevice.Connectivity
{
    public class SystemInfo
    {
        public int OSMajor { get; internal set; }
        public int OSMinor { get; internal set; }
        public int OSBuildNo { get; internal set; }
        public int NumberOfProcessors { get; internal set; }
        public string ProcessorArchitecture { get; internal set; }
        public long TotalPhys { get; internal set; }
        public long AvailPhys { get; internal set; }
    }
}
