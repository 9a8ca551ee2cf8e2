/*
 * Runs a hidden process that keeps a fingerprint sensor's indicator LED in step with device, power
 * and session events. Main opens a WinBio session, sets the LED idle and records how many matching
 * device interfaces are present. ManageEvents then builds a hidden window on its own thread and
 * registers it for device-change and session notifications. That window's WndProc reacts to
 * arrival, removal, suspend, lock, unlock, logon, logoff and end-session messages by calling
 * ConfigLED with TouchControl.hSession, and it reads and updates TouchControl.deviceCount. Main
 * then blocks on a worker thread that never returns, and an unhandled exception writes a minidump
 * and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.IO;
using winbioclasses;
using static winbiowrapper.Types;

namespace BioControl
{
    /// <summary>
    /// Static holder for the SetupAPI declarations, the hidden message window and the flags that
    /// window sets. All of its members are shared process-wide, and the window is created lazily by
    /// EnsureInitialized.
    /// </summary>
    public static class ManageEvents
    {
        #region DLLImports

        /// <summary>
        /// Flag passed to WTSRegisterSessionNotification so that only events of the session this
        /// process runs in are delivered.
        /// </summary>
        private const Int32 NotifyForThisSession = 0;

        /// <summary>
        /// Window-message, broadcast and SetupAPI flag values used when registering for
        /// notifications and decoding them; WndProc compares WParam against the DBT_, PBT_ and WTS_
        /// values below.
        /// </summary>
        public const Int32 WM_DEVICE_CHANGE = 0x0219;
        public const Int32 DBT_DEVICE_ARRIVAL = 0x8000;
        public const Int32 DBT_DEVICE_REMOVECOMPLETE = 0x8004;
        public const Int32 DBT_DEVICEQUERYREMOVE = 0x8001;
        public const Int32 DBT_DEVICEREMOVEPENDING = 0x8003;
        public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 0x0005;
        public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        public const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;
        public const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x0000004;
        public const UInt32 DIGCF_DEFAULT = 0x00000001;  // only valid with DIGCF_DEVICEINTERFACE
        public const UInt32 DIGCF_PRESENT = 0x00000002;
        public const UInt32 DIGCF_ALLCLASSES = 0x00000004;
        public const UInt32 DIGCF_PROFILE = 0x00000008;
        public const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;
        public const UInt32 INVALID_HANDLE_VALUE = 0;
        /// <summary>
        /// Byte count used both as the detail size passed to SetupDiGetDeviceInterfaceDetail and as
        /// the unmanaged buffer length for the parent device ID.
        /// </summary>
        public const int BUFFER_SIZE = 512;

        public const UInt32 SPDRP_DEVICEDESC = 0x00000000; // DeviceDesc (R/W) 	
        public const UInt32 SPDRP_HARDWAREID = 0x00000001; // HardwareID (R/W) 	
        public const UInt32 SPDRP_DRIVER             = 0x00000009;             // Driver */
        public const UInt32 SPDRP_MFG                = 0x0000000B;             // Mfg */
        public const UInt32 SPDRP_CLASS              = 0x00000007;             // Class

        /// <summary>
        /// Power broadcast message and its WParam codes; in WndProc only PBT_APMSUSPEND changes any
        /// state.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMSUSPEND = 4;
        public const int PBT_APMRESUMESUSPEND = 7;
        public const int PBT_APMRESUMEAUTOMATIC = 18;

        /// <summary>
        /// Session-change message and its WParam codes, which are delivered once RegisterForSession
        /// has run.
        /// </summary>
        public const int WM_WTSSESSION_CHANGE = 0x02b1;
        public const int WTS_CONSOLE_CONNECT = 1;
        public const int WTS_CONSOLE_DISCONNECT = 2;
        public const int WTS_SESSION_LOGON = 5;
        public const int WTS_SESSION_LOGOFF = 6;
        public const int WTS_SESSION_LOCK = 7;
        public const int WTS_SESSION_UNLOCK = 8;

        /// <summary>
        /// Sent before the session ends; WndProc sets the LED active only when its LParam is
        /// non-zero.
        /// </summary>
        public const int WM_QUERYENDSESSION = 0x0011;

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern System.Boolean SetupDiGetDeviceInstanceId(
		System.IntPtr DeviceInfoSet,
        ref SP_DEVINFO_DATA DeviceInfoData,
        System.Text.StringBuilder DeviceInstanceId, int DeviceInstanceIdSize,
        out int RequiredSize);

        /// <summary>
        /// Returns false once memberIndex passes the last interface in the set, and that failure is
        /// what ends the loop in GetDeviceByName.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern System.Boolean SetupDiEnumDeviceInterfaces(
        System.IntPtr hDevInfo,
        System.IntPtr devInfo,
        ref Guid interfaceClassGuid,
        System.UInt32 memberIndex,
        ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern System.Boolean SetupDiGetDeviceInterfaceDetail(
        System.IntPtr hDevInfo,
        ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
        ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData,
        System.Int32 deviceInterfaceDetailDataSize,
        out System.UInt32 requiredSize,
        ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// cbSize must be set to the marshalled size before each enumeration call; GetDeviceByName
        /// creates a fresh instance for every index.
        /// </summary>
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize;
            public Guid InterfaceClassGuid;
            public UInt32 Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public Int32 cbSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string DevicePath;
        }

        /// <summary>
        /// Receives the device instance whose DevInst GetDeviceByName passes to CM_Get_Parent.
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint Property,
            out uint PropertyRegDataType,
            IntPtr PropertyBuffer,
            uint PropertyBufferSize,
            out uint RequiredSize);

        /// <summary>
        /// Counts the present device interfaces of one fixed interface class. It walks memberIndex
        /// upward from 0 until enumeration fails, so index ends one past the failing index. With
        /// two interfaces, the calls for 0 and 1 succeed, the call for 2 fails, index becomes 3 and
        /// the method returns 2. WndProc compares this count with TouchControl.deviceCount to tell
        /// a real arrival or removal of this class from other device events.
        /// </summary>
        public static uint GetDeviceByName()
        {
            uint index = 0;
            // The same class GUID is used both to build the device set and to enumerate interfaces
            // in it.
            Guid HID_Guid = new Guid(0xE2B5183A, 0x99EA, 0x4CC3, 0xAD, 0x6B, 0x80, 0xCA, 0x8D, 0x71, 0x5B, 0x80);
            // Only interfaces present right now are included, so the count drops after a removal.
            IntPtr hDevInfo = NativeAPIs.SetupDiGetClassDevs(ref HID_Guid, IntPtr.Zero, IntPtr.Zero,
                    DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if (hDevInfo != IntPtr.Zero)
            {
                bool bSuccess = true;
                try
                {
                    while (bSuccess)
                    {
                        SP_DEVICE_INTERFACE_DATA did = new SP_DEVICE_INTERFACE_DATA();
                        did.cbSize = Marshal.SizeOf(did);
                        bSuccess = SetupDiEnumDeviceInterfaces(hDevInfo, IntPtr.Zero, ref HID_Guid, index, ref did);

                        NativeAPIs.GetLastError();
                        if (bSuccess == true)
                        {
                            SP_DEVINFO_DATA did3;
                            did3 = new SP_DEVINFO_DATA();
                            did3.cbSize = Marshal.SizeOf(did3);
                            SP_DEVICE_INTERFACE_DETAIL_DATA didd = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                            // cbSize holds the size of the fixed part of the native struct, a
                            // 4-byte field plus one character, not the size of the whole managed
                            // struct.
                            didd.cbSize = 4 + Marshal.SystemDefaultCharSize;
                            uint nRequiredSize = 0;
                            int nBytes = BUFFER_SIZE;

                            if (SetupDiGetDeviceInterfaceDetail(hDevInfo, ref did, ref didd, nBytes, out nRequiredSize, ref did3))
                            {
                                uint nParent;
                                int parenterror2 = NativeAPIs.CM_Get_Parent(out nParent, did3.DevInst, 0);
                                IntPtr intptr = Marshal.AllocHGlobal(nBytes);
                                int error2 = NativeAPIs.CM_Get_Device_ID(nParent, intptr, nBytes, 0);
                                String b = Marshal.PtrToStringAuto(intptr);
                                Marshal.FreeHGlobal(intptr);
                            }
                        }
                        // Also incremented after the failing call, which is why the return value
                        // subtracts one.
                        index = index + 1;
                    }
                }
                catch(Exception ex)
                {
                    NativeAPIs.OutputDebugString("Exception Caught in BioControl while get device info: "+ex.Message);
                }
                // Releases the device information set, both after the loop ends and after a caught
                // exception.
                NativeAPIs.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return (index-1);
        }
        #endregion


        #region State


        /// <summary>
        /// Guards the one-time creation of the message window in EnsureInitialized.
        /// </summary>
        static object _lock = new object();

        /// <summary>
        /// The window is created on its own thread. _windowHandle is copied there before
        /// EnsureInitialized returns, so other threads use the handle without touching the Form.
        /// </summary>
        static MessageWindow _window;
        static IntPtr _windowHandle;
        static SynchronizationContext _context;

        public static IntPtr Handle;
        #endregion

        #region Supporting Classes
        /// <summary>
        /// Managed layout of the device-interface broadcast filter; StructureToPtr copies its
        /// fields into unmanaged memory before registration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BRODCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Size of data stricture
            /// </summary>
            public int dbcc_size;
            /// <summary>
            /// Type of device
            /// </summary>
            public int dbcc_devicetype;
            /// <summary>
            /// Set to zero before each registration.
            /// </summary>
            public int dbcc_reserved;
            /// <summary>
            /// GUID for enumerating device classes
            /// </summary>
            public Guid dbcc_classguid;
            /// <summary>
            /// name of the device (device path)
            /// </summary>
            public string dbcc_name;
            public DEV_BRODCAST_DEVICEINTERFACE()
            {

            }
        }
        #endregion

        #region Nested Window
        //might be better to create a control for hosting events rather
        //than using a Form class
        class MessageWindow : Form
        {
            /// <summary>
            /// Set on suspend and cleared only on session unlock; while it is set, a session lock
            /// leaves the LED as it is.
            /// </summary>
            public static bool isSuspend = false;
            /// <summary>
            /// Guards writes to _messageSet.
            /// </summary>
            ReaderWriterLock _lock = new ReaderWriterLock();

            /// <summary>
            /// Records which message IDs have been registered; the only value ever stored is true.
            /// </summary>
            Dictionary<Int32, Boolean> _messageSet =
                new Dictionary<Int32, bool>();

            /// <summary>
            /// Registers the hidden window for device-interface notifications using the shared dbi
            /// filter, then marks messageID in _messageSet. The notification registration happens
            /// on every call whatever messageID is, and any exception is only logged.
            /// </summary>
            public void RegisterEventForMessage(Int32 messageID)
            {
                try
                {
                    // dbcc_size must hold the marshalled size of the filter for the system to
                    // accept it.
                    Int32 size = Marshal.SizeOf(dbi);
                    dbi.dbcc_size = size;
                    dbi.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                    dbi.dbcc_reserved = 0;
                    dbi.dbcc_classguid = new Guid(GUID_DEVINTERFACE_USB_DEVICE);
                    dbi.dbcc_name = string.Empty;

                    // RegisterDeviceNotification takes a pointer, so the filter is copied into
                    // unmanaged memory first.
                    IntPtr devBroadcastDeviceInterface = Marshal.AllocHGlobal(size);

                    Marshal.StructureToPtr(dbi, devBroadcastDeviceInterface, false);
                    // With DEVICE_NOTIFY_ALL_INTERFACE_CLASSES the class GUID in the filter is
                    // ignored, and interfaces of every class produce WM_DEVICE_CHANGE here.
                    NativeAPIs.RegisterDeviceNotification(_windowHandle, devBroadcastDeviceInterface, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                    // The filter is read during the call only, so its copy and the string in it
                    // are released here.
                    Marshal.DestroyStructure(devBroadcastDeviceInterface, typeof(DEV_BRODCAST_DEVICEINTERFACE));
                    Marshal.FreeHGlobal(devBroadcastDeviceInterface);

                    // A timeout of -1 waits without limit.
                    _lock.AcquireWriterLock(-1);
                    _messageSet[messageID] = true;
                    _lock.ReleaseWriterLock();
                }
                catch (Exception m )
                {
                    NativeAPIs.OutputDebugString("Exception caught in BioControl Register Dev Notify: "+m.Message);
                }
            }

            /// <summary>
            /// Runs on the window's own thread, so every LED change made here comes from that
            /// thread. Each branch updates flags or the LED, any exception is only logged, and
            /// base.WndProc is called afterwards for every message so default handling still takes
            /// place.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                
                try
                {
                    switch (m.Msg)
                    {

                        case WM_POWERBROADCAST:
                            switch (m.WParam.ToInt32())
                            {
                                case PBT_APMSUSPEND:
                                    // Remembered so that a later session lock does not switch the
                                    // LED to active.
                                    isSuspend = true;
                                    break;
                                // Resume leaves isSuspend set; it is cleared at unlock.
                                case PBT_APMRESUMEAUTOMATIC:
                                    break;
                                default:
                                    break;
                            }
                            break;



                        case WM_DEVICE_CHANGE:


                            // Arrival fires for any interface class, so the present count is taken
                            // again. The LED is set only when none were known before and at least
                            // one is now present.
                            if (m.WParam.ToInt32() == (Int32)DBT_DEVICE_ARRIVAL)
                            {
                                // The count is taken again after each arrival notification.
                                uint device = ManageEvents.GetDeviceByName();
                                if (TouchControl.deviceCount < device && TouchControl.deviceCount == 0)
                                {
                                    NativeAPIs.OutputDebugString("BioControl: Fabrikam Biometric sensor arrived event");
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_IDLE);
                                    ManageEvents.deviceRemoved = false;
                                    // Stores the new count as the baseline for the next removal
                                    // check.
                                    TouchControl.deviceCount = device;

                                }
                            }
                            else if (m.WParam.ToInt32() == (Int32)DBT_DEVICE_REMOVECOMPLETE)
                            {
                                // Example: with deviceCount 1 and the sensor removed, the recount
                                // returns 0 and 1 > 0 holds. deviceCount becomes 0, so the next
                                // arrival passes the zero check and sets the LED again.
                                uint device = ManageEvents.GetDeviceByName();
                                if (TouchControl.deviceCount > device)
                                {
                                    ManageEvents.deviceRemoved = true;
                                    TouchControl.deviceCount = 0;
                                }
                            }
                            break;

                        case WM_QUERYENDSESSION:
                            // LParam carries the end-session flags; a zero value leaves the LED
                            // unchanged.
                            if (m.LParam.ToInt64() != 0) 
                            {
                                winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_ACTIVE);
                                NativeAPIs.OutputDebugString("BioControl: LED Active in QueryEndSession");
                            }
                            break;

                        case WM_WTSSESSION_CHANGE:
                            switch (m.WParam.ToInt32())
                            {
                                // The LED is set active on lock only if no suspend came first;
                                // sessionLock is set either way.
                                case WTS_SESSION_LOCK:
                                    if (!(isSuspend))
                                    {
                                        winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_ACTIVE);
                                        NativeAPIs.OutputDebugString("BioControl: Session Lock:, LED Active in BioControl");
                                    }
                                    sessionLock = true;
                                    break;
                                // Unlock resets both flags along with the LED.
                                case WTS_SESSION_UNLOCK:
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_IDLE);
                                    isSuspend = false;
                                    sessionLock = false;
                                    NativeAPIs.OutputDebugString("BioControl:Session Unlock:, LED Idle in BioControl");
                                    break;
                                case WTS_CONSOLE_CONNECT:
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_IDLE);
                                    NativeAPIs.OutputDebugString("BioControl: Session Console Connect:, LED Idle in BioControl");
                                    break;
                                case WTS_CONSOLE_DISCONNECT:
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_IDLE);
                                    NativeAPIs.OutputDebugString("BioControl: Session Console Disconnect:, LED Active in BioControl"); 
                                    break;
                                // Logon sets the LED idle and logoff sets it active, the same
                                // states that unlock and lock use.
                                case WTS_SESSION_LOGON:
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_IDLE);
                                    NativeAPIs.OutputDebugString("BioControl: Session Logon:, LED Idle in BioControl");
                                    break;
                                case WTS_SESSION_LOGOFF:
                                    winbioclasses.Functions.ConfigLED(TouchControl.hSession, winbioclasses.Functions.HP_SENSOR_LED_STATE_ACTIVE);
                                    NativeAPIs.OutputDebugString("BioControl: Session Logoff:, LED Active in BioControl");
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception w)
                {
                    NativeAPIs.OutputDebugString("Exception found:" + w.Message);
                }

                base.WndProc(ref m);
            }
           
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Shared filter that RegisterEventForMessage fills and marshals, and reuses on every
        /// registration.
        /// </summary>
        public static DEV_BRODCAST_DEVICEINTERFACE dbi = new ManageEvents.DEV_BRODCAST_DEVICEINTERFACE();
        public static bool deviceRemoved = false;
        public static bool sessionLock = false;
        public static string GUID_DEVINTERFACE_USB_DEVICE = "A5DCBF10-6539-11D2-901F-00C04FB951ED";

        /// <summary>
        /// Creates the window on first use, then registers it for device notifications; Main calls
        /// this once for each watched message.
        /// </summary>
        public static void WatchMessage(Int32 message)
        {
            EnsureInitialized();
            _window.RegisterEventForMessage(message);
        }

        /// <summary>
        /// Gets the window handle of the hidden window.
        /// </summary>
        public static IntPtr WindowHandle
        {
            // Forces creation first, so the handle is read only after the window thread has run.
            get
            {
                EnsureInitialized();
                return _windowHandle;
            }
        }

        /// <summary>
        /// Registers the application to receive session notification
        /// </summary>
        public static void RegisterForSession()
        {
            // Uses _windowHandle directly without EnsureInitialized, so it must run after
            // WatchMessage or WindowHandle has created the window; Main keeps that order.
            NativeAPIs.WTSRegisterSessionNotification(_windowHandle, NotifyForThisSession);
        }

        /// <summary>
        /// UnRegisters from the Session Notification
        /// </summary>
        public static void UnRegisterForSession()
        {
            // Undoes RegisterForSession for the same handle.
            NativeAPIs.WTSUnRegisterSessionNotification(_windowHandle);
        }


        #endregion

        #region Private Interface

        //make sure message dispatch utility is set up.  This COULD
        //be done in the type initializer but I don't feel like 
        //forcing people to put a call to do this in their initialization methods
        //as well.  Plus then we are doing the work even if no-one uses it
        static void EnsureInitialized()
        {
            // The lock together with the null check makes concurrent first calls create just one
            // window.
            lock (_lock)
            {
                if (_window == null)
                {
                    try
                    {
                        _context = AsyncOperationManager.SynchronizationContext;

                        using (ManualResetEvent mre = new ManualResetEvent(false))
                        {
                            // The Form is created on the new thread so that this thread owns the
                            // handle and Application.Run pumps its messages; the handle is stored
                            // before signalling.
                            Thread t = new Thread(delegate()
                            {
                                _window = new MessageWindow();
                                _windowHandle = _window.Handle;
                                mre.Set();
                                Application.Run();
                            });
                            t.Name = "ManageEvents";
                            // These threads should be background threads,
                            // as they are windows message loops for standard windows,
                            // and if we exit the main GUI thread, we WANT the app 
                            // to shut down.
                            t.IsBackground = true;
                            t.Start();
                            // Blocks until the handle is stored, so callers see a set
                            // _windowHandle as soon as EnsureInitialized returns.
                            mre.WaitOne();
                        }
                    }
                    catch (Exception m)
                    {
                        NativeAPIs.OutputDebugString("Exception caught in BioControl while initialization: " + m.Message);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Entry class holding the session handle and the device count that the message window reads
    /// and writes from its own thread.
    /// </summary>
    class TouchControl
    {
        private static BackgroundWorker m_ThreadWorker = new BackgroundWorker();

        private const int S_OK = 0;
        public const int WM_DEVICE_CHANGE = 0x0219;
        public const int WM_POWERBROADCAST = 0x0218;

        /// <summary>
        /// WinBio session opened in Main and passed to every ConfigLED call, including the calls
        /// from the message window.
        /// </summary>
        public static IntPtr hSession = IntPtr.Zero;
        public static IntPtr hwnd = IntPtr.Zero;
        public static bool logged = false;
        public static bool sameUser = false;
        /// <summary>
        /// Last interface count seen by GetDeviceByName; it is 0 after a removal, which lets the
        /// next arrival set the LED again.
        /// </summary>
        public static uint deviceCount = 0;

        /// <summary>
        /// Runs only when the first argument equals a fixed literal; otherwise the process exits at
        /// once with code 0.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "ytidilav")
            {
                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Installed before any WinBio call, so a crash anywhere after this point writes a
                // dump.
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(bioControlExHandler);
                try
                {
                    WinBioAPIS.WinBioOpenSession(WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT,
                                                 WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM,
                                                 WINBIO_SESSION_FLAGS.WINBIO_FLAG_DEFAULT,    
                                                 IntPtr.Zero,          
                                                 0,                    
                                                 IntPtr.Zero,          
                                                 ref hSession);

                    // The LED is set idle and the present count recorded before notifications are
                    // registered, which gives WndProc its baseline.
                    Functions.ConfigLED(hSession, Functions.HP_SENSOR_LED_STATE_IDLE);
                    deviceCount = ManageEvents.GetDeviceByName();

                    ManageEvents.WatchMessage(WM_DEVICE_CHANGE);
                    ManageEvents.WatchMessage(WM_POWERBROADCAST);
                    ManageEvents.RegisterForSession();

                    // doWork never returns, so the Join below keeps Main blocked while the
                    // background window thread handles events.
                    Thread workerThread = new Thread(new ThreadStart(doWork));

                    Thread currentThread = Thread.CurrentThread;

                    /* Start the worker thread */
                    workerThread.Start();
                    /* Wait for the thread to end */
                    workerThread.Join();

                    /* Close the session */
                    if (hSession != IntPtr.Zero)
                    {
                        WinBioAPIS.WinBioCloseSession(hSession);
                        hSession = IntPtr.Zero;
                    } 
                }
                catch (Exception m)
                {
                    NativeAPIs.OutputDebugString("Exception caught in BioControl: " + m.Message);
                }
            }
            else
            {
                Environment.Exit(0);
            }
            ManageEvents.UnRegisterForSession();

        }

        /// <summary>
        /// Keeps a foreground thread alive; the message window runs on a background thread, so
        /// without this loop the process would end.
        /// </summary>
        private static void doWork()
        {
            while (true)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Handles unhandled exceptions on any thread. It writes a minidump into a fixed subfolder
        /// of the roaming application-data folder, creating the folder if needed, then ends the
        /// process with exit code 1.
        /// </summary>
        private static void bioControlExHandler(object sender, UnhandledExceptionEventArgs e)
        {
            string logPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            logPath = Path.Combine(logPath, "Fabrikam");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            string filepath = Path.Combine(logPath, "BioControl.dat");
            MiniDumpToFile(filepath);

            // End process....
            Environment.Exit(1);
        }

        /// <summary>
        /// Writes a normal minidump of this process. An existing file is opened for append, so
        /// successive crashes add dumps one after another in the same file, and any error is only
        /// logged.
        /// </summary>
        public static void MiniDumpToFile(string fileToDump)
        {
            FileStream fStream = null;
            try
            {
                if (File.Exists(fileToDump) == true)
                {
                    fStream = File.Open(fileToDump, FileMode.Append);
                }
                else
                {
                    fStream = File.Create(fileToDump);
                }
                System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();

                // MINIDUMP_TYPE.MiniDumpNormal = Don’t include any extended data (just the state of process when it crashed). (~ 125K created)
                NativeAPIs.MiniDumpWriteDump(process.Handle, process.Id, fStream.SafeFileHandle.DangerousGetHandle(),
                NativeAPIs.MINIDUMP_TYPE.MiniDumpNormal,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);
                fStream.Close();
            }
            catch(Exception m)
            {
                NativeAPIs.OutputDebugString("Exception caught in BioControl while writing data to a dump file: "+m.Message);
            }
        }   
    }
}
