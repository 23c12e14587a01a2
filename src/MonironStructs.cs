/*
 * Records that MonironsApi marshals to and from monironApi.dll, laid out in native memory in the
 * order written here.
 */
using System.Runtime.InteropServices;

namespace Monirons
{
    // The device's state, filled by getInfoMoniron.
    [StructLayout(LayoutKind.Sequential)]
    struct MonironInfo
    {
        public int mode;
        public int firmwareVersion;
        public int baseCount;
    }

    // The last banknote the device checked.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct noteInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string currency;
        public int denomination;
    }

    // One banknote base held in the device.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    struct MonironIndxBaseInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string name;
        public int size;
    }
}
