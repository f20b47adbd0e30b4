/*
 * Holds the settings for one connector as plain properties with no checks on their values.
 * FTNSPKControl.SetConnectorEx copies each property into the native connector structure, including
 * RemoteAddress character by character, and passes that structure to FtNspkSetConnectorEx. Nothing
 * here talks to native code, so a value that is out of range only shows up as an error from that
 * later native call.
 */
using System;
using System.ComponentModel;

namespace SelroLix.NSPK
{
    [Description("FTNSPKConnector class")]
    public class FTNSPKConnector
    {
        private UInt32 FPortNo;
        private String FRemoteAddress;
        private UInt16 FTcpPort;
        private UInt32 FRemotePortNo;
        private Boolean FAutoReconnect;
        private UInt32 FReconnectInterval;
        private Boolean FUseConnectionTimeout;
        private UInt32 FConnectionTimeout;
        private UInt32 FLatencyCompensationLevel;

        /// <summary>
        /// Every value starts at zero or false, and RemoteAddress starts as an empty string rather
        /// than null. SetConnectorEx reads RemoteAddress.Length, so a null address set later would
        /// throw NullReferenceException there.
        /// </summary>
        public FTNSPKConnector()
        {
            FPortNo = 0;
            FRemoteAddress = "";
            FTcpPort = 0;
            FRemotePortNo = 0;
            FAutoReconnect = false;
            FReconnectInterval = 0;
            FUseConnectionTimeout = false;
            FConnectionTimeout = 0;
            FLatencyCompensationLevel = 0;
        }

        public UInt32 PortNo
        {
            get { return FPortNo; }
            set { FPortNo = value; }
        }

        public String RemoteAddress
        {
            get { return FRemoteAddress; }
            set { FRemoteAddress = value; }
        }

        public UInt16 TcpPort
        {
            get { return FTcpPort; }
            set { FTcpPort = value; }
        }

        public UInt32 RemotePortNo
        {
            get { return FRemotePortNo; }
            set { FRemotePortNo = value; }
        }
        public Boolean AutoReconnect
        {
            get { return FAutoReconnect; }
            set { FAutoReconnect = value; }
        }

        public UInt32 ReconnectInterval
        {
            get { return FReconnectInterval; }
            set { FReconnectInterval = value; }
        }

        public Boolean UseConnectionTimeout
        {
            get { return FUseConnectionTimeout; }
            set { FUseConnectionTimeout = value; }
        }

        public UInt32 ConnectionTimeout
        {
            get { return FConnectionTimeout; }
            set { FConnectionTimeout = value; }
        }

        public UInt32 LatencyCompensationLevel
        {
            get { return FLatencyCompensationLevel; }
            set { FLatencyCompensationLevel = value; }
        }
    }
}
