/*
 * Wraps the native API in ftnspkapi.dll as a component. Each public method or property calls one
 * native function and then hands FtNspkGetLastError's code to CreateExceptionAndError, which
 * throws FTNSPKException for any code other than ftnspkErrorOk. At runtime the constructor
 * registers the static callback FNNSPKEvents together with a COM IUnknown pointer to this
 * instance. The callback turns that pointer back into the control and raises OnGeneral,
 * OnAppState, OnPortSettings or OnLicense through Fire. bApiInitialized records the registration:
 * ApiInit sets it, and ApiUninit, which Dispose and the finalizer both call, clears it.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;

namespace SelroLix.NSPK
{
    [ToolboxBitmapAttribute(typeof(FTNSPKControl), "nspk-16")]
    public class FTNSPKControl : Component
    {
        /// <summary>
        /// Every import names this library and uses Cdecl, the same convention as the callback
        /// delegate below.
        /// </summary>
        private const string path_dll = "ftnspkapi.dll";

        /// <summary>
        /// Shape of the callback the native layer calls: the event kind, a pointer to that event's
        /// payload (which may be zero), and the context pointer given to FtNspkApiInit.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LPFNNSPKEVENTS(FTNSPKEvents Event, IntPtr ulValue, IntPtr Context);

        /// <summary>
        /// Kept in an instance field so the delegate stays reachable for as long as native code may
        /// call through the function pointer made from it.
        /// </summary>
        private LPFNNSPKEVENTS lpFnNspkEvents;

        [DllImport(path_dll, EntryPoint = "FtNspkApiInit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern FTNSPKErrorCode FtNspkApiInit(LPFNNSPKEVENTS lpfnOnEvent, IntPtr Context);
        [DllImport(path_dll, EntryPoint = "FtNspkApiUninit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkApiUninit(IntPtr Context);
        [DllImport(path_dll, EntryPoint = "FtNspkGetTcpPort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetTcpPort(ref UInt16 TcpPort);
        [DllImport(path_dll, EntryPoint = "FtNspkSetTcpPort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkSetTcpPort(UInt16 TcpPort);
        /// <summary>
        /// Read after nearly every other native call; its code alone decides whether
        /// CreateExceptionAndError throws.
        /// </summary>
        [DllImport(path_dll, EntryPoint = "FtNspkGetLastError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern FTNSPKErrorCode FtNspkGetLastError();
        [DllImport(path_dll, EntryPoint = "FtNspkEnumPhysical", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkEnumPhysical(ref UInt32 PortsCount);
        [DllImport(path_dll, EntryPoint = "FtNspkGetPhysical", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetPhysical(UInt32 Index, ref UInt32 PortNo);
        [DllImport(path_dll, EntryPoint = "FtNspkEnumShared", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkEnumShared(ref UInt32 PortsCount);
        [DllImport(path_dll, EntryPoint = "FtNspkGetShared", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetShared(UInt32 Index, ref UInt32 PortNo, ref bool Selrolix);
        [DllImport(path_dll, EntryPoint = "FtNspkEnumConnector", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkEnumConnector(ref UInt32 PortsCount);
        [DllImport(path_dll, EntryPoint = "FtNspkGetConnector", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetConnector(UInt32 Index, ref UInt32 PortNo);
        [DllImport(path_dll, EntryPoint = "FtNspkSharePhysical", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkSharePhysical(UInt32 PortNo);
        [DllImport(path_dll, EntryPoint = "FtNspkShareVirtual", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkShareVirtual(UInt32 PortNo);
        [DllImport(path_dll, EntryPoint = "FtNspkRemovePort", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkRemovePort(UInt32 PortNo);
        [DllImport(path_dll, EntryPoint = "FtNspkRemoveAll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkRemoveAll();
        [DllImport(path_dll, EntryPoint = "FtNspkEnable", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkEnable(bool Enable);
        [DllImport(path_dll, EntryPoint = "FtNspkIsEnabled", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkIsEnabled(ref bool Enabled);
        /// <summary>
        /// RemoteAddress is marshaled as an ANSI zero-terminated string, while FtNspkApplyTextKey
        /// below takes its key as a wide string.
        /// </summary>
        [DllImport(path_dll, EntryPoint = "FtNspkSetConnector", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkSetConnector(UInt32 PortNo, UInt32 RemotePortNo, [MarshalAs(UnmanagedType.LPStr)]string RemoteAddress, UInt16 TcpPort);
        [DllImport(path_dll, EntryPoint = "FtNspkFetch", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkFetch([MarshalAs(UnmanagedType.LPStr)]string RemoteAddress, UInt16 TcpPort, ref UInt32 PortsCount, ref UInt32 RemoteProtoVersion);
        [DllImport(path_dll, EntryPoint = "FtNspkGetFetched", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetFetched(UInt32 Index, ref UInt32 PortNo, ref bool Physical);
        [DllImport(path_dll, EntryPoint = "FtNspkGetInfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetInfo(ref FTNSPKInfo lpInfo);
        /// <summary>
        /// Writes the text for ErrorCode into the caller's buffer and returns a length, which
        /// CreateExceptionAndError treats as no message when it is zero.
        /// </summary>
        [DllImport(path_dll, EntryPoint = "FtNspkGetErrorMessageW", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern UInt32 FtNspkGetErrorMessageW(FTNSPKErrorCode ErrorCode, IntPtr ErrorMessage, UInt32 MessageLength);
        [DllImport(path_dll, EntryPoint = "FtNspkSharePhysicalEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkSharePhysicalEx(ref FTNSPKPShared_struct Port);
        [DllImport(path_dll, EntryPoint = "FtNspkShareVirtualEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkShareVirtualEx(ref FTNSPKVShared_struct Port);
        [DllImport(path_dll, EntryPoint = "FtNspkSetConnectorEx", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkSetConnectorEx(ref FTNSPKConnector_struct Port);
        [DllImport(path_dll, EntryPoint = "FtNspkApplyTextKey", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkApplyTextKey([MarshalAs(UnmanagedType.LPWStr)]string Key, ref FTNSPKLicenseKeyStatus KeyStatus);
        [DllImport(path_dll, EntryPoint = "FtNspkGetApiVersion", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetApiVersion(ref FTNSPKApiVersion ver);
        [DllImport(path_dll, EntryPoint = "FtNspkGetRequiredApiVersion", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool FtNspkGetRequiredApiVersion(ref FTNSPKApiVersion ver);

        /// <summary>
        /// Handlers of these events run through Fire. They run on their target's thread when the
        /// target is an ISynchronizeInvoke that needs invoking; otherwise they run on the thread
        /// that delivered the native callback.
        /// </summary>
        public delegate void _ONGENERAL();
        public event _ONGENERAL OnGeneral;

        public delegate void _ONAPPSTATE(FTNSPKProgramState AppState);
        public event _ONAPPSTATE OnAppState;

        public delegate void _ONPORTSETINGS(FTNSPKPortInfo PortInfo);
        public event _ONPORTSETINGS OnPortSettings;

        public delegate void _ONLICENSE();
        public event _ONLICENSE OnLicense;

        /// <summary>
        /// Registers FNNSPKEvents with the native layer once per instance. GetIUnknownForObject
        /// adds a reference to this instance's COM wrapper. On success that reference stays with
        /// the registration, and on any other code it is released before the error is raised.
        /// ftnspkErrorAlreadyInitialized counts as success, so the flag is set in that case too.
        /// </summary>
        private Boolean ApiInit()
        {
            if (!bApiInitialized)
            {
                IntPtr context;
                context = Marshal.GetIUnknownForObject(this);

                switch (FtNspkApiInit(lpFnNspkEvents, context))
                {
                    case FTNSPKErrorCode.ftnspkErrorOk:
                    case FTNSPKErrorCode.ftnspkErrorAlreadyInitialized:
                        break;
                    default:
                        Marshal.Release(context);
                        // The exception is built from FtNspkGetLastError, not from the code
                        // FtNspkApiInit returned. If the last error reads Ok, nothing is thrown
                        // and false is returned.
                        CreateExceptionAndError(FtNspkGetLastError());
                        return (false);
                }
                bApiInitialized = true;
            }
            return (true);
        }

        /// <summary>
        /// The flag is cleared only when the native uninit succeeds, so a failed uninit leaves the
        /// instance marked as initialized. A successful uninit also releases the reference that
        /// ApiInit took for the native registration.
        /// </summary>
        private void ApiUninit()
        {
            if (bApiInitialized)
            {
                // This lookup adds its own reference, which the Release at the end of the block
                // returns. The Release inside the if returns the one ApiInit kept.
                IntPtr context = Marshal.GetIUnknownForObject(this);
                if (FtNspkApiUninit(context))
                {
                    bApiInitialized = false;
                    Marshal.Release(context);
                }
                Marshal.Release(context);
            }
        }

        /// <summary>
        /// True while the native layer holds this instance's callback registration. It stops
        /// ApiInit and ApiUninit from repeating their native calls.
        /// </summary>
        Boolean bApiInitialized;

        public FTNSPKControl()
        {
            bApiInitialized = false;

            // Built before ApiInit, which hands it to the native layer.
            lpFnNspkEvents = new LPFNNSPKEVENTS(FNNSPKEvents);

            // The native API is initialized only at runtime. In the designer, ApiUninit finds the
            // flag still false and makes no native call. ApiInit's result is ignored, but a
            // failure with a non-Ok last error throws FTNSPKException out of the constructor.
            if (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Runtime)
            {

                ApiInit();

            }
            else
            {
                ApiUninit();
            }
        }

        /// <summary>
        /// Component.Dispose suppresses the finalizer, so a disposed control uninitializes here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ApiUninit();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reached only for instances that were never disposed. If Dispose already uninitialized
        /// successfully, the cleared flag makes ApiUninit do nothing.
        /// </summary>
        ~FTNSPKControl()
        {
            //Here is the cleanup code that will be performed
            //when your control class is being garbage collected   
            ApiUninit();
        }

        /// <summary>
        /// Static entry point for native events. Context is the IUnknown pointer passed at init,
        /// and GetObjectForIUnknown maps it back to the owning control. Each event is raised only
        /// when it has subscribers. AppState and PortSettings also need a non-zero ulValue, read as
        /// FTNSPK_PROGRAMSTATE or FTNSPK_PORTSETTINGS and wrapped in a managed object before Fire.
        /// Any other event kind is ignored.
        /// </summary>
        private static void FNNSPKEvents(FTNSPKEvents Event, IntPtr ulValue, IntPtr Context)
        {
            FTNSPKControl ctrl = null;
            ctrl = (FTNSPKControl)Marshal.GetObjectForIUnknown(Context);
            switch (Event)
            {
                case FTNSPKEvents.ftnspkEventGeneral:
                    if (ctrl.OnGeneral != null)
                        FTNSPKControl.Fire(ctrl.OnGeneral, true);
                    break;
                case FTNSPKEvents.ftnspkEventAppState:
                    {
                        if (ctrl.OnAppState != null)
                        {
                            if (ulValue != IntPtr.Zero)
                            {
                                // PtrToStructure copies the payload into a managed value during
                                // the callback, so handlers only see the wrapper built from that
                                // copy.
                                FTNSPK_PROGRAMSTATE prgState = (FTNSPK_PROGRAMSTATE)Marshal.PtrToStructure(ulValue, typeof(FTNSPK_PROGRAMSTATE));
                                FTNSPKProgramState PrgState = new FTNSPKProgramState(ref prgState);
                                FTNSPKControl.Fire(ctrl.OnAppState, true, new object[] { PrgState });
                            }
                        }
                        break;
                    }
                case FTNSPKEvents.ftnspkEventLicense:
                    if (ctrl.OnLicense != null)
                        FTNSPKControl.Fire(ctrl.OnLicense, true);
                    break;
                case FTNSPKEvents.ftnspkEventPortSettings:
                    if (ctrl.OnPortSettings != null)
                    {
                        if (ulValue != IntPtr.Zero)
                        {
                            FTNSPK_PORTSETTINGS portSettings = (FTNSPK_PORTSETTINGS)Marshal.PtrToStructure(ulValue, typeof(FTNSPK_PORTSETTINGS));
                            FTNSPKPortInfo PortInfo = new FTNSPKPortInfo(ref portSettings);
                            FTNSPKControl.Fire(ctrl.OnPortSettings, true, new object[] { PortInfo });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Calls each handler in the invocation list one after another with args. A handler whose
        /// target is an ISynchronizeInvoke with InvokeRequired true goes through Invoke, which
        /// waits until the target's thread has run it. Every other handler runs on the current
        /// thread through DynamicInvoke. An exception from a handler leaves Fire, so later handlers
        /// in the list are not called.
        /// </summary>
        public static void Fire(System.Delegate del, Boolean async, params object[] args)
        {
            if (del == null) return;
            System.Delegate[] invList = del.GetInvocationList();
            if (invList == null || invList.Length == 0) return;
            for (int i = 0; i < invList.Length; i++)
            {
                System.Delegate _del = invList[i];
                System.ComponentModel.ISynchronizeInvoke isync = null;
                try
                {
                    // The cast reads the target of this handler, _del. A failed cast falls back to
                    // a direct call.
                    isync = (System.ComponentModel.ISynchronizeInvoke)_del.Target;
                }
                catch
                {
                    isync = null;
                }
                // A null target, as with a static handler, casts to null without an exception, so
                // such handlers and any failed cast both take the direct call.
                if (isync != null && isync.InvokeRequired)
                {
                    isync.Invoke(_del, args);
                }
                else
                {
                    _del.DynamicInvoke(args);
                }
            }
        }

        [Description("Refreshes information about physical serial ports (or third-party virtual serial ports) and returns their number.")]
        public UInt32 EnumPhysical()
        {
            UInt32 PortsCount = 0;
            // A false return yields 0 only when the last error still reads Ok; any other code
            // throws first.
            if (!FtNspkEnumPhysical(ref PortsCount))
            {
                CreateExceptionAndError(FtNspkGetLastError());
                return 0;
            }
            return PortsCount;
        }

        [Description("Retrieves information about physical serial port by index.")]
        public UInt32 GetPhysical(UInt32 Index)
        {
            UInt32 PortNo = 0;
            // The native result is not inspected, so success is judged only by the last error
            // code. PortNo stays 0 unless the native call writes it.
            FtNspkGetPhysical(Index, ref PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
            return PortNo;
        }

        [Description("Refreshes information about shared serial ports and returns their number.")]
        public UInt32 EnumShared()
        {
            UInt32 PortsCount = 0;
            // Same failure handling as EnumPhysical.
            if (!FtNspkEnumShared(ref PortsCount))
            {
                CreateExceptionAndError(FtNspkGetLastError());
                return 0;
            }
            return PortsCount;
        }

        [Description("Retrieves the shared serial port number by index.")]
        public UInt32 GetShared(UInt32 Index, ref Boolean Selrolix)
        {
            // Index is passed to the native side without a range check.
            UInt32 PortNo = 0;
            // Selrolix is filled in by the native call alongside the port number.
            FtNspkGetShared(Index, ref PortNo, ref Selrolix);
            CreateExceptionAndError(FtNspkGetLastError());
            return PortNo;
        }

        [Description("Refreshes information about virtual serial port connectors and returns their number.")]
        public UInt32 EnumConnector()
        {
            UInt32 PortsCount = 0;
            // Same failure handling as EnumPhysical, for connectors.
            if (!FtNspkEnumConnector(ref PortsCount))
            {
                CreateExceptionAndError(FtNspkGetLastError());
                return 0;
            }
            return PortsCount;
        }

        [Description("")]
        public UInt16 GetTcpPort()
        {
            UInt16 TcpPort = 0;
            // On a failed read that does not throw, 0 is returned.
            if (!FtNspkGetTcpPort(ref TcpPort))
            {
                CreateExceptionAndError(FtNspkGetLastError());
                return 0;
            }
            return TcpPort;
        }

        [Description("")]
        public void SetTcpPort(UInt16 TcpPort)
        {
            // TcpPort is not checked here, so any value in the UInt16 range is passed on.
            FtNspkSetTcpPort(TcpPort);
            CreateExceptionAndError(FtNspkGetLastError());
            return;
        }

        [Description("Retrieves the virtual serial port connector number by index.")]
        public UInt32 GetConnector(UInt32 Index)
        {
            UInt32 PortNo = 0;
            // Same pattern as GetPhysical: the result comes back through PortNo, and errors are
            // found only through the last error code.
            FtNspkGetConnector(Index, ref PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
            return PortNo;
        }

        [Description("Shares physical serial port with default settings.")]
        public void SharePhysical(UInt32 PortNo)
        {
            // Like the other void wrappers, success is decided only by the last error code read
            // after the call.
            FtNspkSharePhysical(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Creates shared virtual serial port with default settings.")]
        public void ShareVirtual(UInt32 PortNo)
        {
            // Same error handling as SharePhysical.
            FtNspkShareVirtual(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Removes virtual serial port.")]
        public void RemovePort(UInt32 PortNo)
        {
            // Same error handling as SharePhysical.
            FtNspkRemovePort(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Removes all virtual serial ports and unshare all physical ports.")]
        public void RemoveAll()
        {
            // Same error handling as SharePhysical.
            FtNspkRemoveAll();
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Enables/disables the program.")]
        public void Enable(Boolean Enable)
        {
            // Same error handling as SharePhysical.
            FtNspkEnable(Enable);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Retrieves current state of the program (whether program enabled or disabled).")]
        public Boolean IsEnabled()
        {
            // Enabled starts false, so false is returned if the native call leaves it unwritten
            // and no error code is reported.
            Boolean Enabled = false;
            FtNspkIsEnabled(ref Enabled);
            CreateExceptionAndError(FtNspkGetLastError());
            return Enabled;
        }

        [Description("Creates virtual serial port connector with default settings.")]
        public void SetConnector(UInt32 PortNo, UInt32 RemotePortNo, String RemoteAddress, UInt16 TcpPort)
        {
            // RemoteAddress is converted to ANSI during the call, and a null string is passed as a
            // null pointer.
            FtNspkSetConnector(PortNo, RemotePortNo, RemoteAddress, TcpPort);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Fetches information about remote shared ports and returns their number.")]
        public void Fetch(String RemoteAddress, UInt16 TcpPort, ref UInt32 PortsCount)
        {
            // The protocol version output is required by the native signature, but this method
            // hands back only PortsCount, which the native call writes into the caller's variable.
            UInt32 RemoteProtoVersion = 0;
            FtNspkFetch(RemoteAddress, TcpPort, ref PortsCount, ref RemoteProtoVersion);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Retrieves the remote shared serial port number by index.")]
        public UInt32 GetFetched(UInt32 Index, ref Boolean Physical)
        {
            UInt32 PortNo = 0;
            // Physical is written by the native call together with the port number.
            FtNspkGetFetched(Index, ref PortNo, ref Physical);
            CreateExceptionAndError(FtNspkGetLastError());
            return PortNo;
        }

        [Description("Retrieves detailed information about physical shared serial port.")]
        public void GetPSharedInfo(UInt32 PortNo, ref FTNSPKPSharedInfo PortInfo)
        {
            // A null PortInfo skips the lookup, but the last error is still checked. The ref is
            // never reassigned here, so the caller keeps the same object.
            if (PortInfo != null)
                PortInfo.GetPSharedInfo(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Retrieves detailed information about virtual shared serial port.")]
        public void GetVSharedInfo(UInt32 PortNo, ref FTNSPKVSharedInfo PortInfo)
        {
            // Same handling as GetPSharedInfo.
            if (PortInfo != null)
                PortInfo.GetVSharedInfo(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Retrieves detailed information about virtual serial port connector.")]
        public void GetConnectorInfo(UInt32 PortNo, ref FTNSPKConnectorInfo PortInfo)
        {
            // Same handling as GetPSharedInfo.
            if (PortInfo != null)
                PortInfo.GetConnectorInfo(PortNo);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Shares physical serial port.")]
        public void SharePhysicalEx(ref FTNSPKPShared Port)
        {
            // Copies the managed settings field by field into the structure the native call takes.
            // bDummy1 is always written as false, and the caller's Port is left unchanged.
            FTNSPKPShared_struct Port_struct = new FTNSPKPShared_struct();

            Port_struct.bBufferData = Port.BufferData;
            Port_struct.bFixedBaudRate = Port.FixedBaudRate;
            Port_struct.bFixedFlowControl = Port.FixedFlowControl;
            Port_struct.bFixedLineControl = Port.FixedLineControl;
            Port_struct.bSpeedLimit = Port.SpeedLimit;
            Port_struct.DataBits = Port.DataBits;
            Port_struct.FlowControl = Port.FlowControl;
            Port_struct.Parity = Port.Parity;
            Port_struct.StopBits = Port.StopBits;
            Port_struct.unBaudRate = Port.BaudRate;
            Port_struct.unPortNo = Port.PortNo;
            Port_struct.bDummy1 = false;

            FtNspkSharePhysicalEx(ref Port_struct);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Creates shared virtual serial port with default settings.")]
        public void ShareVirtualEx(ref FTNSPKVShared Port)
        {
            // Copies the five virtual-port settings into the native structure. The caller's Port
            // is not modified.
            FTNSPKVShared_struct Port_struct = new FTNSPKVShared_struct();

            Port_struct.bBitrateEmulation = Port.BitrateEmulation;
            Port_struct.bDtrToDcd = Port.DtrToDcd;
            Port_struct.bDtrToRi = Port.DtrToRi;
            Port_struct.Pinout = Port.Pinout;
            Port_struct.unPortNo = Port.PortNo;

            FtNspkShareVirtualEx(ref Port_struct);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("Creates virtual serial port connector.")]
        public void SetConnectorEx(ref FTNSPKConnector Port)
        {
            FTNSPKConnector_struct Port_struct = new FTNSPKConnector_struct();

            Port_struct.unPortNo = Port.PortNo;
            // A new array starts with every slot zero, so slots past the copied address stay 0.
            // For example, an 8-character address fills slots 0 to 7 and leaves 8 to 254 at 0. An
            // address longer than 255 characters makes the loop throw IndexOutOfRangeException
            // before any native call.
            Port_struct.cRemoteAddress = new Char[255];
            Port_struct.cRemoteAddress.Initialize();
            for (int i = 0; i < Port.RemoteAddress.Length; i++)
            {
                Port_struct.cRemoteAddress[i] = Port.RemoteAddress[i];
            }
            Port_struct.unTcpPort = Port.TcpPort;
            Port_struct.unRemotePortNo = Port.RemotePortNo;
            Port_struct.bAutoReconnect = Port.AutoReconnect;
            Port_struct.unReconnectInterval = Port.ReconnectInterval;
            Port_struct.bConnectionTimeout = Port.UseConnectionTimeout;
            Port_struct.unConnectionTimeout = Port.ConnectionTimeout;
            Port_struct.unLatencyCompensationLevel = Port.LatencyCompensationLevel;

            FtNspkSetConnectorEx(ref Port_struct);
            CreateExceptionAndError(FtNspkGetLastError());
        }

        [Description("String containing program version number.")]
        public String Version
        {
            get
            {
                // Each read makes its own FtNspkGetInfo call, as the other info properties do.
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }
                String Version = "";
                // Zero elements are skipped wherever they appear rather than ending the scan. The
                // texts of all non-zero elements across the whole array are joined in order.
                for (int i = 0; i < Info.cVersion.Length; i++)
                    if (Info.cVersion[i] != 0)
                        Version += Info.cVersion[i].ToString();
                return Version;
            }
        }

        [Description("License type. Refer to FTNSPKLicenseType.")]
        public FTNSPKLicenseType LicenseType
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    // This value is returned only when the native call fails while the last error
                    // reads Ok.
                    return FTNSPKLicenseType.ftnspkLicenseDemo;
                }
                return Info.LicenseType;
            }
        }

        [Description("Number of computers that are allowed to install NSPK to according to the license. If set to zero, the number of computers is unlimited.")]
        public UInt32 NumberOfLicenses
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    // A failed read that does not throw also returns 0, which a caller cannot tell
                    // apart from an unlimited count.
                    return 0;
                }
                return Info.unNumberOfLicenses;
            }
        }

        [Description("Number of ports that are allowed to be created according to the license. If set to zero, the number of ports is unlimited.")]
        public UInt32 NumberOfPorts
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    // As with NumberOfLicenses, 0 here can mean either unlimited or a failed read.
                    return 0;
                }
                return Info.unNumberOfPorts;
            }
        }

        [Description("Apply license key.")]
        public Boolean ApplyKey(String sKey, ref FTNSPKLicenseKeyStatus KeyStatus)
        {
            // The key is passed as a wide string, and KeyStatus is written by the native call.
            // false comes back only when the call fails with an Ok last error.
            if (!FtNspkApplyTextKey(sKey, ref KeyStatus))
            {
                CreateExceptionAndError(FtNspkGetLastError());
                return false;
            }
            return true;
        }

        [Description("Name of the person that is the owner of license. This string can be empty.")]
        public String LicensedUser
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }
                String Licensed_User = "";
                // Same joining rule as Version: a zero between two characters is dropped, not
                // treated as the end.
                for (int i = 0; i < Info.cLicensedUser.Length; i++)
                    if (Info.cLicensedUser[i] != 0)
                        Licensed_User += Info.cLicensedUser[i].ToString();
                return Licensed_User;
            }
        }

        [Description("Name of the company that is the owner of license. This string can be empty.")]
        public String LicensedCompany
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }
                String Licensed_Company = "";
                // Same joining rule as Version.
                for (int i = 0; i < Info.cLicensedCompany.Length; i++)
                    if (Info.cLicensedCompany[i] != 0)
                        Licensed_Company += Info.cLicensedCompany[i].ToString();
                return Licensed_Company;
            }
        }

        [Description("String that contains date of trial expiration. Format of the date depends on system locale. If the string is emtpy, trial period is unlimited.")]
        public String ExpirationDate
        {
            get
            {
                FTNSPKInfo Info = new FTNSPKInfo();
                if (!FtNspkGetInfo(ref Info))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }
                String Expiration_Date = "";
                // Same joining rule as Version, so an all-zero array gives an empty string.
                for (int i = 0; i < Info.cExpirationDate.Length; i++)
                    if (Info.cExpirationDate[i] != 0)
                        Expiration_Date += Info.cExpirationDate[i].ToString();
                return Expiration_Date;
            }
        }

        [Description("String containing API version number.")]
        public String ApiVersion
        {
            get
            {
                FTNSPKApiVersion ver = new FTNSPKApiVersion();
                if (!FtNspkGetApiVersion(ref ver))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }

                String Version = "";
                // Unlike Version, this scan stops at the first zero element. For elements X, Y, 0,
                // Z only the texts of X and Y are kept.
                for (int i = 0; i < ver.cApiVersion.Length; i++)
                {
                    if (ver.cApiVersion[i] == 0)
                        break;

                    Version += ver.cApiVersion[i].ToString();
                }
                return Version;
            }
        }

        [Description("String containing API version number, which is required service.")]        
        public String RequiredApiVersion
        {
            get
            {
                FTNSPKApiVersion ver = new FTNSPKApiVersion();
                if (!FtNspkGetRequiredApiVersion(ref ver))
                {
                    CreateExceptionAndError(FtNspkGetLastError());
                    return "";
                }

                String Version = "";
                // Same scan as ApiVersion, applied to the version the native layer reports as
                // required.
                for (int i = 0; i < ver.cApiVersion.Length; i++)
                {
                    if (ver.cApiVersion[i] == 0)
                        break;

                    Version += ver.cApiVersion[i].ToString();
                }
                return Version;
            }
        }

        /// <summary>
        /// Turns a native error code into an exception. ftnspkErrorOk returns normally, and every
        /// other code throws FTNSPKException. Because it never returns for an error, the fallback
        /// returns in the callers run only when the code is Ok.
        /// </summary>
        private void CreateExceptionAndError(FTNSPKErrorCode EC)
        {
            if (EC == FTNSPKErrorCode.ftnspkErrorOk)
                return;

            int MessageBufferSize = 250;

            IntPtr unmanagedErrorMsg = Marshal.AllocHGlobal(MessageBufferSize);
            // The buffer size is passed as the length limit, and the returned length is then used
            // as the character count when reading the text back.
            UInt32 length = FtNspkGetErrorMessageW(EC, unmanagedErrorMsg, (UInt32)MessageBufferSize);

            String error = null;
            if (length > 0)
            {
                error = Marshal.PtrToStringAuto(unmanagedErrorMsg, (int)length);
            }

            // The buffer is freed before either throw below.
            Marshal.FreeHGlobal(unmanagedErrorMsg);

            // A zero length or empty text replaces the native message with a fixed fallback, but
            // the error code is still carried.
            if (!String.IsNullOrEmpty(error))
                throw new FTNSPKException(EC, error);
            else
                throw new FTNSPKException(EC, "!!!Error calling FtNspkGetErrorMessage API function!!!");
        }
    }
}
