/*
 * Reads the status of one connector-type port from the native ftnspkapi.dll library and exposes it
 * as read-only properties. GetConnectorInfo passes a FTNSPKConnectorInfo_struct by reference to
 * FtNspkGetConnectorInfo, then copies its fields into the private fields and into the
 * FTNSPKConnector held in FPort. Until a call succeeds, the constructor's defaults stay in place:
 * disconnected state, Pid 0 and every flag false. Marshaling maps struct fields by position, so
 * the struct declarations must keep the native field order.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace SelroLix.NSPK
{
    [Description("FTNSPKConnectorInfo class")]
    public class FTNSPKConnectorInfo
    {
        /// <summary>
        /// The same library name is declared in the other info classes, so all of them bind to one
        /// native module.
        /// </summary>
        private const string path_dll = "ftnspkapi.dll";

        /// <summary>
        /// Created once in the constructor and then updated in place, so a caller still holding the
        /// Port object sees later refreshes.
        /// </summary>
        private FTNSPKConnector FPort;
        private bool FEnabled;
        private bool FOpened;
        private uint FPid;
        private FTNSPKConnectionState FState;
        private bool FOverlapped;

        [DllImport(path_dll, EntryPoint = "FtNspkGetConnectorInfo",
                   SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetConnectorInfo(
            uint PortNo, ref FTNSPKConnectorInfo_struct PortInfo);

        /// <summary>
        /// If the native call returns false, nothing is changed and no error is raised here, so the
        /// object keeps its earlier or default values.
        /// </summary>
        internal void GetConnectorInfo(uint PortNo)
        {
            FTNSPKConnectorInfo_struct s = new FTNSPKConnectorInfo_struct();

            if (FtNspkGetConnectorInfo(PortNo, ref s))
            {
                FEnabled = s.bEnabled;
                FOpened = s.bOpened;
                FPid = s.ulPid;
                FState = s.State;
                FOverlapped = s.bOverlapped;

                FPort.PortNo = s.Port.unPortNo;
                // Cleared first so that a second refresh rebuilds the address rather than
                // appending to the old one.
                FPort.RemoteAddress = "";
                // Copies characters up to the first NUL, or all 255 if there is none; for example,
                // 'a','b',0,... gives "ab".
                for (int n = 0; n < s.Port.cRemoteAddress.Length; n++)
                {
                    if (s.Port.cRemoteAddress[n] == 0) break;
                    FPort.RemoteAddress += s.Port.cRemoteAddress[n];
                }
                FPort.TcpPort = s.Port.unTcpPort;
                FPort.RemotePortNo = s.Port.unRemotePortNo;
                FPort.AutoReconnect = s.Port.bAutoReconnect;
                FPort.ReconnectInterval = s.Port.unReconnectInterval;
                FPort.UseConnectionTimeout = s.Port.bConnectionTimeout;
                FPort.ConnectionTimeout = s.Port.unConnectionTimeout;
                FPort.LatencyCompensationLevel = s.Port.unLatencyCompensationLevel;
            }
        }

        public FTNSPKConnectorInfo()
        {
            FPort = new FTNSPKConnector();
            FEnabled = false;
            FOpened = false;
            FPid = 0;
            FState = FTNSPKConnectionState.ftnspkStateDisconnected;
            FOverlapped = false;
        }

        public FTNSPKConnector Port { get { return FPort; } }
        public bool Enabled { get { return FEnabled; } }
        public bool Opened { get { return FOpened; } }
        public uint Pid { get { return FPid; } }
        public FTNSPKConnectionState State { get { return FState; } }
        public bool Overlapped { get { return FOverlapped; } }
    }

    [Description("FTNSPKConnector structure")]
    struct FTNSPKConnector_struct
    {
        public uint unPortNo;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] cRemoteAddress;

        public ushort unTcpPort;
        public uint unRemotePortNo;

        public bool bAutoReconnect;
        public uint unReconnectInterval;
        public bool bConnectionTimeout;
        public uint unConnectionTimeout;
        public uint unLatencyCompensationLevel;
    }

    [Description("FTNSPKConnectorInfo structure")]
    struct FTNSPKConnectorInfo_struct
    {
        public FTNSPKConnector_struct Port;
        public bool bEnabled;
        public bool bOpened;
        public uint ulPid;
        public FTNSPKConnectionState State;
        public bool bOverlapped;
    }

    [Description("FTNSPKConnectionState")]
    public enum FTNSPKConnectionState : uint
    {
        ftnspkStateConnected = 0,
        ftnspkStateConnecting = 1,
        ftnspkStateDisconnected = 2,
        ftnspkStateBroken = 3
    }

}
