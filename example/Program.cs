/*
 * A caller's usual session with the device, printing what each call gives back. Its one argument
 * is a working folder holding note<ID>.txt files and a server/ folder of base files.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Monirons
{
    class Program
    {
        static void Main(string[] args)
        {
            // The working folder from the first argument is set before connecting, and the count
            // returned by connectAllMoniron bounds the per-device loop, so ids run from 0 to count
            // - 1.
            MonironsApi.setPath(args[0]);
            int count = MonironsApi.connectAllMoniron(), ret;
            Console.WriteLine("connected: " + count);
            for (int id = 0; id < count; id++)
            {
                MonironInfo info = new MonironInfo();
                // Marshal.SizeOf passes the native size of MonironInfo, 12 bytes for its three
                // sequential ints, so the callee is told how much room the record has.
                ret = MonironsApi.getInfoMoniron(id, ref info, Marshal.SizeOf(info));
                Console.WriteLine("device " + id + " serial " + MonironsApi.GetSerialNumMoniron(id) + ", info " + ret + ": mode " + info.mode + " firmware " + info.firmwareVersion + " bases " + info.baseCount);
                int sysVer = 0, dllVer = 0, vid = 0, pid = 0, mode = 0;
                ret = MonironsApi.getVersionDllMoniron(id, ref sysVer, ref dllVer);
                Console.WriteLine("versions " + ret + ": firmware " + sysVer + " dll " + dllVer);
                // Both 64-byte unmanaged buffers are read back as UTF-16 with PtrToStringUni and
                // are freed as soon as the line is printed.
                IntPtr vendor = Marshal.AllocHGlobal(64), product = Marshal.AllocHGlobal(64);
                MonironsApi.get_device_VID_PID_PI2200(id, ref vid, ref pid);
                MonironsApi.get_device_string_PI2200(id, vendor, product);
                // Format "X4" prints four uppercase hex digits, so a vid of 1155 prints as 0483.
                Console.WriteLine("PI2200: " + vid.ToString("X4") + ":" + pid.ToString("X4") + " " + Marshal.PtrToStringUni(vendor) + " / " + Marshal.PtrToStringUni(product));
                Marshal.FreeHGlobal(vendor);
                Marshal.FreeHGlobal(product);
                // Mode 1 is set and then read back, so the printed mode shows what the device
                // reports after the change.
                MonironsApi.setModeMoniron(id, 1, 0);
                MonironsApi.getModeMoniron(id, ref mode);
                noteInfo note = new noteInfo();
                ret = MonironsApi.getNoteInfoMoniron(id, ref note, Marshal.SizeOf(note));
                // A return of 0 means the note record was filled; any other value is printed as an
                // error code instead of the currency.
                Console.WriteLine("mode " + mode + ", note " + (ret == 0 ? note.currency + " " + note.denomination : "error " + ret));
            }

            MonironsApi.setServerSubDir("server");
            // Directory.GetFiles resolves "server" against the process's current directory, and
            // only the bare file name is passed to the native side as an ANSI string.
            foreach (string file in Directory.GetFiles("server"))
            {
                IntPtr name = Marshal.StringToHGlobalAnsi(Path.GetFileName(file));
                // The one-million-byte buffer receives the base, and size receives its byte count,
                // which is then cast to int for updateBaseMoniron on device 0.
                IntPtr DNL = Marshal.AllocHGlobal(1000000);
                UInt32 size = 0;
                ret = MonironsApi.getUpdateBaseMoniron(0, name, DNL, 1000000, ref size);
                Console.WriteLine("fetch " + file + ": " + ret + ", " + size + " bytes, update: " + MonironsApi.updateBaseMoniron(0, DNL, name, (int)size));
                Marshal.FreeHGlobal(DNL);
                Marshal.FreeHGlobal(name);
            }
            MonironIndxBaseInfo[] bases = new MonironIndxBaseInfo[100];
            // GetBaseListMoniron returns how many entries it filled, so only the first n of the
            // 100 slots are printed.
            int n = MonironsApi.GetBaseListMoniron(0, ref bases);
            for (int i = 0; i < n; i++)
                Console.WriteLine("base " + bases[i].name + ", " + bases[i].size + " bytes");

            byte[] buf = { 1, 2, 3 };
            // String concatenation evaluates left to right, so the three bytes are written before
            // the read, and BitConverter prints the result as hyphen-separated hex such as
            // 01-02-03.
            Console.WriteLine("write " + MonironsApi.writeMoniron(0, buf, buf.Length) + ", read " + MonironsApi.ReadMoniron(0, ref buf, 64) + ": " + BitConverter.ToString(buf));
            int code = 0, percent = 0;
            MonironsApi.sendCmdMoniron(0, 1);
            // Command 1 is sent and completion is polled once; code and percent come back through
            // the ref arguments.
            Console.WriteLine("complete " + MonironsApi.IsCompleteMoniron(0, ref code, ref percent) + ": code " + code + " " + percent + "%");
            Console.WriteLine("disconnect: " + MonironsApi.disconnectAllMoniron());
        }
    }
}
