/*
 * Wraps the PShared port record of the native ftnspkapi.dll library. FTNSPKPShared holds editable
 * serial settings: baud rate, data bits, parity, stop bits, flow control and the flags that fix
 * them. FTNSPKPSharedInfo owns one FTNSPKPShared and, through GetPSharedInfo, refreshes it
 * together with the remote address, existence, enabled flag, remote port number and connection
 * state. That method fills a FTNSPKPSharedInfo_struct through FtNspkGetPSharedInfo and copies the
 * fields across only when the call returns true. The *_struct types mirror the native layout field
 * by field, and the enums supply the numeric codes stored in them.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SelroLix.NSPK
{
    [Description("FTNSPKPShared class")]
    public class FTNSPKPShared
    {
        private uint FPortNo;
        private bool FFixedBaudRate;
        private uint FBaudRate;
        private bool FFixedLineControl;
        private FTNSPKDataBits FDataBits;
        private FTNSPKParity FParity;
        private FTNSPKStopBits FStopBits;
        private bool FFixedFlowControl;
        private FTNSPKFlowControl FFlowControl;
        private bool FSpeedLimit;
        private bool FBufferData;
        private bool FDummy1;

        public FTNSPKPShared()
        {
            FPortNo = 0;
            FFixedBaudRate = false;
            FBaudRate = 0;
            FFixedLineControl = false;
            FDataBits = FTNSPKDataBits.ftnspkDataBits8;
            FParity = FTNSPKParity.ftnspkParityNone;
            FStopBits = FTNSPKStopBits.ftnspkStopBitsOne;
            FFixedFlowControl = false;
            // Hardware flow is 0, as are None parity and One stop bits, so these defaults match a
            // zeroed native struct except DataBits, which is 8 here; FTNSPKDataBits has no member
            // for 0.
            FFlowControl = FTNSPKFlowControl.ftnspkFlowHardware;
            FSpeedLimit = false;
            FBufferData = false;
            FDummy1 = false;
        }

        public uint PortNo { get { return FPortNo; } set { FPortNo = value; } }
        public bool FixedBaudRate { get { return FFixedBaudRate; } set { FFixedBaudRate = value; } }
        public uint BaudRate { get { return FBaudRate; } set { FBaudRate = value; } }
        public bool FixedLineControl { get { return FFixedLineControl; } set { FFixedLineControl = value; } }
        public FTNSPKDataBits DataBits { get { return FDataBits; } set { FDataBits = value; } }
        public FTNSPKParity Parity { get { return FParity; } set { FParity = value; } }
        public FTNSPKStopBits StopBits { get { return FStopBits; } set { FStopBits = value; } }
        public bool FixedFlowControl { get { return FFixedFlowControl; } set { FFixedFlowControl = value; } }
        public FTNSPKFlowControl FlowControl { get { return FFlowControl; } set { FFlowControl = value; } }
        public bool SpeedLimit { get { return FSpeedLimit; } set { FSpeedLimit = value; } }
        public bool BufferData { get { return FBufferData; } set { FBufferData = value; } }

        [Description("Do nothing - retained only for compatibility")]
        public bool SendFax { get { return false; } set { FDummy1 = false; } }
    }

    [Description("FTNSPKPShared structure")]
    struct FTNSPKPShared_struct
    {
        public uint unPortNo;
        public bool bFixedBaudRate;
        public uint unBaudRate;
        public bool bFixedLineControl;
        public FTNSPKDataBits DataBits;
        public FTNSPKParity Parity;
        public FTNSPKStopBits StopBits;
        public bool bFixedFlowControl;
        public FTNSPKFlowControl FlowControl;
        public bool bSpeedLimit;
        public bool bBufferData;
        public bool bDummy1;
    }

    [Description("FTNSPKPSharedInfo class")]
    public class FTNSPKPSharedInfo
    {
        private const string path_dll = "ftnspkapi.dll";

        /// <summary>
        /// Created once and refreshed in place by GetPSharedInfo, so the Port reference a caller
        /// holds stays current.
        /// </summary>
        private FTNSPKPShared FPort;
        private string FRemoteAddress;
        private bool FExists;
        private bool FEnabled;
        private uint FRemotePortNo;
        private FTNSPKConnectionState FState;

        [DllImport(path_dll, EntryPoint = "FtNspkGetPSharedInfo",
                   SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetPSharedInfo(
            uint PortNo, ref FTNSPKPSharedInfo_struct PortInfo);

        public FTNSPKPSharedInfo()
        {
            FPort = new FTNSPKPShared();
            FRemoteAddress = "";
            FExists = false;
            FEnabled = false;
            FRemotePortNo = 0;
            FState = FTNSPKConnectionState.ftnspkStateDisconnected;
        }

        /// <summary>
        /// If the call fails, every field keeps its previous or default value. On success, the
        /// address is rebuilt from empty, then the status fields are set, then FPort through its
        /// public setters.
        /// </summary>
        internal void GetPSharedInfo(uint PortNo)
        {
            FTNSPKPSharedInfo_struct s = new FTNSPKPSharedInfo_struct();

            if (FtNspkGetPSharedInfo(PortNo, ref s))
            {
                FRemoteAddress = "";
                // Stops at the first zero character; with none, all 255 characters are taken, e.g.
                // 'h','o','s','t',0 gives "host".
                for (int n = 0; n < s.cRemoteAddress.Length; n++)
                {
                    if (s.cRemoteAddress[n] == 0) break;
                    FRemoteAddress += s.cRemoteAddress[n];
                }
                FExists = s.bExists;
                FState = s.State;
                FEnabled = s.bEnabled;
                FRemotePortNo = s.ulRemotePortNo;

                // The order of these assignments does not matter, because each setter only stores
                // its value; bDummy1 is not copied.
                FPort.BaudRate = s.Port.unBaudRate;
                FPort.BufferData = s.Port.bBufferData;
                FPort.DataBits = s.Port.DataBits;
                FPort.FixedBaudRate = s.Port.bFixedBaudRate;
                FPort.FixedFlowControl = s.Port.bFixedFlowControl;
                FPort.FixedLineControl = s.Port.bFixedLineControl;
                FPort.FlowControl = s.Port.FlowControl;
                FPort.Parity = s.Port.Parity;
                FPort.PortNo = s.Port.unPortNo;
                FPort.SpeedLimit = s.Port.bSpeedLimit;
                FPort.StopBits = s.Port.StopBits;
            }
        }

        public FTNSPKPShared Port { get { return FPort; } }
        public string RemoteAddress { get { return FRemoteAddress; } }
        public bool Exists { get { return FExists; } }
        public FTNSPKConnectionState State { get { return FState; } }
        public bool Enabled { get { return FEnabled; } }
        public uint RemotePortNo { get { return FRemotePortNo; } }
    }

    [Description("FTNSPKPSharedInfo structure")]
    struct FTNSPKPSharedInfo_struct
    {
        public FTNSPKPShared_struct Port;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] cRemoteAddress;
        public bool bExists;
        public bool bEnabled;
        public uint ulRemotePortNo;
        public FTNSPKConnectionState State;
    }

    [Description("FTNSPKDataBits")]
    public enum FTNSPKDataBits : uint
    {
        ftnspkDataBits5 = 5,
        ftnspkDataBits6 = 6,
        ftnspkDataBits7 = 7,
        ftnspkDataBits8 = 8
    }

    [Description("FTNSPKParity")]
    public enum FTNSPKParity : uint
    {
        ftnspkParityNone = 0,
        ftnspkParityOdd = 1,
        ftnspkParityEven = 2,
        ftnspkParityMark = 3,
        ftnspkParitySpace = 4
    }

    [Description("FTNSPKStopBits")]
    public enum FTNSPKStopBits : uint
    {
        ftnspkStopBitsOne = 0,
        ftnspkStopBitsOne5 = 1,
        ftnspkStopBitsTwo = 2
    }

    [Description("FTNSPKFlowControl")]
    public enum FTNSPKFlowControl : uint
    {
        ftnspkFlowHardware = 0,
        ftnspkFlowXonXoff = 1,
        ftnspkFlowNone = 2
    }
}
