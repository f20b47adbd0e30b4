/*
 * Declares the shared data types of the NSPK wrapper: two native records (port settings and
 * program state) with managed classes that copy them, the version and license record, and the
 * enums for events, error codes, port types, API version and license status. The internal
 * constructors that take a struct by ref copy every field. The public parameterless constructors
 * set defaults instead. The property setters are internal, so only code in this assembly changes
 * the values. Explicit enum numbers matter wherever an enum is a field of a marshaled struct,
 * since the native side sees only the number.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SelroLix.NSPK
{
    [Description("Contains the port settings.")]
    struct FTNSPK_PORTSETTINGS
    {
        public uint unPortNo;
        public FTNSPKPortType PortType;
    }

    [Description("Contains the program state.")]
    struct FTNSPK_PROGRAMSTATE
    {
        public bool bEnabled;
        public bool bLicenseExceeding;
    }

    [Description("FTNSPKProgramState class")]
    public class FTNSPKProgramState
    {
        private bool FEnabled;
        private bool FLicenseExceeding;

        /// <summary>
        /// Only reads from the struct; ref avoids copying the struct and does not mean it is
        /// changed.
        /// </summary>
        internal FTNSPKProgramState(ref FTNSPK_PROGRAMSTATE _struct)
        {
            FEnabled = _struct.bEnabled;
            FLicenseExceeding = _struct.bLicenseExceeding;
        }

        /// <summary>
        /// Defaults used before any native data is copied in: not enabled and no license excess.
        /// </summary>
        public FTNSPKProgramState()
        {
            FEnabled = false;
            FLicenseExceeding = false;
        }

        public bool Enabled { get { return FEnabled; } internal set { FEnabled = value; } }

        public bool LicenseExceeding { get { return FLicenseExceeding; } internal set { FLicenseExceeding = value; } }
    }   

    [Description("FTNSPKPortInfo class")]
    public class FTNSPKPortInfo
    {
        private uint FPortNo;
        private FTNSPKPortType FPortType;

        /// <summary>
        /// Copies both settings fields one to one; the struct is not changed.
        /// </summary>
        internal FTNSPKPortInfo(ref FTNSPK_PORTSETTINGS _struct)
        {
            FPortNo = _struct.unPortNo;
            FPortType = _struct.PortType;
        }

        /// <summary>
        /// ftnspkPortTypePhysical is 0, so these defaults equal a zeroed FTNSPK_PORTSETTINGS.
        /// </summary>
        public FTNSPKPortInfo()
        {
            FPortNo = 0;
            FPortType = FTNSPKPortType.ftnspkPortTypePhysical;
        }

        public uint PortNo { get { return FPortNo; } internal set { FPortNo = value; } }

        public FTNSPKPortType PortType
        {
            get 
            { 
                return FPortType; 
            } 
            internal set 
            { 
                FPortType = value; 
            }
        }
    }

    [Description("Contains information about program version and license type.")]
    public struct FTNSPKInfo
    {
        /// <summary>
        /// SizeConst fixes the buffer at exactly 32 elements, which keeps the offsets of the fields
        /// after it stable.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] cVersion;
        public FTNSPKLicenseType LicenseType;
        public uint unNumberOfLicenses;
        public uint unNumberOfPorts;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] cLicensedUser;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 255)]
        public char[] cLicensedCompany;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 64)]
        public char[] cExpirationDate;
    }    

    [Description("Callback events")]
    public enum FTNSPKEvents : uint
    {
        ftnspkEventGeneral = 0,
        ftnspkEventAppState = 1,
        ftnspkEventPortSettings = 2,
        ftnspkEventLicense = 3
    }

    [Description("FTNSPKErrorCode")]
    public enum FTNSPKErrorCode : uint
    {
        [Description("OK")]
        ftnspkErrorOk = 0,
        [Description("Service is not available. It seems it has not been started successfully or been stopped.")]
        ftnspkErrorServiceUnavailable = 1,
        [Description("Internal service error.")]
        ftnspkErrorServiceInternalError = 2,
        [Description("Internal API error.")]
        ftnspkErrorApiInternalError = 3,
        [Description("Invalid parameter.")]
        ftnspkErrorInvalidParameter = 4,
        [Description("API is already initialized.")]
        ftnspkErrorAlreadyInitialized = 5,
               
        [Description("Trial period is expired. Program is disabled now.")]
        ftnspkErrorTrialExpired = 100,
        [Description("Current license key allows to add specified number of virtual ports only.")]
        ftnspkErrorLicenseQuotaExceeded = 101,
        [Description("Program has detected excess of allowed number of licenses in the network. Program is disabled now.")]
        ftnspkErrorPortLimitExceeded = 102,
        
        [Description("There is no object (possible reason: index is too high).")]
        ftnspkErrorNoMoreItems = 200,
        [Description("This port (or ports pair) is already exists.")]
        ftnspkErrorPortAlreadyExists = 201,
        [Description("There is no such port (or ports pair).")]
        ftnspkErrorNoSuchPort = 202,
        [Description("Api version incompatible with service.")]
        ftnspkErrorIncompatibleApiVersion = 203,

        [Description("Cannot connect to remote PC")]
        ftnspkErrorConnect = 300,
        [Description("Remove PC uses incompatible protocol")]
        ftnspkErrorProtocol = 301,
        [Description("TCP-port is in use already")]
        ftnspkErrorTcpPortInUse = 302
    }

    [Description("FTNSPKPortType")]
    public enum FTNSPKPortType : uint
    {
        ftnspkPortTypePhysical = 0,
        ftnspkPortTypePShared = 1,
        ftnspkPortTypeVShared = 2,
        ftnspkPortTypeConnector = 3
    }

    [Description("Api version information.")]
    struct FTNSPKApiVersion
    {
        public uint lApiVersion;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] cApiVersion;
    }

    [Description("FTNSPKLicenseKeyStatus")]
    public enum FTNSPKLicenseKeyStatus : uint
    {
        ftnspkLicenseKeyOk = 0,
        ftnspkLicenseKeyBlocked = 1,
        ftnspkLicenseKeyExpired = 2,
        ftnspkLicenseKeyUpgradePeriodExpired = 3,
        ftnspkLicenseKeyInvalid = 4,
        ftnspkLicenseKeyInvalidVersion = 5
    }

    [Description("FTNSPKLicenseType")]
    public enum FTNSPKLicenseType
    {
        [Description("Demo license.")]
        ftnspkLicenseDemo = 0,
        [Description("Full license.")]
        ftnspkLicenseFull = 1,
        [Description("OEM license.")]
        ftnspkLicenseOem = 2,
        [Description("Site license.")]
        ftnspkLicenseSite = 3,
        [Description("Monthly license.")]
        ftnspkLicenseMonthly = 4
    }
}
