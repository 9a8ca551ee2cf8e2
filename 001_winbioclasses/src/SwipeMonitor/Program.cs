/*
 * Watches fingerprint sensors for unclaimed identify events through the Windows Biometric
 * Framework and logs on the user each swipe identifies. Main opens a system-pool session,
 * registers EventMonitorCallback, then polls every 10 ms until the callback sets logged or
 * cancelled. It then cancels and closes the session, and calls itself again when the swipe matched
 * the user already logged on or the wait was cancelled. Main and the callback share state only
 * through the static flags and hSession. An unhandled exception writes a minidump to a file under
 * the application data folder and ends the process with exit code 1.
 */
using System;
using winbioclasses;
using winbiowrapper;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;

namespace SwipeMonitor
{
    public static class Program
    {
        public delegate void MonitoringBioEventHandler(BioEventMonitorEventArgs e);
        private static BackgroundWorker m_ThreadWorker = new BackgroundWorker();
        /// <summary>
        /// Session handle shared with EventMonitorCallback, which passes it to
        /// WinBioLogonIdentifiedUser. It is reset to zero after each close, so the cleanup in Main
        /// skips a session that was never opened.
        /// </summary>
        public static IntPtr hSession = IntPtr.Zero;
        public static IntPtr hwnd = IntPtr.Zero;
        /// <summary>
        /// Raised by RaiseEventMonitor with hwnd as the sender, once for each successful unclaimed
        /// identify.
        /// </summary>
        public static event EventHandler<BioEventMonitorEventArgs> MonitorBioEvent;
        /// <summary>
        /// Set by the callback to end Main's wait. sameUser and cancelled then decide whether Main
        /// starts a new pass.
        /// </summary>
        public static bool logged = false;
        public static bool sameUser = false;
        public static bool cancelled = false;
        private const int S_OK = 0x00000000;
        /// <summary>
        /// Kept in a static field so the delegate stays reachable while native code holds its
        /// function pointer; a collected delegate would leave the framework calling freed code.
        /// </summary>
        static WinBioAPIS.WINBIO_EVENT_CALLBACK evtCallback;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // With no arguments, or a first argument other than the expected one, the process
            // exits at once with code 0.
            if (args.Length > 0)
            {
                if (args[0] == "ytidilav")
                {
                    // The flags are reset at the start of each pass because Main recurses. A
                    // logged value left true from the last pass would skip the wait immediately.
                    sameUser = false;
                    logged = false;
                    cancelled = false;
                    evtCallback = new WinBioAPIS.WINBIO_EVENT_CALLBACK(EventMonitorCallback);

                    uint res = 0;

                    AppDomain currentDomain = AppDomain.CurrentDomain;

                    // The handler is removed before it is added, so every recursive pass leaves
                    // just one, and a crash runs it once. It ends the process through
                    // Environment.Exit.
                    currentDomain.UnhandledException -= new UnhandledExceptionEventHandler(swipeMonitorExHandler);
                    currentDomain.UnhandledException += new UnhandledExceptionEventHandler(swipeMonitorExHandler);
                    try
                    {
                        // Opens a fingerprint session on the system pool with default flags. A
                        // null unit array with a count of 0, and no database id, leave the choice
                        // of units and database to the framework.
                        res = WinBioAPIS.WinBioOpenSession(winbiowrapper.Types.WINBIO_BIOMETRIC_TYPE.WINBIO_TYPE_FINGERPRINT, winbiowrapper.Types.WINBIO_POOL_TYPE.WINBIO_POOL_SYSTEM, winbiowrapper.Types.WINBIO_SESSION_FLAGS.WINBIO_FLAG_DEFAULT, IntPtr.Zero, 0, IntPtr.Zero, ref hSession);
                        NativeAPIs.OutputDebugString("Winbio OpenSession return value: " + res.ToString());
                        if (res == S_OK)
                        {
                            // If registration fails, no callback will set logged or cancelled, so
                            // the loop below is skipped and the pass ends.
                            res = WinBioAPIS.WinBioRegisterEventMonitor(hSession, winbiowrapper.Types.WINBIO_EVENT_TYPE.WINBIO_EVENT_FP_UNCLAIMED_IDENTIFY, evtCallback, IntPtr.Zero);

                            // The wait ends when the callback sets logged or cancelled. If
                            // registration failed, res is not S_OK and the loop body never runs.
                            while (res == S_OK && !logged)
                            {
                                if (cancelled)
                                {
                                    break;
                                }
                                Thread.Sleep(10);
                            }
                            // WinBioCancel is called on every path out of the wait, and its result
                            // overwrites res.
                            res = WinBioAPIS.WinBioCancel(hSession);
                            NativeAPIs.OutputDebugString("WinbioCancel has been callled");
                        }

                        //Cleanup
                        if (hSession != IntPtr.Zero)
                        {
                            NativeAPIs.OutputDebugString("Winbio close session");
                            res = WinBioAPIS.WinBioCloseSession(hSession);
                            hSession = IntPtr.Zero;
                        }
                        //If the same user swiped or the wait was cancelled, restart monitoring
                        if (sameUser || cancelled)
                        {
                            // Each restart nests one more Main call on the stack instead of
                            // looping.
                            args[0] = "ytidilav";
                            NativeAPIs.OutputDebugString("Same user swipe");
                            Main(args);
                        }
                        else
                        {
                            NativeAPIs.OutputDebugString("Else block for same user");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures here are only logged. Main then returns and the process ends
                        // normally, so it no longer monitors.
                        NativeAPIs.OutputDebugString("Exception Caught in SwipeMonitor " + ex.Message);
                    }

                }
                else
                    Environment.Exit(0);
            }
            else
                Environment.Exit(0);
        }

        /// <summary>
        /// Called when program crashed.
        /// </summary>
        static void swipeMonitorExHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The dump goes to a fixed file inside a subfolder of the roaming application data
            // folder. The folder is created on first use.
            string AppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppdataPath = Path.Combine(AppdataPath, "Fabrikam");
            if (!Directory.Exists(AppdataPath))
            {
                Directory.CreateDirectory(AppdataPath);
            }
            string FilePath = Path.Combine(AppdataPath, "SwipeMonitor.dat");

            MiniDumpToFile(FilePath);

            // Exit code 1 marks a crash, while the argument check in Main exits with 0.
            Environment.Exit(1);
        }


        public static void MiniDumpToFile(string fileToDump)
        {
            FileStream fs = null;

            try
            {
                // An existing dump file is opened for append rather than overwritten.
                if (File.Exists(fileToDump))
                {
                    fs = File.Open(fileToDump, FileMode.Append);
                }
                else
                {
                    fs = File.Create(fileToDump);
                }

                Process proc = Process.GetCurrentProcess();
                // Writes a normal minidump of this process into the open file, with no exception,
                // user-stream or callback parameters.
                NativeAPIs.MiniDumpWriteDump(proc.Handle,
                                proc.Id,
                                fs.SafeFileHandle.DangerousGetHandle(),
                                NativeAPIs.MINIDUMP_TYPE.MiniDumpNormal,
                                IntPtr.Zero,
                                IntPtr.Zero,
                                IntPtr.Zero);
                fs.Close();
            }
            catch (Exception ex)
            {
                NativeAPIs.OutputDebugString("Exception caught in SwipeMonitor while writing data to a dump file: " + ex.Message);
            }
        }


        /// <summary>
        /// Handles each unclaimed-identify event. It reads the WINBIO_EVENT, updates the flags Main
        /// polls, and finally frees the event memory with WinBioFree on every path, including
        /// failures.
        /// </summary>
        public static void EventMonitorCallback(IntPtr EventCallbackContext, int OperationStatus, IntPtr Event)
        {
            NativeAPIs.OutputDebugString("EventMonitor Callback");
            Types.WINBIO_EVENT evt = new Types.WINBIO_EVENT();

            uint res = 0;
            if (Event != IntPtr.Zero)
            {
                NativeAPIs.OutputDebugString("If event is not intptr zero");
                
                try
                {
                    evt = (Types.WINBIO_EVENT)Marshal.PtrToStructure(Event, typeof(Types.WINBIO_EVENT));

                    // A negative status is a failed HRESULT.
                    if (OperationStatus < 0)
                    {
                        NativeAPIs.OutputDebugString("OperationStatus is failed: " + OperationStatus.ToString());
                        // Only this one failure code sets cancelled, which makes Main restart. Any
                        // other failure leaves every flag unchanged, so Main keeps waiting for the
                        // next swipe.
                        if (OperationStatus == unchecked((int)0x80098004))
                        {
                            //Set flag that the operation was cancelled
                            cancelled = true;
                        }
                    }
                    else
                    {
                        NativeAPIs.OutputDebugString("OpeartionStatus is OK");

                        evt = (Types.WINBIO_EVENT)Marshal.PtrToStructure(Event, typeof(Types.WINBIO_EVENT));
                        // The Identity is built here so its constructor resolves the SID and
                        // account name, and MonitorBioEvent hands it to its handlers.
                        Identity id = new Identity(evt.UnclaimedIdentity.Identity, true, Functions.DetermineFingerposfromSubfactor(evt.UnclaimedIdentity.SubFactor), evt.UnclaimedIdentity.UnitId);
                        // Subscribers are notified before the logon is tried, so they also see
                        // swipes whose logon later fails.
                        RaiseEventMonitor(evt.Type, evt.UnclaimedIdentity.UnitId, evt.UnclaimedIdentity.RejectDetail, (Types.WINBIO_ERRORS)OperationStatus, id, Functions.DetermineFingerposfromSubfactor(evt.UnclaimedIdentity.SubFactor));
                        //If the swipe is successfull logon user, then set the flag
                        res = WinBioAPIS.WinBioLogonIdentifiedUser(hSession);
                        NativeAPIs.OutputDebugString("Logon Identified user called and return value is : " + res);
                        //A return value of 1 means the identified user is the one already logged on
                        if (res == 1)
                            sameUser = true;
                        else
                        {
                            // Any other logon result clears cancelled. With sameUser false, Main
                            // then closes the session and returns without restarting.
                            cancelled = false;
                        }
                        // Set last, so Main ends its wait only once sameUser tells it whether to
                        // restart.
                        logged = true;
                    }

                }
                catch (Exception ex)
                {
                    // A marshalling or Identity failure leaves the flags unchanged, so the wait in
                    // Main continues.
                    NativeAPIs.OutputDebugString("Exception raised in SwipeMonitor EventMonitorCallback: " + ex.Message);
                }
            }
            //If event is null, check whether any sensors are present.
            else
            {
                NativeAPIs.OutputDebugString("Invalid swipe data recieved");
                int numOfSensors;

                // The count is only logged, but NumberofSensors also updates
                // Functions.unitid_global.
                numOfSensors = Functions.NumberofSensors();
                if (numOfSensors == 0)
                {
                    NativeAPIs.OutputDebugString("No sensors found");
                }

            }

            try
            {
                NativeAPIs.OutputDebugString("Clean up in event monitor call back ****");
                //Release unmanaged memory
                if (Event != IntPtr.Zero)
                {
                    WinBioAPIS.WinBioFree(Event);
                    // Clears only the local parameter, because the native memory is already freed.
                    Event = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                NativeAPIs.OutputDebugString("Exception caught in SwipeMonitor release memory: " + ex.Message);
            }
        }



        private static void RaiseEventMonitor(Types.WINBIO_EVENT_TYPE evt, uint uid, Types.WINBIO_REJECT_DETAIL r, Types.WINBIO_ERRORS err, Identity idt, Types.FingerPos fing)
        {
            BioEventMonitorEventArgs e = new BioEventMonitorEventArgs(evt, uid, r, err, idt, fing);
            // With no subscribers nothing is invoked; the args are built anew for the call.
            if (MonitorBioEvent != null)
            {
                MonitorBioEvent((object)hwnd, new BioEventMonitorEventArgs(evt, uid, r, err, idt, fing));
            }
        }
    }
}
