/*
 * Wraps the VShared port record of the native ftnspkapi.dll library. FTNSPKVShared holds editable
 * port options: bitrate emulation, pinout and two DTR routing flags. FTNSPKVSharedInfo owns one
 * instance and, through GetVSharedInfo, refreshes it together with the remote address, existence,
 * enabled and opened flags, process id, remote port number and connection state. The refresh
 * marshals a FTNSPKVSharedInfo_struct from FtNspkGetVSharedInfo and copies it only when the native
 * call returns true; otherwise the defaults or the last values remain.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SelroLix.NSPK
{
    [Description("FTNSPKVShared class")]
    public class FTNSPKVShared
    {
        private uint FPortNo;
        private bool FBitrateEmulation;
        private FTNSPKSerialPinout FPinout;
        private bool FDtrToDcd;
        private bool FDtrToRi;

        public FTNSPKVShared()
        {
            FPortNo = 0;
            FBitrateEmulation = false;
            FPinout = FTNSPKSerialPinout.ftnspkPinoutFull;
            // DtrToDcd is the only option that defaults to true, so a new object differs from a
            // zeroed FTNSPKVShared_struct, whose flags are all false.
            FDtrToDcd = true;
            FDtrToRi = false;
        }

        public uint PortNo { get { return FPortNo; } set { FPortNo = value; } }
        public bool BitrateEmulation { get { return FBitrateEmulation; } set { FBitrateEmulation = value; } }
        public FTNSPKSerialPinout Pinout { get { return FPinout; } set { FPinout = value; } }
        public bool DtrToDcd { get { return FDtrToDcd; } set { FDtrToDcd = value; } }
        public bool DtrToRi { get { return FDtrToRi; } set { FDtrToRi = value; } }
    }

    [Description("FTNSPKVShared structure")]
    struct FTNSPKVShared_struct
    {
        public uint unPortNo;
        public bool bBitrateEmulation;
        public FTNSPKSerialPinout Pinout;
        public bool bDtrToDcd;
        public bool bDtrToRi;
    }

    [Description("FTNSPKVSharedInfo class")]
    public class FTNSPKVSharedInfo
    {
        private const string path_dll = "ftnspkapi.dll";

        /// <summary>
        /// Created once and refreshed in place, so the Port reference a caller holds stays current.
        /// </summary>
        private FTNSPKVShared FPort;
        private string FRemoteAddress;
        private bool FExists;
        private bool FEnabled;
        private bool FOpened;
        private uint FPid;
        private uint FRemotePortNo;
        private FTNSPKConnectionState FState;
        
        [DllImport(path_dll, EntryPoint="FtNspkGetVSharedInfo", 
                   SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetVSharedInfo(
            uint PortNo, ref FTNSPKVSharedInfo_struct PortInfo);

        public FTNSPKVSharedInfo()
        {
            FPort = new FTNSPKVShared();
            FRemoteAddress = "";
            FExists = false;
            FEnabled = false;
            FOpened = false;
            FPid = 0;
            FRemotePortNo = 0;
            FState = FTNSPKConnectionState.ftnspkStateDisconnected;
        }

        /// <summary>
        /// On a false return this method returns without changing anything and without raising an
        /// error, the same as the other info readers.
        /// </summary>
        internal void GetVSharedInfo(uint PortNo)
        {
            FTNSPKVSharedInfo_struct s = new FTNSPKVSharedInfo_struct();

            if (FtNspkGetVSharedInfo(PortNo, ref s))
            {
                // Cleared before rebuilding so that a repeated refresh does not append to the old
                // address.
                FRemoteAddress = "";
                // Takes characters up to the first zero; with no zero, all 255 are used.
                for (int n = 0; n < s.cRemoteAddress.Length; n++)
                {
                    if (s.cRemoteAddress[n] == 0) break;
                    FRemoteAddress += s.cRemoteAddress[n];
                }
                FExists = s.bExists;
                FState = s.State;
                FEnabled = s.bEnabled;
                FOpened = s.bOpened;
                FPid = s.ulPid;
                FRemotePortNo = s.ulRemotePortNo;

                // All five FTNSPKVShared fields are copied, so after a successful call Port
                // matches the native record.
                FPort.PortNo = s.Port.unPortNo;
                FPort.BitrateEmulation = s.Port.bBitrateEmulation;
                FPort.Pinout = s.Port.Pinout;
                FPort.DtrToDcd = s.Port.bDtrToDcd;
                FPort.DtrToRi = s.Port.bDtrToRi;
            }
        }

        public FTNSPKVShared Port { get { return FPort; } }
        public string RemoteAddress { get { return FRemoteAddress; } }
        public bool Exists { get { return FExists; } }
        public FTNSPKConnectionState State { get { return FState; } }
        public bool Enabled { get { return FEnabled; } }
        public bool Opened { get { return FOpened; } }
        public uint Pid { get { return FPid; } }
        public uint RemotePortNo { get { return FRemotePortNo; } }
    }    

    [Description("FTNSPKVSharedInfo structure")]
    struct FTNSPKVSharedInfo_struct
    {
        public FTNSPKVShared_struct Port;

        /// <summary>
        /// Only the layout matters to marshaling, so renaming this field is harmless, but moving it
        /// is not.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] cRemoteAddress;

        public bool bExists;
        public bool bEnabled;
        public bool bOpened;
        public uint ulPid;
        public uint ulRemotePortNo;
        public FTNSPKConnectionState State;
    }

    [Description("FTNSPKSerialPinout")]
    public enum FTNSPKSerialPinout : uint
    {
        [Description("Full handshake. It's default value for virtual pair.")]
        ftnspkPinoutFull = 0,
        [Description("Partial handshake. RTS is connected to DCD of another port.")]
        ftnspkPinoutPartialRts = 1,
        [Description("Partial handshake. DTR is connected to DSR of another port.")]
        ftnspkPinoutPartialDtr = 2,
        [Description("Loopback handshake. Output signals are connected to the input signals on the same port.")]
        ftnspkPinoutLoopback = 3
    }
}
