/*
 * Declares entry points into two native libraries, monironApi.dll and libPI2200.dll, all using the
 * cdecl calling convention, and adds managed wrappers for the calls that fill unmanaged memory.
 * Each wrapper allocates an unmanaged buffer, passes it to the native function, copies the result
 * into managed objects, then frees the buffer before returning. setPath changes the process-wide
 * current directory, which affects every relative path the process resolves after it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace Monirons
{
    /// <summary>
    /// Holds only static members, so every call goes straight to the native libraries with no
    /// per-instance state.
    /// </summary>
    class MonironsApi
    {
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int connectAllMoniron();

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int disconnectAllMoniron();

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int checkConnectMoniron(int ID);

        [DllImport("libPI2200.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int testDevice_PI2200(int ID, int vid, int pid);

        [DllImport("libPI2200.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_device_VID_PID_PI2200(int ID, ref int vid, ref int pid);

        /// <summary>
        /// CharSet has no effect on IntPtr parameters, so the caller must allocate the vendor and
        /// product buffers and choose how to decode them.
        /// </summary>
        [DllImport("libPI2200.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_device_string_PI2200(int ID, IntPtr vendor, IntPtr product);

        [DllImport("libPI2200.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int compDevice_PI2200(int ID, string str);

        [DllImport("libPI2200.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int read_device_state_PI2200(int ID, string str);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setModeMoniron(int ID, int Mode, int CalBack);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getModeMoniron(int ID, ref int Mode);

        /// <summary>
        /// The size argument lets the native side see how many bytes the managed MonironInfo layout
        /// occupies, normally Marshal.SizeOf of that struct.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getInfoMoniron(int ID, ref MonironInfo mInfo, int MonironInfoSize);

        /// <summary>
        /// Two overloads share one native function: this one takes a raw pointer the caller
        /// manages, the next one marshals a noteInfo struct by reference.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getNoteInfoMoniron(int ID, IntPtr nInfo, int NoteInfoSize);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getNoteInfoMoniron(int ID, ref noteInfo nInfo, int NoteInfoSize);

        /// <summary>
        /// Reports an operation code and a percentage through its ref parameters rather than
        /// through the return value.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsCompleteMoniron(int ID, ref int CodeOperate, ref int percent);

        /// <summary>
        /// Private because the block of records it writes is unpacked by GetBaseListMoniron below.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getBaseListMoniron(int ID,
            IntPtr mibi,
            uint size);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int getSerialNumMoniron(int ID,
            IntPtr Serial,
            int buf_size);

        /// <summary>
        /// The size needed for the update is returned through sizeUpdate, separately from the int
        /// result.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getUpdateBaseMoniron(int ID, IntPtr BaseName, IntPtr DNL, uint size, ref UInt32 sizeUpdate);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int updateBaseMoniron(int ID,
            IntPtr DNL,
            IntPtr name,
            int Size);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int updateBasePayMoniron(int ID,
            IntPtr DNL,
            IntPtr Name,
            int sizeBase,
            IntPtr Pass);

        /// <summary>
        /// Takes no device ID, unlike updateBaseMoniron, so the same buffer and name are sent for
        /// all devices at once.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int updateBaseAllMoniron(
            IntPtr DNL,
            IntPtr name,
            int Size);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getUpdateBinMoniron(int ID, IntPtr Name, IntPtr BinBuf, uint size, ref UInt32 sizeUpdate);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int updateBinAllMoniron(IntPtr BinBuf, IntPtr name, int Size);


        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int sendCmdMoniron(int ID, int Cmd);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int readMoniron(int ID,
            IntPtr buf,
            int size);

        /// <summary>
        /// The byte array is passed in as a pointer to its first element, and size says how many
        /// bytes the native side reads from it.
        /// </summary>
        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int writeMoniron(int ID,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] buf,
            int size);

        [DllImport("monironApi.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getVersionDllMoniron(int ID, ref int sys_ver, ref int dll_ver);

        [DllImport("monironApi.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int setServerSubDir(string SubDirName);

        /// <summary>
        /// Last path passed to setPath.
        /// </summary>
        static string pathTmp = "";
        public static void setPath(string path)
        {
            pathTmp = path;
            // Directory.SetCurrentDirectory throws if the directory does not exist, and by then
            // pathTmp has already been updated.
            System.IO.Directory.SetCurrentDirectory(path);
        }

        public static string GetSerialNumMoniron(int ID)
        {
            // Gives the native call a 128-byte buffer and states that size, so the serial number
            // string must fit in it.
            IntPtr Serial = Marshal.AllocHGlobal(128);
            getSerialNumMoniron(ID, Serial, 128);

            // Reads up to the first zero byte as ANSI text. It copies into a managed string before
            // the buffer is freed on the next line.
            string result=Marshal.PtrToStringAnsi(Serial);
            Marshal.FreeHGlobal(Serial);

            return result;
        }

        
        /// <summary>
        /// The caller must pass a preallocated array with at least one element and room for every
        /// record the device reports. The return value is the record count, and a value of zero or
        /// less leaves the array untouched.
        /// </summary>
        public static int GetBaseListMoniron(int ID, ref MonironIndxBaseInfo[] mibi)
        {
            int ret = 0;

            IntPtr mibiTmp = Marshal.AllocHGlobal(1000000);
            IntPtr mibiCur = mibiTmp;

            // Stride between records. For example, if the struct marshals to 40 bytes, record i
            // starts 40*i bytes into the block.
            int sizeTmp = Marshal.SizeOf(mibi[0]);


            ret = getBaseListMoniron(ID, mibiTmp, 1000000);
            if (ret > 0)
            {
                for (int i = 0; i < ret; i++)
                {
                    // PtrToStructure builds a new managed copy, so entries in mibi stay valid
                    // after the block is freed.
                    mibi[i] = (MonironIndxBaseInfo)Marshal.PtrToStructure(mibiCur, mibi[0].GetType());
                    mibiCur += sizeTmp;
                }
            }

            Marshal.FreeHGlobal(mibiTmp);

            return ret;


        }

        public static int ReadMoniron(int ID, ref byte[] buf, int size)
        {
            int ret = 0;

            // Only size bytes are offered to the native read, although twice that is allocated.
            IntPtr buf2 = Marshal.AllocHGlobal(size*2);

            ret = readMoniron(ID, buf2, size);

            // On success buf is replaced by a new array of exactly ret bytes, for example 20 bytes
            // when size is 64 and ret is 20. Otherwise the caller's array is left as it was.
            if (ret > 0)
            {
                buf = new byte[ret];
                Marshal.Copy(buf2, buf, 0, ret);
            }

            Marshal.FreeHGlobal(buf2);

            return ret;
        }

    }
}
