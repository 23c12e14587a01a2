/*
 * These xUnit tests drive MonironsApi against a native side whose state persists across calls,
 * checking return codes and the values written back through ref arguments and unmanaged buffers.
 * xUnit builds a new class instance for each test, so the constructor runs before every test. It
 * points the API at a temp folder, rewrites three small files under a relative server/ path, and
 * reconnects. The Fetch helper wraps both update-fetch calls, and most tests use device 0 or 1,
 * the two devices the connect call is expected to report.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Monirons;
using Xunit;

// The native side holds one state for the process, so these tests run one at a time.
public class MonironsApiTests
{
    /// <summary>
    /// CreateDirectory makes &lt;temp&gt;/monirons-tests/server if it is absent, and Parent keeps
    /// the monirons-tests folder. Because the field is static, this runs once for the test class.
    /// </summary>
    static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "monirons-tests", "server")).Parent.FullName;

    public MonironsApiTests()
    {
        MonironsApi.setPath(dir);
        // The file contents fix the sizes that later tests assert: a.base holds 4 bytes, b.base
        // holds 2, and fw.bin holds the 8 bytes of "firmware".
        File.WriteAllText("server/a.base", "AAAA");
        File.WriteAllText("server/b.base", "BB");
        File.WriteAllText("server/fw.bin", "firmware");
        MonironsApi.setServerSubDir("server");
        MonironsApi.connectAllMoniron();
    }

    [Fact]
    public void ConnectCheckDisconnect()
    {
        int mode = 0;
        // Two devices are expected, so ids 1 and 2 fall on either side of the valid range, and id
        // 5 makes getModeMoniron return -1.
        Assert.Equal(2, MonironsApi.connectAllMoniron());
        Assert.Equal(1, MonironsApi.checkConnectMoniron(1));
        Assert.Equal(0, MonironsApi.checkConnectMoniron(2));
        Assert.Equal(-1, MonironsApi.getModeMoniron(5, ref mode));
        // After disconnecting, device 0 reports 0 for its connection and setModeMoniron returns
        // -1.
        Assert.Equal(0, MonironsApi.disconnectAllMoniron());
        Assert.Equal(0, MonironsApi.checkConnectMoniron(0));
        Assert.Equal(-1, MonironsApi.setModeMoniron(0, 3, 0));
    }

    [Fact]
    public void ModeInfoSerialAndVersions()
    {
        int mode = 0, sys = 0, dll = 0;
        var info = new MonironInfo();
        MonironsApi.setModeMoniron(1, 2, 0);
        MonironsApi.getModeMoniron(1, ref mode);
        Assert.Equal(0, MonironsApi.getInfoMoniron(1, ref info, Marshal.SizeOf(info)));
        Assert.Equal(0, MonironsApi.getVersionDllMoniron(1, ref sys, ref dll));
        Assert.Equal(2, mode);
        // Mode 2, once set, must appear both from getModeMoniron and in info.mode, and the
        // firmware version in the info record must match the one from getVersionDllMoniron.
        Assert.Equal(2, info.mode);
        Assert.Equal(sys, info.firmwareVersion);
        Assert.NotEqual(MonironsApi.GetSerialNumMoniron(0), MonironsApi.GetSerialNumMoniron(1));
    }

    [Fact]
    public void NoteInfoThroughBothOverloads()
    {
        // note0.txt, written in the current directory, supplies the note for device 0. The text
        // "EUR 50" is expected to become currency "EUR" and denomination 50.
        File.WriteAllText("note0.txt", "EUR 50\n");
        var note = new noteInfo();
        Assert.Equal(0, MonironsApi.getNoteInfoMoniron(0, ref note, Marshal.SizeOf(note)));
        Assert.Equal("EUR", note.currency);
        Assert.Equal(50, note.denomination);
        IntPtr p = Marshal.AllocHGlobal(8);
        Assert.Equal(0, MonironsApi.getNoteInfoMoniron(0, p, 8));
        // In the raw 8-byte layout, the currency takes 4 bytes as ByValTStr with SizeConst 4, so
        // the denomination int is read at offset 4.
        Assert.Equal(50, Marshal.ReadInt32(p, 4));
        Marshal.FreeHGlobal(p);

        File.Delete("note1.txt");
        note.denomination = 7;
        // With note1.txt absent, a non-zero result is expected and the struct must keep the 7 set
        // just before the call.
        Assert.NotEqual(0, MonironsApi.getNoteInfoMoniron(1, ref note, Marshal.SizeOf(note)));
        Assert.Equal(7, note.denomination);
    }

    [Fact]
    public void CommandCompletes()
    {
        int code = 0, percent = 0;
        Assert.Equal(0, MonironsApi.sendCmdMoniron(0, 5));
        Assert.Equal(1, MonironsApi.IsCompleteMoniron(0, ref code, ref percent));
        Assert.Equal(5, code);
        Assert.Equal(100, percent);
    }

    [Fact]
    public void WriteThenRead()
    {
        byte[] buf = { 9 };
        // Reading before any write returns 0 and leaves buf as { 9 }. After 3 bytes are written,
        // the read returns 3 and ref replaces buf with { 1, 2, 3 }.
        Assert.Equal(0, MonironsApi.ReadMoniron(0, ref buf, 64));
        Assert.Equal(new byte[] { 9 }, buf);
        Assert.Equal(3, MonironsApi.writeMoniron(0, new byte[] { 1, 2, 3 }, 3));
        Assert.Equal(3, MonironsApi.ReadMoniron(0, ref buf, 64));
        Assert.Equal(new byte[] { 1, 2, 3 }, buf);
    }

    /// <summary>
    /// Fetch allocates room bytes and hands them to the caller through data, freeing only the ANSI
    /// name. The bin flag picks getUpdateBinMoniron over getUpdateBaseMoniron.
    /// </summary>
    static int Fetch(string name, bool bin, uint room, out IntPtr data, ref uint size)
    {
        IntPtr n = Marshal.StringToHGlobalAnsi(name);
        data = Marshal.AllocHGlobal((int)room);
        int ret = bin ? MonironsApi.getUpdateBinMoniron(0, n, data, room, ref size) : MonironsApi.getUpdateBaseMoniron(0, n, data, room, ref size);
        Marshal.FreeHGlobal(n);
        return ret;
    }

    [Fact]
    public void FetchAndWriteBasesThenList()
    {
        uint size = 0;
        Assert.Equal(-2, Fetch("missing.base", false, 64, out IntPtr data, ref size));
        // With 1 byte of room, -3 is returned, yet size still reports the 4 bytes that a.base
        // needs.
        Assert.Equal(-3, Fetch("a.base", false, 1, out data, ref size));
        Assert.Equal(4u, size);
        // a.base is fetched and written twice, and the list still holds 2 entries, so a repeated
        // name replaces its entry.
        foreach (var name in new[] { "a.base", "b.base", "a.base" })
        {
            Assert.Equal(0, Fetch(name, false, 4, out data, ref size));
            IntPtr n = Marshal.StringToHGlobalAnsi(name);
            Assert.Equal(0, MonironsApi.updateBaseMoniron(0, data, n, (int)size));
        }
        var list = new MonironIndxBaseInfo[10];
        Assert.Equal(2, MonironsApi.GetBaseListMoniron(0, ref list));
        Assert.Contains(list, b => b.name == "a.base" && b.size == 4);
        Assert.Contains(list, b => b.name == "b.base" && b.size == 2);
    }

    [Fact]
    public void UpdateAllAndPaidUpdate()
    {
        IntPtr data = Marshal.AllocHGlobal(8), n = Marshal.StringToHGlobalAnsi("b.base");
        // updateBaseAllMoniron is expected to return 2, the number of connected devices. The paid
        // update with a key must fail and leave device 1's list count and b.base's 2-byte size
        // unchanged.
        Assert.Equal(2, MonironsApi.updateBaseAllMoniron(data, n, 2));
        var list = new MonironIndxBaseInfo[10];
        int count = MonironsApi.GetBaseListMoniron(1, ref list);
        Assert.NotEqual(0, MonironsApi.updateBasePayMoniron(1, data, n, 8, Marshal.StringToHGlobalAnsi("secret")));
        Assert.Equal(count, MonironsApi.GetBaseListMoniron(1, ref list));
        Assert.Contains(list, b => b.name == "b.base" && b.size == 2);
    }

    [Fact]
    public void FirmwareUpdateRaisesVersion()
    {
        int before = 0, after = 0, dll = 0;
        uint size = 0;
        MonironsApi.getVersionDllMoniron(1, ref before, ref dll);
        Assert.Equal(0, Fetch("fw.bin", true, 64, out IntPtr data, ref size));
        Assert.Equal("firmware", Marshal.PtrToStringAnsi(data, (int)size));
        // A null name pointer is passed with the firmware bytes, and device 1's version must then
        // be exactly one higher.
        Assert.Equal(2, MonironsApi.updateBinAllMoniron(data, IntPtr.Zero, (int)size));
        MonironsApi.getVersionDllMoniron(1, ref after, ref dll);
        Assert.Equal(before + 1, after);
    }

    [Fact]
    public void IdentifyUsbDevice()
    {
        int vid = 0, pid = 0;
        IntPtr vendor = Marshal.AllocHGlobal(64), product = Marshal.AllocHGlobal(64);
        Assert.Equal(0, MonironsApi.get_device_VID_PID_PI2200(1, ref vid, ref pid));
        // The vid and pid read from device 1 match only device 1: device 0 gives 0 and the
        // unconnected id 2 gives -1.
        Assert.Equal(1, MonironsApi.testDevice_PI2200(1, vid, pid));
        Assert.Equal(0, MonironsApi.testDevice_PI2200(0, vid, pid));
        Assert.Equal(-1, MonironsApi.testDevice_PI2200(2, vid, pid));
        Assert.Equal(0, MonironsApi.get_device_string_PI2200(1, vendor, product));
        string name = Marshal.PtrToStringUni(product);
        Assert.NotEmpty(Marshal.PtrToStringUni(vendor));
        // The product string, read as UTF-16, identifies device 1 alone, and appending "x" makes
        // read_device_state_PI2200 return 0.
        Assert.Equal(1, MonironsApi.compDevice_PI2200(1, name));
        Assert.Equal(0, MonironsApi.compDevice_PI2200(0, name));
        Assert.Equal(1, MonironsApi.read_device_state_PI2200(1, name));
        Assert.Equal(0, MonironsApi.read_device_state_PI2200(1, name + "x"));
    }
}
