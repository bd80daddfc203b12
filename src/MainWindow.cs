/*
 * Hosts the main window of a Bluetooth utility that starts one helper process per profile (HID,
 * HFP, A2DP) and keeps its own UI, tray icon and per-user registry values in step with what those
 * helpers report. The constructor clears stale per-user settings, checks the profile filter driver
 * and installs it if needed, starts the helpers in a fixed order, and builds the tab list.
 * OnSourceInitialized then hooks WndProc, which receives WM_COPYDATA reports from the helpers and
 * device, power and session-lock notifications from Windows. OnCopyData turns each report into
 * changes of the shared ENABLE flags, the registry and the HomeSettings controls. It also relays
 * lock, sleep and resume events to the helpers one after another through mSerializedEvent. Most
 * dialogs and the toast run on their own STA threads and are closed through caption lookups or
 * shared flags, and most registry reads and writes take thisLock.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Resources;
using System.Diagnostics;

namespace VelbeMex
{

    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// Session-change message and the two wParam codes WndProc reacts to. These messages only
        /// arrive after OnSourceInitialized registers the window with
        /// WTSRegisterSessionNotification.
        /// </summary>
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WTS_SESSION_LOCK = 0x7;
        private const int WTS_SESSION_UNLOCK = 0x8;

        /// <summary>
        /// Power-broadcast message and the two wParam events WndProc acts on. Any other power event
        /// still sets handled to true but changes nothing.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_APMSUSPEND = 0x4;
        private const int PBT_APMRESUMESUSPEND = 0x7;

        /// <summary>
        /// Profile selectors for launchProfileApplication. Any other value leaves FileName empty,
        /// so Process.Start throws and the catch there only logs the empty name.
        /// </summary>
        private const int HID_PROFILE = 1;
        private const int HFP_PROFILE = 2;
        private const int A2DP_PROFILE = 3;

        private const int TIMER_CALLBACK_BTMNG = 1000;
        /// <summary>
        /// Milliseconds between flash_timer ticks during the discoverable phase.
        /// </summary>
        private const int TIMER_CALLBACK_TIMEOUT = 500;
        /// <summary>
        /// Number of flash_timer ticks the discoverable phase lasts: 240 ticks at 500 ms each is
        /// 120 seconds before dispatcherTimer_Tick ends it.
        /// </summary>
        private const int DISCOVERABLE_TIMEOUT = 240;
        /// <summary>
        /// Margin in device pixels taken off the screen size when Change_WindowSize has to shrink
        /// the window to fit.
        /// </summary>
        private const int WindowShortSize = 40;

        /// <summary>
        /// wParam values of WmDevicechange that WndProc tests. Arrival leads to the radio-on path
        /// and remove-complete to the radio-off path.
        /// </summary>
        public const int DbtDevicearrival = 0x8000;
        public const int DbtDeviceremovecomplete = 0x8004;
        public const int WmDevicechange = 0x0219;

        /// <summary>
        /// Device type written into the broadcast filter so RegisterDeviceNotification reports
        /// device-interface events for the class GUID below.
        /// </summary>
        private const int DbtDevtypDeviceinterface = 5;
        /// <summary>
        /// Interface class registered for device notifications. Removal events are acted on only
        /// when their ClassGuid equals this value.
        /// </summary>
        private static Guid GuidDevinterfaceL2CAPProfileDriverDevice = (new Guid("A917B940-8D50-41A4-AAED-F99AF3EC4139"));

        /// <summary>
        /// Set by SystemEvents_SessionEnding and read by window_Closing. When either flag is set,
        /// closing skips the confirmation dialog and quits directly.
        /// </summary>
        private static bool isSystemShutdowning = false;
        private static bool isSystemSignOut = false;

        /// <summary>
        /// Cleared whenever the HFP helper reports that a call ended or was accepted.
        /// </summary>
        public static bool isCallendorCallaccept = false;
        /// <summary>
        /// Set when the A2DP enable finishes while the registry marks A2DP connected. The next HID
        /// connect or disconnect report consumes it to send A2DP one UI_CONNECT.
        /// </summary>
        private bool a2dpEnableDone = false;
        /// <summary>
        /// Holds UNLOCK_BT, RESUME_BT or 0. It is set when unlock or resume is sent first to a
        /// single helper. The connect or disconnect report from that helper then passes the event
        /// on to the others and, in some branches, sets it back to 0.
        /// </summary>
        private int mSerializedEvent = 0;

        /// <summary>
        /// Polled by the wait loop in CreateToastNofity. Setting it to true from any thread ends
        /// that loop and hides the toast.
        /// </summary>
        private static bool dismisstoast = false;
        /// <summary>
        /// True between a session lock and the next unlock. A resume that arrives while locked
        /// sends RESUME_BT to all helpers at once instead of one after another.
        /// </summary>
        private bool mLockStatus = false;
        /// <summary>
        /// Counts flash_timer ticks since the last reset. It is static so the static
        /// isTimeouthappened can read it without an instance.
        /// </summary>
        private static int mDiscoverableTimerCounter = 0;

        /// <summary>
        /// When true, window_Closing skips its whole confirm-or-quit branch and lets the close go
        /// ahead.
        /// </summary>
        public static bool isExitApp = false;
        public static bool runInBackground = false;

        // HID app related stuff
        public static NotifyIcon tray_icon;
        /// <summary>
        /// Tray menu items built by InitializeTrayNotification, each wired to a click handler on
        /// this window.
        /// </summary>
        private System.Windows.Forms.ContextMenu tray_context_menu;
        private System.Windows.Forms.MenuItem menu_open;
        private System.Windows.Forms.MenuItem menu_about;
        private System.Windows.Forms.MenuItem menu_exit;
        private System.Windows.Forms.MenuItem menu_help;
        /// <summary>
        /// Each dialog runs on its own STA thread. The fields keep those threads so they can be
        /// tested with IsAlive or aborted before a replacement starts.
        /// </summary>
        private System.Threading.Thread mRouteInputDlgThread = null;
        private System.Threading.Thread aboutDlgThread = null;
        private System.Threading.Thread Incmg = null;
        private System.Threading.Thread IncmgRec = null;
        private System.Threading.Thread InNotificationDlg = null;
        private System.Threading.Thread hidConnectedThread = null;
        private System.Threading.Thread mPinTaskbarThread = null;
        /// <summary>
        /// Filled by CreateToastNofity on the toast thread and used there to hide the toast when
        /// the wait loop ends.
        /// </summary>
        private Windows.UI.Notifications.ToastNotification toast = null;
        private Windows.UI.Notifications.ToastNotifier toastNotifier = null;

        /// <summary>
        /// Reset to the localized unknown text at start-up, on every incoming-number report and
        /// when a call ends.
        /// </summary>
        public static string Phone_no = null;
        /// <summary>
        /// Assigned on the Incmg and IncmgRec threads once they run. Other code therefore tests for
        /// null and closes them only by setting _hideRequest, never through calls across threads.
        /// </summary>
        IncomingDialog incmgDlg;
        IncommingDialogReceived incmgDlgRec;

        /// <summary>
        /// Drives the discoverable phase. initialize_timer replaces this instance, so every restart
        /// in this class goes Stop, reset the counter, initialize, Start.
        /// </summary>
        private DispatcherTimer flash_timer = new DispatcherTimer();
        private DispatcherTimer btMng_timer = new DispatcherTimer();

        /// <summary>
        /// Flipped on every tick of the discoverable phase. update_connection_status_text therefore
        /// receives an alternating value, tick after tick.
        /// </summary>
        private bool mShowDiscoverable = true;
        /// <summary>
        /// Set by the reset-button report and cleared by any profile-connected handler. While it is
        /// set, a profile disconnect disables that profile's toggle and may forget the stored
        /// pairing, instead of showing a plain disconnected state.
        /// </summary>
        private bool ResetViews = false;
        /// <summary>
        /// Updated through the Set...ConnectionStatus helpers on each connect and disconnect
        /// report.
        /// </summary>
        public bool hfpConnectionStatus = false;
        public bool hidConnectionStatus = false;
        public bool a2dpConnectionStatus = false;
        /// <summary>
        /// Addresses last reported for each profile. deviceConnectionAddress is the stored pairing
        /// address that CheckAndStorePairedDeviceAddress returns, and a profile's connect report is
        /// accepted only when that profile's address equals it.
        /// </summary>
        public string a2dpConnectionAddress = null;
        public string hfpConnectionAddress = null;
        public string hidConnectionAddress = null;
        public string deviceConnectionAddress = null;

        //sync all registry writes etc

        private Object thisLock = new Object();


        //Determines whether Bluetooth radio is On or Off

        private bool btStatus = false;
        /// <summary>
        /// Source of all localized strings. The constructor creates it before the first method that
        /// reads text, so later steps must stay after it.
        /// </summary>
        private ResourceManager rm;
        /// <summary>
        /// Handle returned when the window registers for device-interface notifications.
        /// </summary>
        private static IntPtr notificationHandle;
        /// <summary>
        /// Worked out in the constructor and read once in MainWindow_Loaded, after the window has a
        /// handle.
        /// </summary>
        private bool m_bIsShowPinTaskbarDialog = false;

        //dpi factor

        private double dDpi = 1f;

        //3rd Party Method Imports

        [DllImport("User32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool IsWindowVisible(IntPtr windowHandle);

        /// <summary>
        /// Lets ShowRouteInputDialogThread pick desktop-only display when this window is not in
        /// front.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern int GetKeyboardType(int nTypeFlag);

        /// <summary>
        /// window_Closing uses this to find the No button of an open pin prompt.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetDlgItem(IntPtr hWnd, int nIDDlgItem);

        /// <summary>
        /// Takes window handles as int; the callers pass values obtained from
        /// MessageHelper.getWindowId.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Read by SetKeyboardTypeVar to pick the keyboard-layout flags.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLangID();

        /// <summary>
        /// Returns an invalid find handle when no radio is found. Callers use only the handle's
        /// validity and dispose the radio handle straight away.
        /// </summary>
        [DllImport("Irprops.cpl")]
        static extern SafeBluetoothRadioFindHandle BluetoothFindFirstRadio([MarshalAs(UnmanagedType.LPStruct)] BluetoothFindRadioParams pbtfrp, out SafeFileHandle phRadio);

        [DllImport("Irprops.cpl")]
        static extern uint BluetoothGetRadioInfo(SafeFileHandle hRadio, ref BluetoothRadioInfo pRadioInfo);

        /// <summary>
        /// A Flags value of 0 makes hRecipient a window handle, so the events arrive as
        /// WmDevicechange messages in WndProc.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, int dwFlags);
        /// <summary>
        /// Asks for session events of the current session only.
        /// </summary>
        private const int NOTIFY_FOR_THIS_SESSION = 0;

        //Filter Driver Installer methods

        [DllImport("ValroBexFilterDrvUtil.dll")]
        private static extern int GetFilterFileStatus();

        /// <summary>
        /// These native status calls return plain numbers. HandleProfileFilterDriverUpdate and
        /// GetArgumentsForProfileFilterDrvInstall compare them directly, and those methods show
        /// what each value leads to.
        /// </summary>
        [DllImport("ValroBexFilterDrvUtil.dll")]
        private static extern int GetFilterDriverRegStatus();

        [DllImport("ValroBexFilterDrvUtil.dll")]
        private static extern int Is64BitProcess();

        [DllImport("ValroBexFilterDrvUtil.dll")]
        private static extern int IsBluetoothConnectable();

        /// <summary>
        /// Its result selects the profile switch passed to the installer in
        /// GetArgumentsForProfileFilterDrvInstall.
        /// </summary>
        [DllImport("ValroBexFilterDrvUtil.dll")]
        private static extern int GetProfileDriverState();

        /// <summary>
        /// Paired with FreeLibrary so shell32 stays loaded only while UpdatePinUnpinString reads
        /// its strings.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string dllName);
        
        [DllImport("kernel32", SetLastError=true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Copies at most nBufferMax characters, terminator included. The callers pass the
        /// StringBuilder capacity, 260, so longer resource texts are cut off.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int LoadString(
            IntPtr hInstance, //handle to the instance that contains the string resource
            uint uID, //string resource identifier
            System.Text.StringBuilder lpBuffer, //pointer to the buffer to receive the string 
            int nBufferMax //maximum number of characters to be copied into the buffer
        );

        /// <summary>
        /// Takes an application name and a message. LogDataToPCHM calls it for launch events and
        /// for each profile going on or off.
        /// </summary>
        [DllImport("PCHMAppComDT.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        static extern int OutPutView([MarshalAs(UnmanagedType.LPWStr)] string lpstrAppName,
                                      [MarshalAs(UnmanagedType.LPWStr)] string lpstrView);

        //List of Tab Items

        private Collection<TabItemInfo> list { get; set; }


        /// <summary>
        /// Builds a device-interface broadcast filter for the L2CAP class GUID in unmanaged memory
        /// and registers the window for its arrival and removal events. The structure's Size field
        /// is filled from Marshal.SizeOf, so the filter reports its own marshaled length. The
        /// handle that comes back is kept in the static notificationHandle.
        /// </summary>
        public static void RegisterBluetoothDeviceNotification(IntPtr windowHandle)
        {

            DevBroadcastDeviceinterface devBroadcastDeviceInterface = new DevBroadcastDeviceinterface();
            IntPtr devBroadcastDeviceInterfaceBuffer = IntPtr.Zero;
            int Size = 0;
            Size = Marshal.SizeOf(devBroadcastDeviceInterface);
            devBroadcastDeviceInterface.Size = Size;
            devBroadcastDeviceInterface.DeviceType = DbtDevtypDeviceinterface;
            devBroadcastDeviceInterface.Reserved = 0;

            // Insert the Services GUID
            devBroadcastDeviceInterface.ClassGuid = GuidDevinterfaceL2CAPProfileDriverDevice;


            // The filter is copied into unmanaged memory because RegisterDeviceNotification takes
            // a pointer to it rather than a managed structure.
            devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(Size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
        }

        ///<summary>
        ///Set Bluetooth Service Status
        ///</summary>

        public void setBtStatus(bool btSts)
        {
            btStatus = btSts;
        }

        ///<summary>
        ///Get Bluetooth Service Status
        ///</summary>

        public bool GetBtStatus()
        {
            return btStatus;
        }

        /// <summary>
        /// Copies the shell's localized pin and unpin menu texts into the per-user settings key;
        /// PinToTaskbar calls it just before starting its script. If shell32 cannot be loaded, the
        /// method returns without writing anything. The registry write takes thisLock, and the
        /// library is freed after the lock is released.
        /// </summary>
        private void UpdatePinUnpinString()
        {
            IntPtr handle = LoadLibrary(@"c:\\Windows\\System32\\shell32.dll");
            if (IntPtr.Zero == handle)
                return;

            // string table ID for "Pin to taskbar" = 5386
            // string table ID for "Unpin from taskbar" = 5387
            System.Text.StringBuilder pinText = new System.Text.StringBuilder(260);
            System.Text.StringBuilder unpinText = new System.Text.StringBuilder(260);
            LoadString(handle, 5386, pinText, pinText.Capacity);
            LoadString(handle, 5387, unpinText, unpinText.Capacity);
            lock (thisLock)
            {
                try
                {
                    string registry = "SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0\\TruConnect";
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registry, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        // With RegistryValueKind.String, SetValue stores the text of the
                        // StringBuilder, meaning whatever LoadString copied into it.
                        key.SetValue("PinToTaskbar", pinText, Microsoft.Win32.RegistryValueKind.String);
                        key.SetValue("UnpinFromTaskbar", unpinText, Microsoft.Win32.RegistryValueKind.String);
                        key.Close();
                    }
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "UpdatePinUnpinString");
                }
            }
            FreeLibrary(handle);
        }

        /// <summary>
        /// Compares the install time stored under the machine key with the copy kept in the
        /// per-user stack key. When the per-user copy is smaller, it deletes the per-user settings
        /// subtree and writes the current time as the new per-user stamp. Example: the machine key
        /// holds 5 and the per-user value is missing (read as 0). Since 0 &lt; 5, the settings are
        /// cleared and the per-user value becomes DateTime.Now.Ticks, which is larger on later
        /// starts unless the machine value is rewritten higher.
        /// </summary>
        private void UpdateCurrentUserRegistrySettings()
        {
            Int64 installedDateTimeLocalMachine = 0;
            Int64 installedDateTimeCurrentMachine = 0;
            Microsoft.Win32.RegistryKey localMachineKey;

            lock (thisLock)
            {
                try
                {
                    //Check for the Installed date and Time

                    localMachineKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Solvimex\\BluetoothLink");
                    if (localMachineKey != null)
                    {
                        // If the value is missing, the default 0 comes back as a boxed int and the
                        // Int64 cast throws; a DWORD stored there throws the same way. The catch
                        // logs it, the machine stamp stays 0, and 0 can never exceed the per-user
                        // value, so no reset follows.
                        installedDateTimeLocalMachine = (Int64)localMachineKey.GetValue("InstalledDateTime", 0);
                        localMachineKey.Close();
                    }
                }
                catch (Exception e1)
                {
                    FileLogger.WriteTraceInfo(4, e1.Message, "UpdateCurrentUserRegistrySettings");
                }

                try
                {
                    localMachineKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0");
                    if (localMachineKey != null)
                    {
                        // The default passed here is the Int64 already held in the variable, so a
                        // missing value unboxes cleanly to 0 instead of throwing.
                        installedDateTimeCurrentMachine = (Int64)localMachineKey.GetValue("InstalledDateTime", installedDateTimeCurrentMachine);
                        localMachineKey.Close();
                    }
                }
                catch (Exception e2)
                {
                    FileLogger.WriteTraceInfo(4, e2.Message, "UpdateCurrentUserRegistrySettings");
                }
                //Perform the reset when the  mounted HDD is used in the new PC with an HDD

                if (installedDateTimeCurrentMachine < installedDateTimeLocalMachine)
                {

                    //Using the registry key resetting the register value

                    try
                    {
                        // With throwOnMissingSubKey false, a subtree that is already gone is not
                        // an error and the new stamp is still written.
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0\\TruConnect", false);
                    }
                    catch (Exception e4)
                    {
                        FileLogger.WriteTraceInfo(4, e4.Message, "UpdateCurrentUserRegistrySettings");
                    }

                    //Mark current installed Date and Time


                    try
                    {
                        // The current local time in ticks becomes the per-user stamp that later
                        // starts compare with the machine stamp.
                        localMachineKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (localMachineKey != null)
                        {
                            var INSTALLATION_TIME = DateTime.Now;
                            Int64 Ticks = INSTALLATION_TIME.Ticks;
                            localMachineKey.SetValue("InstalledDateTime", Ticks, Microsoft.Win32.RegistryValueKind.QWord);
                            localMachineKey.Close();
                        }
                    }
                    catch (Exception e3)
                    {
                        FileLogger.WriteTraceInfo(4, e3.Message, "UpdateCurrentUserRegistrySettings");
                    }
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order. The per-user reset comes before any setting is read, and
        /// XAML loads before any control is touched. Keyboard flags are set before
        /// InitUtilityMainWindow sends them to HID. The resource manager exists before any
        /// localized text is read, and the driver check and helper launches come before the UI
        /// sends the helpers anything.
        /// </summary>
        public MainWindow()
        {
            UpdateCurrentUserRegistrySettings();
            InitializeComponent();
            // Must stay before InitUtilityMainWindow, which passes the flags set here on to the
            // HID helper.
            SetKeyboardTypeVar();
            AddHandler(System.Windows.FrameworkElement.LoadedEvent, new System.Windows.RoutedEventHandler(MainWindow_Loaded));
            // Re-fits and re-centres the window whenever the display configuration changes.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            rm = new System.Resources.ResourceManager("VelbeMex.Properties.Resources", Assembly.GetExecutingAssembly());
            Title = rm.GetString("IDS_TRUCONNECT_APP_NAME");

            // NOTE: ORDER OF EXECUTION IS VERY IMP DURING A2DP HID CONNECTED EVENT RX..,
            // DONT CHANGE THE APP LAUNCH ORDER ..
            // MUST BE DONE WITH SEQUENCE IN BELOW SEQ 
            HandleProfileFilterDriverUpdate();
            // Each launch blocks in WaitForInputIdle until that helper is idle, so the helpers
            // come up strictly one after another in the order shown.
            launchProfileApplication(HFP_PROFILE);
            launchProfileApplication(A2DP_PROFILE);
            launchProfileApplication(HID_PROFILE);

            // Adds one list entry per tab item, in the order create() returns them.
            // listbox_SelectionChanged maps a selected index back into this same list, so the two
            // must stay in step.
            TabItemsCreator itemsCreator = new TabItemsCreator();
            list = itemsCreator.create();
            foreach (TabItemInfo info in list)
            {
                ListBoxItem item = new ListBoxItem();
                item.Content = info.Text;
                listbox.Items.Add(item);
            }

            // Puts the shared ENABLE flags and the HomeSettings controls into their starting state
            // before the tray icon is created.
            InitUtilityMainWindow();
            Phone_no = rm.GetString("IDS_UNKNOWN");
            InitializeTrayNotification();
            MetroUINotificationToast NotifApplication = new MetroUINotificationToast();
            NotifApplication.TryCreateShortcut(Assembly.GetEntryAssembly().Location);
            // Only evaluated here; the prompt itself is started from MainWindow_Loaded.
            m_bIsShowPinTaskbarDialog = isShowPinTaskbarDialog();

            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
        }

        /// <summary>
        /// Passes msg to the native OutPutView call under a fixed application name. Any failure,
        /// including a missing native library, is only logged, so logging can never stop the
        /// caller.
        /// </summary>
        public void LogDataToPCHM(string msg)
        {
            try
            {
                int iRetVal = OutPutView("Bluetooth Link", msg);
                FileLogger.WriteTraceInfo(4, "GetUtilityLaunchedRegistry=0, ret = " + iRetVal, "LogDataToPCHM");
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "LogDataToPCHM");
            }
        }

        /// <summary>
        /// The pin prompt is shown only when the do-not-show choice is not stored and no known
        /// pinned shortcut exists.
        /// </summary>
        private bool isShowPinTaskbarDialog()
        {
            if (isPinTaskbarDontShowChecked())
            {
                return false;
            }
            if (isPinnedToTaskbar())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks in the current user's pinned-taskbar folder for a shortcut under any of three file
        /// names; finding any one of them counts as pinned.
        /// </summary>
        private bool isPinnedToTaskbar()
        {
            string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string TaskBarPath = folderPath + @"\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar";

            string filePath = TaskBarPath + @"\Bluetooth(R) Link.lnk";  // ENGLISH
            if (File.Exists(filePath))
                return true;


            filePath = TaskBarPath + @"\Bluetooth(R) リンク.lnk";  // JAPANESE
            if (File.Exists(filePath))
                return true;

            filePath = TaskBarPath + @"\ObdeVo.lnk";     // PDA
            if (File.Exists(filePath))
                return true;

            return false;
        }

        /// <summary>
        /// Returns true only when DONT_SHOW_PIN_ICON is exactly 1. CreateSubKey creates the key if
        /// it is missing. A missing value makes GetValue return null, so the int cast throws, the
        /// catch logs it and the result stays false.
        /// </summary>
        private bool isPinTaskbarDontShowChecked()
        {
            bool retVal = false;
            lock (thisLock)
            {
                Microsoft.Win32.RegistryKey key;
                string registry = "SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0\\TruConnect";

                FileLogger.WriteTraceInfo(4, "isPinTaskbarDontShowChecked", "isPinTaskbarDontShowChecked");
                try
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registry, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        int dont_show_pin_icon = (int)key.GetValue("DONT_SHOW_PIN_ICON");
                        if (1 == dont_show_pin_icon)
                            retVal = true;

                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "isPinTaskbarDontShowChecked");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "isPinTaskbarDontShowChecked");
                }
            }
            return retVal;
        }

        private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting the index raises listbox_SelectionChanged, which fills the right pane with
            // the first tab's content.
            listbox.SelectedIndex = 0;

            // The DPI scale is only available once the window has a presentation source, so sizing
            // waits until Loaded.
            Init_WindowSize();
            LogDataToPCHM("BLUETOOTH Link is launched");

            if (m_bIsShowPinTaskbarDialog)
                show_PinToTaskbarDlg();

            // Writes UTILITY_LAUNCHED = 1 into the per-user settings key once the window has
            // loaded.
            SetUtilityLaunchedRegistry(1);
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Change_WindowSize();
        }

        private void Init_WindowSize()
        {
            System.Windows.Media.Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // M11 is the horizontal device scale, for example 1.5 at 144 DPI, and
            // Change_WindowSize applies this one factor to height as well.
            dDpi = m.M11;

            Change_WindowSize();
        }

        /// <summary>
        /// Fits the window to the primary screen while keeping its MaxWidth to MaxHeight ratio,
        /// then centres it. Screen bounds are in device pixels while window sizes are in
        /// device-independent units, hence the dDpi factors.
        /// </summary>
        private void Change_WindowSize()
        {
            bool retflag = false;
            int ScreenWidth, ScreenHeight;

            System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            ScreenWidth = r.Width;
            ScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            //Verify width
            if (MaxWidth * dDpi > ScreenWidth)
            {
                // Example: dDpi 1.5, MaxWidth 800, MaxHeight 600, screen width 1024. Since 1200
                // exceeds 1024, Width = (1024 - 40) / 1.5 = 656 and Height = 600 × 656 / 800 =
                // 492, keeping the 4:3 ratio. retflag then skips the height check.
                this.Width = (ScreenWidth - WindowShortSize) / dDpi;
                this.Height = MaxHeight * (this.Width / MaxWidth);
                retflag = true;
            }
            else
            {
                this.Width = MaxWidth;
            }
            //Verify Height
            if (!retflag)
            {
                // Reached only when the width fits. Example: screen height 768 at dDpi 1.5 gives
                // 900 > 768, so Height = (768 - 40) / 1.5 ≈ 485.3 and Width = 800 × 485.3 / 600 ≈
                // 647.1.
                if (MaxHeight * dDpi > ScreenHeight)
                {
                    this.Height = (ScreenHeight - WindowShortSize) / dDpi;
                    this.Width = MaxWidth * (this.Height / MaxHeight);
                }
                else
                {
                    this.Height = MaxHeight;
                }
            }
            // Centres the window in device-independent units. Example: a 1280 × 1024 screen at
            // dDpi 1.5 with an 800 × 600 window gives Left = (853.3 - 800) / 2 ≈ 26.7 and Top =
            // (682.7 - 600) / 2 ≈ 41.3.
            this.Left = ((ScreenWidth / dDpi) - this.Width) / 2;
            this.Top = ((ScreenHeight / dDpi) - this.Height) / 2;
        }

        /// <summary>
        /// Static handler that records the kind of session end in static flags for window_Closing.
        /// Environment.HasShutdownStarted decides between the two, so any session end seen while it
        /// is false is counted as a sign-out.
        /// </summary>
        static void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            FileLogger.WriteTraceInfo(1, e.Reason.ToString(), "SystemEvents_SessionEnding");
            if (Environment.HasShutdownStarted)
            {
                isSystemShutdowning = true;
                FileLogger.WriteTraceInfo(4, "SystemShutdowning", "SystemEvents_SessionEnding");
            }
            else
            {
                isSystemSignOut = true;
                FileLogger.WriteTraceInfo(4, "SystemSignOut", "SystemEvents_SessionEnding");
            }
        }
        private void killHidApplication()
        {
            try
            {
                // Kills every process with this name. An exception from any process ends the loop
                // early and is logged.
                Process[] process = Process.GetProcessesByName("ValroBex_HIDDevUtility");
                foreach (Process proc in process)
                {
                    proc.Kill();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(1, e.ToString(), "killHidApplication");
            }
        }
        private void killHfpApplication()
        {
            try
            {
                // Same pattern as killHidApplication, with a log entry for each helper killed.
                Process[] process = Process.GetProcessesByName("ValroBex_HFPDevUtility");
                foreach (Process proc in process)
                {
                    proc.Kill();
                    FileLogger.WriteTraceInfo(1, "HFP Killed", "killHfpApplication");
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(1, e.ToString(), "killHfpApplication");
            }
        }
        private void killA2dpApplication()
        {
            try
            {
                // Same pattern as killHidApplication for the A2DP helper.
                Process[] process = Process.GetProcessesByName("ValroBex_A2DPDevUtility");
                foreach (Process proc in process)
                {
                    proc.Kill();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(1, e.ToString(), "killA2dpApplication");
            }
        }

        /// <summary>
        /// Starts one helper by bare file name with no window, then waits until its message loop is
        /// idle. Any start failure is caught and logged with the file name, including a profile
        /// value that matches no case and leaves FileName empty, so a missing helper does not stop
        /// the constructor.
        /// </summary>
        public static void launchProfileApplication(int profile)
        {
            ProcessStartInfo profileProcessInfo = new ProcessStartInfo();
            profileProcessInfo.CreateNoWindow = true;
            profileProcessInfo.UseShellExecute = false;
            profileProcessInfo.WindowStyle = ProcessWindowStyle.Normal;
            try
            {
                switch (profile)
                {
                    case HID_PROFILE:
                        profileProcessInfo.FileName = "ValroBex_HIDDevUtility.exe";
                        break;
                    case HFP_PROFILE:
                        profileProcessInfo.FileName = "ValroBex_HFPDevUtility.exe";
                        break;
                    case A2DP_PROFILE:
                        profileProcessInfo.FileName = "ValroBex_A2DPDevUtility.exe";
                        break;
                }
                Process openProcess = Process.Start(profileProcessInfo);
                // WaitForInputIdle throws when the started process has no message loop; that also
                // lands in the catch, after the helper has already started.
                openProcess.WaitForInputIdle();
                FileLogger.WriteTraceInfo(4, "Process started..!!", "launchProfileApplication");
                // Close only releases this handle; the helper keeps running.
                openProcess.Close();
            }
            catch
            {
                FileLogger.WriteTraceInfo(4, "catch " + profileProcessInfo.FileName, "launchProfileApplication");
            }
        }

        /// <summary>
        /// Builds the tray context menu with open, help, about and exit, in that order, and a new
        /// static tray icon that starts with the off image. WndProc disposes the old icon and calls
        /// this again when the radio comes back, so each call produces a complete new icon and
        /// menu.
        /// </summary>
        private void InitializeTrayNotification()
        {
            this.tray_context_menu = new System.Windows.Forms.ContextMenu();

            this.menu_open = new System.Windows.Forms.MenuItem();
            this.menu_open.Text = this.rm.GetString("IDS_MENU_OPEN_TRUCONNECT");
            this.menu_open.Click += new System.EventHandler(this.menu_open_Click);
            this.tray_context_menu.MenuItems.Add(this.menu_open);


            this.menu_help = new System.Windows.Forms.MenuItem();
            this.menu_help.Text = this.rm.GetString("IDS_HELP");
            this.menu_help.Click += new EventHandler(this.menu_help_Click);
            this.tray_context_menu.MenuItems.Add(this.menu_help);

            this.menu_about = new System.Windows.Forms.MenuItem();
            this.menu_about.Text = this.rm.GetString("IDS_ABOUT");
            this.menu_about.Click += new System.EventHandler(this.menu_about_Click);
            this.tray_context_menu.MenuItems.Add(this.menu_about);

            this.menu_exit = new System.Windows.Forms.MenuItem();
            this.menu_exit.Text = this.rm.GetString("IDS_MENU_EXIT_TRUCONNECT");
            this.menu_exit.Click += new System.EventHandler(this.menu_exit_Click);
            this.tray_context_menu.MenuItems.Add(this.menu_exit);

            MainWindow.tray_icon = new NotifyIcon();
            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Img/WinBT_OFF.ico")).Stream;
            MainWindow.tray_icon.Icon = new System.Drawing.Icon(iconStream);
            MainWindow.tray_icon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tray_icon_MouseDoubleClick);
            MainWindow.tray_icon.Text = this.rm.GetString("IDS_TRUCONNECT_APP_NAME");
            MainWindow.tray_icon.ContextMenu = this.tray_context_menu;
            MainWindow.tray_icon.Visible = true;
        }

        private void menu_open_Click(Object sender, EventArgs e)
        {
            if (this.IsVisible)
            {
                //Window O/w: Workaround to bring the window to front (!BringWindowToTop())
                this.WindowState = System.Windows.WindowState.Minimized;
                this.WindowState = System.Windows.WindowState.Normal;
            }

            // Show after the minimize-restore toggle also brings back a window that was hidden to
            // the tray.
            Show();
        }

        /// <summary>
        /// Runs on aboutDlgThread. The message box blocks this thread until the user closes it; the
        /// about dialog never blocks the window's own thread.
        /// </summary>
        private void showAboutDlg()
        {
            string msg = rm.GetString("IDS_TRUCONNECT_APP_NAME") + "\n" +
                                                      rm.GetString("IDS_ABOUT_VERSION") + rm.GetString("IDS_ABOUT_VERSION_VALUE") + "\n" +
                                                      rm.GetString("IDS_ABOUT_COPYRIGHT")+ "\n" +
                                                      rm.GetString("IDS_ABOUT_RESERVED");
            string cap = rm.GetString("IDS_VERSION_INF_DLG");
            MessageBoxButtons btn = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.None;

            // 0x40000 = MB_TOPMOST
            System.Windows.Forms.MessageBox.Show(msg, cap, btn, icon, MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions)0x40000);

            //Abort Thread
            if (aboutDlgThread != null)
            {
                aboutDlgThread.Abort();
                aboutDlgThread = null;
            }
        }
        private void AboutDialogPopup()
        {
            // Only one about box at a time: a new thread starts only when none exists yet or the
            // last one has finished.
            if (aboutDlgThread == null || !aboutDlgThread.IsAlive)
            {
                aboutDlgThread = new System.Threading.Thread(new System.Threading.ThreadStart(showAboutDlg));
                // Dialog threads use STA, the apartment WinForms and WPF UI elements expect.
                aboutDlgThread.SetApartmentState(System.Threading.ApartmentState.STA);
                aboutDlgThread.Start();
            }
        }
        private void menu_about_Click(Object sender, EventArgs e)
        {
            AboutDialogPopup();
        }
        ///<summary>
        ///Exit from the Task bar based on right click
        ///</summary>
        private void menu_exit_Click(Object sender, EventArgs e)
        {
            // If window_Closing later cancels the close, its cancel branch makes the icon visible
            // again.
            MainWindow.tray_icon.Visible = false;

            //KILL about dialog box of this main process
            if (aboutDlgThread != null)
            {
                aboutDlgThread.Abort();
                aboutDlgThread = null;
            }

            MessageHelper m1 = new MessageHelper();
            // The about box is looked up by its localized caption through MessageHelper; a nonzero
            // result is treated as a window to close.
            int abouthWnd = m1.getWindowId(null, rm.GetString("IDS_VERSION_INF_DLG"));
            if (abouthWnd != 0)
            {
                // SendMessage waits until the target window's thread has processed message 0x0010.
                SendMessage(abouthWnd, 0x0010, 0x0, 0x0);
            }

            //Send message to incoming call dialog close
            if (Incmg != null)
            {
                if (Incmg.IsAlive && (incmgDlg != null))
                {
                    // Only a flag is set on the dialog, which lives on the Incmg thread; no method
                    // is called on it from here.
                    incmgDlg._hideRequest = true;
                }
            }

            //Send message to incoming receive dialog close
            if (IncmgRec != null)
            {
                if (IncmgRec.IsAlive && (incmgDlgRec != null))
                {
                    incmgDlgRec._hideRequest = true;
                }
            }

            //Make Connection States to FALSE
            UpdateHFPStatusToRegistry(false);

            // Close raises window_Closing, which may ask the user and cancel the close or shut the
            // application down.
            try
            {
                //close this main thread
                this.Close();
            }
            catch (Exception ee)
            {
                FileLogger.WriteTraceInfo(4, ee.ToString(), "menu_exit_Click");
            }

        }

        ///<summary>
        ///Launch Help
        ///</summary>
        private void menu_help_Click(Object sender, EventArgs e)
        {
            ValroBexUtils.LaunchHelp();
        }


        ///<summary>
        ///Launch the Application again when User clicks Bluetooth Icon after closing to the tray bar
        ///</summary>
        private void tray_icon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Exceptions here, such as showing a window that is already closing, are only
                // logged.
                if (this.IsVisible)
                {
                    this.WindowState = System.Windows.WindowState.Minimized;
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                Show();
            }
            catch (Exception ee)
            {
                FileLogger.WriteTraceInfo(4, ee.ToString(), "tray_icon_MouseDoubleClick");
            }
        }

        /// <summary>
        /// Each 500 ms tick advances the counter. On ticks 1 to 240 the status is told discovery is
        /// still active and mShowDiscoverable flips. On tick 241 the status is told discovery is
        /// over, remove_profiles_on_timeout runs and the timer stops. The counter stays at 241, so
        /// isTimeouthappened reports true until reset_discoverable_timer runs.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            mDiscoverableTimerCounter++;

            // The first argument uses the counter after this tick's increment; the second is the
            // flag's value before this tick flips it.
            getHomeSettingInstance().update_connection_status_text((mDiscoverableTimerCounter <= DISCOVERABLE_TIMEOUT), mShowDiscoverable);
            if (mDiscoverableTimerCounter <= DISCOVERABLE_TIMEOUT)
            {
                if (mShowDiscoverable == true)
                    mShowDiscoverable = false;
                else
                    mShowDiscoverable = true;
            }
            else
            {
                getHomeSettingInstance().remove_profiles_on_timeout();
                flash_timer.Stop();
            }

        }

        /// <summary>
        /// Static, so it can be read without an instance. It is false after any reset and true from
        /// the 241st tick onward.
        /// </summary>
        public static bool isTimeouthappened()
        {
            if (mDiscoverableTimerCounter > DISCOVERABLE_TIMEOUT)
                return true;
            else
                return false;
        }
        private void reset_discoverable_timer()
        {
            mDiscoverableTimerCounter = 0;
        }

        private void initialize_timer()
        {
            // Replaces flash_timer with a new, stopped timer. The previous instance is not stopped
            // here, and every caller in this file stops it first.
            flash_timer = new DispatcherTimer();
            flash_timer.Tick += new EventHandler(dispatcherTimer_Tick);
            flash_timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_CALLBACK_TIMEOUT);
        }

        private void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as System.Windows.Controls.ListBox).SelectedIndex;
            // -1 occurs when the selection is cleared; the right pane then keeps its previous
            // content.
            if (index == -1)
            {
                return;
            }

            rightPane.Children.Clear();
            TabItemType type = new TabItemType();
            rightPane.Children.Add((UIElement)type.createRightPane(list[index].Type));
        }

        /// <summary>
        /// Asks a new TabItemType for the HS pane and casts it to HomeSettings; the cast throws if
        /// a different type comes back.
        /// </summary>
        private HomeSettings getHomeSettingInstance()
        {
            HomeSettings hs = null;
            TabItemType type = new TabItemType();
            hs = (HomeSettings)type.createRightPane(TabItemTypeValues.HS);
            return hs;
        }

        private KeyboardSettings getKeyboardSettingInstance()
        {
            KeyboardSettings keyobardsettings = null;
            TabItemType type = new TabItemType();
            keyobardsettings = (KeyboardSettings)type.createRightPane(TabItemTypeValues.KS);
            return keyobardsettings;
        }

        private SpeakerSettings getSpeakerSettingInstance()
        {
            SpeakerSettings speakersettings = null;
            TabItemType type = new TabItemType();
            speakersettings = (SpeakerSettings)type.createRightPane(TabItemTypeValues.SS);
            return speakersettings;
        }

        private void ButtonClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Close goes through window_Closing, which decides between hiding to the tray,
                // quitting and staying open.
                this.Close();
            }
            catch (Exception ee)
            {
                FileLogger.WriteTraceInfo(4, ee.ToString(), "ButtonClose_Click");
            }
        }

        private void ButtonMin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// The window handle exists only from this point, so the WndProc hook and the device and
        /// session registrations happen here. Afterwards the radio is probed once and the result
        /// sets the initial UI state.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr windowHandle;
            System.Windows.Interop.HwndSource source =
            System.Windows.Interop.HwndSource.FromHwnd(
            new System.Windows.Interop.WindowInteropHelper(this).Handle);

            if (source != null)
            {
                windowHandle = source.Handle;
                source.AddHook(this.WndProc);
                RegisterBluetoothDeviceNotification(windowHandle);
                WTSRegisterSessionNotification(windowHandle, NOTIFY_FOR_THIS_SESSION);
            }

            //Add Title bar to move it above
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(title_MouseLeftButtonDown);

            //Update UI based on BT Stack Status occur in continer start
            Microsoft.Win32.SafeHandles.SafeFileHandle btHandle;
            // Only the find handle's validity matters. The radio handle returned with it is
            // disposed at once, and the using block closes the find handle.
            using (MainWindow.SafeBluetoothRadioFindHandle hFind = MainWindow.BluetoothFindFirstRadio(new MainWindow.BluetoothFindRadioParams(), out btHandle))
            {
                if (hFind.IsInvalid)
                {
                    setBtStatus(false);
                }
                else
                {
                    setBtStatus(true);
                    btHandle.Dispose();
                }
            }
            // SetUIStatus either restores a stored pairing and moves to the tray, starts the
            // discoverable phase, or switches everything to the radio-off state.
            SetUIStatus(GetBtStatus());
        }

        /// <summary>
        /// Puts the UI into the radio-off state: every profile slider off and disabled, discovery
        /// stopped, reset button greyed, the three ENABLE flags cleared, a balloon shown and the
        /// HID-connected dialog closed.
        /// </summary>
        private void updateUIonBTOFF()
        {
            MainWindow.tray_icon.Visible = true;

            HomeSettings dummy_home_settings_instance = getHomeSettingInstance();

            // Each is...Handled flag is cleared around every programmatic slider change and set
            // again right after; the same bracket is used wherever code moves a slider.
            HomeSettings.isHfpHandled = false;
            dummy_home_settings_instance.enable_HFP_Enable_Button(false);
            dummy_home_settings_instance.DoSwitchHFPSliderON(false);
            HomeSettings.isHfpHandled = true;

            HomeSettings.isA2dpHandled = false;
            dummy_home_settings_instance.enable_A2dp_Enable_Button(false);
            dummy_home_settings_instance.DoSwitchA2dpSliderON(false);
            HomeSettings.isA2dpHandled = true;

            HomeSettings.isHidHandled = false;
            dummy_home_settings_instance.enable_HID_Enable_Button(false);
            dummy_home_settings_instance.DoSwitchHIDSliderON(false);
            HomeSettings.isHidHandled = true;

            flash_timer.Stop();
            reset_discoverable_timer();

            dummy_home_settings_instance.reset_btn.IsEnabled = false;

            if (dummy_home_settings_instance.hid_enable_btn.IsChecked == false)
            {
                //Set HID Status as Disable
                dummy_home_settings_instance.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);

                //Disable the button as it is Disabled by Default..
                dummy_home_settings_instance.enable_HID_Enable_Button(false);
            }

            if (dummy_home_settings_instance.hfp_enable_btn.IsChecked == false)
            {
                //Set HFP Status as Disable
                dummy_home_settings_instance.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED);

                //Disable the button as it is Disabled by Default..
                dummy_home_settings_instance.enable_HFP_Enable_Button(false);
            }

            if (dummy_home_settings_instance.a2dp_enable_btn.IsChecked == false)
            {
                //Set A2DP Status as Disable
                dummy_home_settings_instance.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED);
                //Disable the button as it is Disabled by Default..
                dummy_home_settings_instance.enable_A2dp_Enable_Button(false);
            }

            ValroBexUtils.HID_ENABLE = false;
            ValroBexUtils.HFP_ENABLE = false;
            ValroBexUtils.A2DP_ENABLE = false;

            //update connection status text here
            getHomeSettingInstance().update_bluetooth_off_status();

            String cap = rm.GetString("IDS_TRUCONNECT_APP_NAME");
            String msg = rm.GetString("IDS_BT_OFF");
            try
            {
                // A failed balloon is ignored, so the HID dialog below is still closed.
                MainWindow.tray_icon.ShowBalloonTip(1000, cap, msg, System.Windows.Forms.ToolTipIcon.Info);
            }
            catch (Exception) { }

            CloseHidConnectedDialog();
        }

        ///<summary>
        ///Set UI Enabled Mode!!!
        ///</summary>
        private void SetUIStatus(bool btStatus)
        {
            String sConnectDevice;
            HomeSettings hs_instance = getHomeSettingInstance();

            // Radio on: the helpers are told the UI is enabled. A stored device name then decides
            // between hiding to the tray with that pairing shown, or restarting discovery.
            if (btStatus == true)
            {
                FileLogger.WriteTraceInfo(4, "Sending UI_ENABLED to HID", "SetUIStatus");
                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_ENABLED_HID);
                ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UI_ENABLED_HFP);
                ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UI_ENABLED_A2DP);
                FileLogger.WriteTraceInfo(4, "Upadting UI....", "SetUIStatus");

                // A stored DEVICE_NAME is the only sign of an earlier pairing; null means none was
                // kept or it was removed by a reset.
                sConnectDevice = GetDeviceNameFromRegistry();
                FileLogger.WriteTraceInfo(4, "DeviceNameFromRegistry is " + sConnectDevice, "SetUIStatus");
                if (sConnectDevice != null)
                {
                    //Go to tasktray and launch popup
                    MainWindow.tray_icon.Visible = true;

                    window.Visibility = System.Windows.Visibility.Hidden;
                    // With a known device, the window goes straight to the tray at start-up and
                    // the balloon tells the user.
                    this.Hide();
                    MainWindow.tray_icon.Visible = true;

                    MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                                      rm.GetString("IDS_TRAY_TEXT"), System.Windows.Forms.ToolTipIcon.Info);
                    FileLogger.WriteTraceInfo(4, "DeviceNameFromRegistry is NOT NULL", "SetUIStatus");
                    hs_instance.set_paired_status_text(sConnectDevice);

                    // Profiles not yet enabled get a usable toggle that stays off, ready to be
                    // switched on for the stored device.
                    if (!ValroBexUtils.HFP_ENABLE)
                    {
                        HomeSettings.isHfpHandled = false;
                        hs_instance.enable_HFP_Enable_Button(true);
                        hs_instance.DoSwitchHFPSliderON(false);
                        HomeSettings.isHfpHandled = true;
                    }

                    if (!ValroBexUtils.A2DP_ENABLE)
                    {
                        HomeSettings.isA2dpHandled = false;
                        hs_instance.enable_A2dp_Enable_Button(true);
                        hs_instance.DoSwitchA2dpSliderON(false);
                        HomeSettings.isA2dpHandled = true;
                    }

                    if (!ValroBexUtils.HID_ENABLE)
                    {
                        HomeSettings.isHidHandled = false;
                        hs_instance.enable_HID_Enable_Button(true);
                        hs_instance.DoSwitchHIDSliderON(false);
                        HomeSettings.isHidHandled = true;
                    }
                }
                else
                {
                    // No stored device: the flash timer restarts from tick 0, so the discoverable
                    // phase runs its full 120 seconds.
                    flash_timer.Stop();
                    reset_discoverable_timer();
                    initialize_timer();
                    flash_timer.Start();
                }
                // The reset button is enabled on both radio-on paths.
                hs_instance.enable_reset_button(true);
            }
            else
            {
                updateUIonBTOFF();
            }
        }

        private void title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the window be moved by dragging with the left button pressed anywhere
            // on it.
            this.DragMove();
        }

        /// <summary>
        /// Returns IntPtr.Zero for every message, so only handled decides whether WPF passes a
        /// message on. Copy-data, power and session messages are marked handled, the default case
        /// sets handled to false, and device-change messages leave it unchanged.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x004A: // WM_COPYDATA
                    {
                        // The sender's COPYDATASTRUCT points at a MESSAGE_INFO: an int ID followed
                        // by a fixed 128-character string. A payload that cannot be read ends in
                        // the empty catch and the message is dropped.
                        MESSAGE_INFO mInfo = new MESSAGE_INFO();
                        try
                        {
                            COPYDATASTRUCT cstruct = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                            mInfo = (MESSAGE_INFO)Marshal.PtrToStructure(cstruct.lpData, typeof(MESSAGE_INFO));
                            // OnCopyData runs on the window thread inside this message, so the
                            // sending helper waits until it returns.
                            OnCopyData(mInfo.mMessageID, mInfo.Message);
                        }
                        catch (Exception) { }
                    }
                    handled = true;
                    break;

                case MainWindow.WmDevicechange:
                    {
                        DevBroadcastDeviceinterface deviceInterface = new DevBroadcastDeviceinterface();
                        try
                        {
                            // Every device event is read with the interface layout. If lParam is
                            // null or the read fails, the default structure remains and its empty
                            // ClassGuid matches nothing below.
                            deviceInterface = (DevBroadcastDeviceinterface)Marshal.PtrToStructure(lParam, typeof(DevBroadcastDeviceinterface));
                        }
                        catch (Exception) { }

                        // wParam holds the device event code; only arrival and remove-complete are
                        // acted on.
                        Int32 device = wParam.ToInt32();
                        switch (device)
                        {
                            case MainWindow.DbtDevicearrival:
                                // Arrival is judged by probing for a radio rather than by the
                                // GUID, so any device arrival re-checks the radio. The off-to-on
                                // work only runs while the stored status is off.
                                if (isBluetoothON() == 2)
                                {
                                    FileLogger.WriteTraceInfo(1, "DbtDevicearrival", "WndProc");
                                    // The driver check can show installer dialogs, or even end the
                                    // process, from within this message.
                                    HandleProfileFilterDriverUpdate();

                                    if (GetBtStatus() == false)
                                    {
                                        // The old tray icon is disposed and a new icon and menu
                                        // are built, starting again from the off image.
                                        tray_icon.Dispose();

                                        //Go to tasktray and launch popup
                                        InitializeTrayNotification();
                                        setBtStatus(true);
                                        // Helpers hear BT_ON before the UI is rebuilt, either for
                                        // the stored device or for discovery.
                                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.BT_ON);
                                        ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.BT_ON);
                                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.BT_ON);

                                        HomeSettings dummy_home_settings_instance = getHomeSettingInstance();
                                        // Only the discovery path passes true for both arguments
                                        // of update_connection_status_text.
                                        bool showDiscoverable = false;
                                        bool showRefreshText = false;
                                        dummy_home_settings_instance.enable_reset_button(true);
                                        String sConnectDevice = GetDeviceNameFromRegistry();
                                        if (sConnectDevice != null)
                                        {
                                            dummy_home_settings_instance.set_paired_status_text(sConnectDevice);

                                            HomeSettings.isHfpHandled = false;
                                            dummy_home_settings_instance.enable_HFP_Enable_Button(true);
                                            dummy_home_settings_instance.DoSwitchHFPSliderON(false);
                                            HomeSettings.isHfpHandled = true;

                                            HomeSettings.isA2dpHandled = false;
                                            dummy_home_settings_instance.enable_A2dp_Enable_Button(true);
                                            dummy_home_settings_instance.DoSwitchA2dpSliderON(false);
                                            HomeSettings.isA2dpHandled = true;

                                            HomeSettings.isHidHandled = false;
                                            dummy_home_settings_instance.enable_HID_Enable_Button(true);
                                            dummy_home_settings_instance.DoSwitchHIDSliderON(false);
                                            HomeSettings.isHidHandled = true;
                                        }
                                        else
                                        {
                                            flash_timer.Stop();
                                            reset_discoverable_timer();
                                            initialize_timer();
                                            flash_timer.Start();
                                            showDiscoverable = true;
                                            showRefreshText = true;

                                            //update connection status text here
                                            dummy_home_settings_instance.update_connection_status_text(showDiscoverable, showRefreshText);
                                        }
                                    }
                                }
                                break;
                            case MainWindow.DbtDeviceremovecomplete:
                                // Removal is acted on only for this GUID and only while the status
                                // is on, so after the first matching removal, repeats are ignored
                                // until the next arrival.
                                if ((deviceInterface.ClassGuid.Equals(GuidDevinterfaceL2CAPProfileDriverDevice)) && (GetBtStatus() == true))
                                {
                                    FileLogger.WriteTraceInfo(1, "DbtDeviceremovecomplete", "WndProc");
                                    setBtStatus(false);
                                    // The UI is switched off before the helpers are sent BT_OFF.
                                    updateUIonBTOFF();
                                    ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.BT_OFF);
                                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.BT_OFF);
                                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.BT_OFF);
                                }
                                break;
                        }
                        break;
                    }
                case MainWindow.WM_POWERBROADCAST:
                    int evt_h = wParam.ToInt32();
                    switch (evt_h)
                    {
                        case PBT_APMSUSPEND:
                            FileLogger.WriteTraceInfo(1, "SLEEP is called", "WndProc");

                            // Prev flags that are all true are kept; otherwise they are
                            // overwritten with the current ENABLE flags. Example: HID on, HFP off
                            // and A2DP on when sleeping gives Prev flags true, false, true.
                            if ((ValroBexUtils.HID_Prev_ENABLE == true) && (ValroBexUtils.HFP_Prev_ENABLE == true) && (ValroBexUtils.A2DP_Prev_ENABLE == true))
                            {
                                FileLogger.WriteTraceInfo(1, "SLEEP: No need to save state", "WndProc");
                            }
                            else
                            {
                                FileLogger.WriteTraceInfo(1, "SLEEP: save state " + ValroBexUtils.HID_ENABLE + " " + ValroBexUtils.HFP_ENABLE + " " + ValroBexUtils.A2DP_ENABLE, "WndProc");
                                ValroBexUtils.HID_Prev_ENABLE = ValroBexUtils.HID_ENABLE;
                                ValroBexUtils.HFP_Prev_ENABLE = ValroBexUtils.HFP_ENABLE;
                                ValroBexUtils.A2DP_Prev_ENABLE = ValroBexUtils.A2DP_ENABLE;
                            }
                            FileLogger.WriteTraceInfo(1, "SLEEP: save state " + ValroBexUtils.HID_Prev_ENABLE + " " + ValroBexUtils.HFP_Prev_ENABLE + " " + ValroBexUtils.A2DP_Prev_ENABLE, "WndProc");

                            ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SLEEP_BT);
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.SLEEP_BT);
                            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.SLEEP_BT);
                            break;
                        case PBT_APMRESUMESUSPEND:
                            FileLogger.WriteTraceInfo(1, "RESUME is called", "WndProc");

                            FileLogger.WriteTraceInfo(1, "Resume: save state " + ValroBexUtils.HID_Prev_ENABLE + " " + ValroBexUtils.HFP_Prev_ENABLE + " " + ValroBexUtils.A2DP_Prev_ENABLE, "WndProc");
                            // Resume while still locked: all three helpers get RESUME_BT at once,
                            // nothing is serialized, and the Prev flags stay for the unlock.
                            if (GetLockStatus() == true)
                            {
                                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.RESUME_BT);
                                ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.RESUME_BT);
                                ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.RESUME_BT);
                            }
                            else
                            {
                                FileLogger.WriteTraceInfo(1, "Resume: save state else" + ValroBexUtils.HID_Prev_ENABLE + " " + ValroBexUtils.HFP_Prev_ENABLE + " " + ValroBexUtils.A2DP_Prev_ENABLE, "WndProc");

                                //Since, this is resume, whichever one is enabled, resume it
                                if (ValroBexUtils.HID_Prev_ENABLE == true)
                                {
                                    // HID leads: only the HID helper is told now, and its connect
                                    // or disconnect report passes RESUME_BT on. Example: with HFP
                                    // also saved on, the HID report sends it to HFP, and HFP's own
                                    // report then sends it to A2DP and HID.
                                    SetSerializedEvent(ValroBexUtils.RESUME_BT);
                                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.RESUME_BT);
                                }
                                else if (ValroBexUtils.HFP_Prev_ENABLE == true)
                                {
                                    // Without HID but with HFP, HFP leads and its connect or
                                    // disconnect report passes the event to A2DP and HID.
                                    SetSerializedEvent(ValroBexUtils.RESUME_BT);
                                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.RESUME_BT);
                                }
                                else
                                {
                                    // No leader: nothing is serialized and all three helpers
                                    // resume at once, A2DP first.
                                    SetSerializedEvent(0);
                                    // On this path the HID and HFP Prev flags are already false,
                                    // so clearing A2DP's clears all three.
                                    ValroBexUtils.A2DP_Prev_ENABLE = false;
                                    ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.RESUME_BT);
                                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.RESUME_BT);
                                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.RESUME_BT);
                                }
                            }
                            break;
                    }
                    handled = true;
                    break;
                case MainWindow.WM_WTSSESSION_CHANGE:
                    int evt_lw = wParam.ToInt32();
                    switch (evt_lw)
                    {
                        case WTS_SESSION_LOCK:
                            // The lock is recorded first so that a resume during the lock takes
                            // the send-to-all path.
                            SetLockStatus(true);
                            FileLogger.WriteTraceInfo(1, "LOCK is called", "WndProc");
                            // Same save rule as on suspend: all three Prev flags true are kept,
                            // otherwise they take the current ENABLE flags.
                            if ((ValroBexUtils.HID_Prev_ENABLE == true) && (ValroBexUtils.HFP_Prev_ENABLE == true) && (ValroBexUtils.A2DP_Prev_ENABLE == true))
                            {
                                FileLogger.WriteTraceInfo(1, "LOCK: No need to save state", "WndProc");
                            }
                            else
                            {
                                ValroBexUtils.HID_Prev_ENABLE = ValroBexUtils.HID_ENABLE;
                                ValroBexUtils.HFP_Prev_ENABLE = ValroBexUtils.HFP_ENABLE;
                                ValroBexUtils.A2DP_Prev_ENABLE = ValroBexUtils.A2DP_ENABLE;
                            }
                            FileLogger.WriteTraceInfo(1, "LOCK is called" + ValroBexUtils.HID_Prev_ENABLE + " " + ValroBexUtils.HFP_Prev_ENABLE, "WndProc");
                            ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.LOCK_BT);
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.LOCK_BT);
                            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.LOCK_BT);
                            break;
                        case WTS_SESSION_UNLOCK:
                            SetLockStatus(false);
                            FileLogger.WriteTraceInfo(1, "UNLOCK is called" + ValroBexUtils.HID_Prev_ENABLE + " " + ValroBexUtils.HFP_Prev_ENABLE, "WndProc");
                            // Unlock follows resume, but only HID is serialized. When HFP leads,
                            // all three helpers get UNLOCK_BT at once and nothing waits.
                            if (ValroBexUtils.HID_Prev_ENABLE == true)
                            {
                                SetSerializedEvent(ValroBexUtils.UNLOCK_BT);
                                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UNLOCK_BT);
                            }
                            else if (ValroBexUtils.HFP_Prev_ENABLE == true)
                            {
                                SetSerializedEvent(0);
                                ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UNLOCK_BT);
                                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UNLOCK_BT);
                                ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UNLOCK_BT);
                            }
                            else
                            {
                                SetSerializedEvent(0);
                                ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UNLOCK_BT);
                                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UNLOCK_BT);
                                ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UNLOCK_BT);
                            }
                            break;
                    }
                    handled = true;
                    break;

                default:
                    // All other messages go on to the default handling.
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs on hidConnectedThread. The box appears only if IsWindowVisible reports the
        /// process's main window as visible; otherwise the thread just ends.
        /// </summary>
        private void run_hidConnected()
        {
            String DisplayMessage;
            String DisplayCaption;

            DisplayMessage = rm.GetString("IDS_HID_ACTIVE") + "\n" +
                             rm.GetString("IDS_HID_SWITCH");
            DisplayCaption = rm.GetString("IDS_HID_PROFILE_DLG");

            MessageBoxButtons btn = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;

            if (IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                System.Windows.Forms.MessageBox.Show(DisplayMessage, DisplayCaption, btn, icon);
            }
        }

        /// <summary>
        /// Aborts the dialog thread if it is running, then closes any window with the HID dialog
        /// caption. The route-input dialog uses the same caption, so this lookup can close either
        /// one.
        /// </summary>
        private void CloseHidConnectedDialog()
        {
            if (hidConnectedThread != null && hidConnectedThread.IsAlive)
            {
                hidConnectedThread.Abort();
                hidConnectedThread = null;
            }

            //If HID Connected dialog is open, close it
            MessageHelper m1 = new MessageHelper();
            int HIDConnectedhWnd = m1.getWindowId(null, rm.GetString("IDS_HID_PROFILE_DLG"));
            if (HIDConnectedhWnd != 0)
            {
                SendMessage(HIDConnectedhWnd, 0x0010, 0x0, 0x0);
            }
        }

        private void ShowHidConnectedDialog()
        {
            // Closing first keeps at most one HID-connected dialog open.
            CloseHidConnectedDialog();

            hidConnectedThread = new System.Threading.Thread(new System.Threading.ThreadStart(run_hidConnected));
            hidConnectedThread.SetApartmentState(System.Threading.ApartmentState.STA);
            hidConnectedThread.Start();
        }

        private void run_IncomingCall()
        {
            // incmgDlg is assigned only once this thread runs, which is why other code checks it
            // for null before setting _hideRequest.
            incmgDlg = new IncomingDialog();
            incmgDlg.ShowHandlerDialog("");
        }

        private void run_IncomingCallRec()
        {
            incmgDlgRec = new IncommingDialogReceived();
            incmgDlgRec.ShowHandlerDialog("");
        }
        /********************
          Pinning the utility to the taskbar
        * ******************/

        private void SetPinTaskbarRegistry(int value)
        {
            Microsoft.Win32.RegistryKey key;
            string registry = "SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0\\TruConnect";

            FileLogger.WriteTraceInfo(4, "SetPinTaskbarRegistry", "SetPinTaskbarRegistry");
            lock (thisLock)
            {
                try
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registry, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        // Stored as a DWORD; isPinTaskbarDontShowChecked reads it back as an int
                        // and tests for 1.
                        key.SetValue("DONT_SHOW_PIN_ICON", value, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "SetPinTaskbarRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "SetPinTaskbarRegistry");
                }
            }
        }

        /// <summary>
        /// The script is expected next to the executable: the module file name in the full path is
        /// replaced, so X:\dir\ObdeVo.exe becomes X:\dir\pintotaskbar.vbs. //B runs wscript
        /// without prompts and //Nologo drops its banner. WaitForExit blocks only the pin dialog
        /// thread this runs on.
        /// </summary>
        private void PinToTaskbar()
        {
            // Refreshes the stored pin and unpin texts before the script runs.
            UpdatePinUnpinString();

            string vbsPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string moduleName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
            vbsPath = vbsPath.Replace(moduleName, "pintotaskbar.vbs");
            System.Diagnostics.Process wscriptProcess = new System.Diagnostics.Process();
            try
            {
                wscriptProcess.StartInfo.FileName = "wscript";
                // The script path passed in the arguments is absolute, so the system working
                // directory does not affect which script runs.
                wscriptProcess.StartInfo.WorkingDirectory = System.Environment.SystemDirectory;
                wscriptProcess.StartInfo.Arguments = @"//B //Nologo """ + vbsPath + "\"";
                wscriptProcess.Start();
                wscriptProcess.WaitForExit();
                wscriptProcess.Close();
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.Message, "PinToTaskbar");
            }
        }


        /// <summary>
        /// Starts the pin prompt on its own STA thread so MainWindow_Loaded returns at once.
        /// </summary>
        private void show_PinToTaskbarDlg()
        {
            mPinTaskbarThread = new System.Threading.Thread(new System.Threading.ThreadStart(run_PinToTaskbarDlg));
            mPinTaskbarThread.SetApartmentState(System.Threading.ApartmentState.STA);
            mPinTaskbarThread.Start();
        }

        /// <summary>
        /// Runs the installer elevated from the architecture folder beside the executable and waits
        /// for it, then acts on its exit code. 4 shows the reinstall dialog and ends the process;
        /// 10, 6 or 3 end the process; 1, 5 or 7 offer a retry; 9 and any other code let start-up
        /// continue. The retry dialog calls this method again, so repeated failures nest calls
        /// until the user cancels or the installer succeeds.
        /// </summary>
        private void run_ProfileFilterDriverUpdate(string argForProfileFilterDrvInstall)
        {
            bool ProcessStarted = false;
            Process installerProcess = new Process();
            if (installerProcess == null)
            {
                FileLogger.WriteTraceInfo(1, "Failed to create process for installer", "run_ProfileFilterDriverUpdate");
                retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
                return;
            }
            try
            {
                /*
                 * The installer is started from the drivers\x64 folder on a 64-bit platform, else from drivers\x86.
                 * Is64BitProcess() returns:
                 * 0 if windows 32-bit
                 * 6 if windows 64-bit
                 * 1 if could not able to get major version
                 */
                int os64BitProcess = Is64BitProcess();
                if (1 == os64BitProcess) // could not get the windows version
                {
                    FileLogger.WriteTraceInfo(1, "Failed to get the windows os version", "run_ProfileFilterDriverUpdate");
                    retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
                    return;
                }
                else if (6 == os64BitProcess) // if the process platform is 64-bit
                {
                    // The drivers folder lies beside the executable, whatever the process
                    // working directory is.
                    installerProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\drivers\x64";
                }
                else // if the process platform is 32-bit
                {
                    installerProcess.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\drivers\x86";
                }

                installerProcess.StartInfo.CreateNoWindow = true;
                // Shell execution is what lets the runas verb request elevation. Declining that
                // request surfaces as Win32Exception 1223, handled below.
                installerProcess.StartInfo.UseShellExecute = true;
                installerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                //just the file name, so that it searches in start in directory
                installerProcess.StartInfo.FileName = "addfilter.exe";
                installerProcess.StartInfo.Verb = "runas";
                installerProcess.StartInfo.Arguments = argForProfileFilterDrvInstall;
                ProcessStarted = installerProcess.Start();
                if (ProcessStarted)
                {
                    // Blocks the calling thread until the installer exits; the callers here are
                    // the constructor and WndProc, both on the window thread.
                    installerProcess.WaitForExit();                

                    if (installerProcess.HasExited)
                    {
                        Int32 ret = installerProcess.ExitCode;
                        installerProcess.Close();
                        
                        if (ret == 4)
                        {
                            FileLogger.WriteTraceInfo(1, "Coundn't find installer file", "run_ProfileFilterDriverUpdate");
                            show_UtilityRecoveryDlg();
                        }
                        else if ((ret == 10) ||
                                 (ret == 6) ||
                                 (ret == 3))
                        {
                            FileLogger.WriteTraceInfo(3, " CREATE_SRV_SUCCESS or FILTER_SRV_FAIL_HANDLED or TOS_ADD_FILTER_COPY_FAILED", "run_ProfileFilterDriverUpdate");
                            KillApplication();
                        }
                        else if ((ret == 1) ||
                                 (ret == 3) ||
                                 (ret == 5) ||
                                 (ret == 7))
                        {
                            FileLogger.WriteTraceInfo(1, "Failed to install", "run_ProfileFilterDriverUpdate");
                            retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
                        }
                        else if (ret == 9)
                        {
                            // Code 9 needs no further action, and start-up continues.
                            FileLogger.WriteTraceInfo(3, " TOS_ADD_PROFILE_DRV_SUCCESS ", "run_ProfileFilterDriverUpdate");
                        }
                    }
                }
                else
                {
                    FileLogger.WriteTraceInfo(1, "Failed to run installer", "run_ProfileFilterDriverUpdate");
                    retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
                }
            }
            catch(System.ComponentModel.Win32Exception e)
            {
                FileLogger.WriteTraceInfo(1, e.Message, "run_ProfileFilterDriverUpdate");
                if(ProcessStarted == true)
                    installerProcess.Close();

                if (e.NativeErrorCode == 1223) // error code = 1223 (ERROR_CANCELLED)
                {
                    KillApplication();
                }
                else if((e.NativeErrorCode == 2) || (e.NativeErrorCode == 3)) // error code 2 = file not found, code 3 = path not found
                {
                    // A missing installer file or folder leads to the reinstall dialog, which ends
                    // the process.
                    show_UtilityRecoveryDlg();
                }
                else
                {
                    retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(1, e.Message, "run_ProfileFilterDriverUpdate");
                if(ProcessStarted == true)
                    installerProcess.Close();

                retry_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
            }
        }

        /// <summary>
        /// Kills the current process at once, so window_Closing, the registry updates there and the
        /// UTILITY_CLOSED messages to the helpers do not run.
        /// </summary>
        private void KillApplication()
        {
            Process.GetCurrentProcess().Kill();
        }
        
        /// <summary>
        /// OK runs the installer; any other result, including closing the box, which returns
        /// Cancel, ends the process.
        /// </summary>
        private void show_FilterDriverUpdateDlg(string argForProfileFilterDrvInstall)
        {
            string DisplayMessage = rm.GetString("IDS_INSTALL_FILTER_DRIVER_MSG");
            string DisplayCaption = rm.GetString("IDS_INSTALL_FILTER_DRIVER_TITLE");
            MessageBoxButtons btn = MessageBoxButtons.OKCancel;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;

            var result = System.Windows.Forms.MessageBox.Show(DisplayMessage, DisplayCaption, btn, icon);
            if (result.ToString().Equals("OK"))
                run_ProfileFilterDriverUpdate(argForProfileFilterDrvInstall);
            else
                KillApplication();
        }

        /// <summary>
        /// Retry runs the whole installer step again; Cancel ends the process.
        /// </summary>
        private void retry_FilterDriverUpdateDlg(string argForProfileFilterDrvInstall)
        {
            string DisplayMessage = rm.GetString("IDS_RETRY_INSTALL_FILTER_DRIVER_MSG");
            string errorDialogCaption = rm.GetString("IDS_ERROR");
            MessageBoxButtons btn = MessageBoxButtons.RetryCancel;
            MessageBoxIcon icon = MessageBoxIcon.Error;
            var result = System.Windows.Forms.MessageBox.Show(DisplayMessage, errorDialogCaption, btn, icon);
            
            if(result.ToString().Equals("Retry"))
                run_ProfileFilterDriverUpdate(argForProfileFilterDrvInstall);
            else
                KillApplication();
        }

        /// <summary>
        /// Always ends the process once the user dismisses the box.
        /// </summary>
        private void show_UtilityRecoveryDlg()
        {
            string DisplayMessage = rm.GetString("IDS_REINSTALL_UTILITY_MSG");
            string errorDialogCaption = rm.GetString("IDS_ERROR");
            MessageBoxButtons btn = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Error;
            System.Windows.Forms.MessageBox.Show(DisplayMessage, errorDialogCaption, btn, icon);

            KillApplication();
        }

        /// <summary>
        /// Builds the installer command line from two parts. A profile switch comes from
        /// GetProfileDriverState, only when a radio is present, and a filter switch comes from
        /// FilterDrvStatus: 2 adds /copyfilterfile, 1 adds /addfilter, anything else adds nothing.
        /// Returns null when neither part applies. Example: state 1 with FilterDrvStatus 2 gives
        /// "/adda2dpprofile /copyfilterfile". No radio with FilterDrvStatus 1 gives " /addfilter",
        /// because appending to null yields the suffix alone.
        /// </summary>
        private string GetArgumentsForProfileFilterDrvInstall(int FilterDrvStatus)
        {
            string argsForProfileFilterDrvInstall = null;

            //Check if bluetooth is connectable -- as we have BT radio
            if (isBluetoothON() == 2)
            {
                FileLogger.WriteTraceInfo(1, "IsBluetoothConnectable() On", "GetArgumentsForProfileFilterDrvInstall");

                int ProfileDrvStatus = GetProfileDriverState();
                switch (ProfileDrvStatus)
                {
                    // States 0 and 3 add no profile switch, so with filter argument 3 the result
                    // stays null and no installer runs.
                    case 0:
                        FileLogger.WriteTraceInfo(1, "TOS_DRIVER_STATUS_ERROR ", "GetArgumentsForProfileFilterDrvInstall");
                        break;                        
                    case 3:
                        FileLogger.WriteTraceInfo(1, "TOS_DRIVER_STATUS_A2DP_SCO_INSTALLED ", "GetArgumentsForProfileFilterDrvInstall");
                        break;
                    case 4:
                        FileLogger.WriteTraceInfo(1, "TOS_DRIVER_STATUS_A2DP_SCO_NOT_INSTALLED ", "GetArgumentsForProfileFilterDrvInstall");
                        argsForProfileFilterDrvInstall = "/adda2dpscoprofile";
                        break;                        
                    case 1:
                        FileLogger.WriteTraceInfo(1, "TOS_DRIVER_STATUS_A2DP_NOT_INSTALLED ", "GetArgumentsForProfileFilterDrvInstall");
                        argsForProfileFilterDrvInstall = "/adda2dpprofile";
                        break;                                               
                    case 2:
                        FileLogger.WriteTraceInfo(1, "TOS_DRIVER_STATUS_SCO_NOT_INSTALLED ", "GetArgumentsForProfileFilterDrvInstall");
                        argsForProfileFilterDrvInstall = "/addscoprofile";
                        break;
                    default:
                        break;
                }                
            }
            
            switch (FilterDrvStatus)
            {
                case 2:
                    argsForProfileFilterDrvInstall += " /copyfilterfile";
                    break;
                case 1:
                    argsForProfileFilterDrvInstall += " /addfilter";
                    break;
                default:                    
                    break;
            }

            return argsForProfileFilterDrvInstall;
        }

        /*
         * return value:
         * 1 - BT not found
         * 2 - BT found
         */
        private int isBluetoothON()
        {
            Microsoft.Win32.SafeHandles.SafeFileHandle btHandle;
            // Same probe as in OnSourceInitialized, returning a code instead of setting the
            // status.
            using (MainWindow.SafeBluetoothRadioFindHandle hFind = MainWindow.BluetoothFindFirstRadio(new MainWindow.BluetoothFindRadioParams(), out btHandle))
            {
                if (hFind.IsInvalid)
                {
                    return 1;
                }
                else
                {
                    btHandle.Dispose();
                    return 2;
                }
            }
        }

        /// <summary>
        /// File status 4 with registry status 2 counts as the filter being present. Argument 3 then
        /// adds no filter switch, and the installer runs without the confirmation dialog only if a
        /// profile switch is needed. Otherwise the user is asked first. Example: file status 1 with
        /// registry status 2 passes 2, so the dialog offers the installer with /copyfilterfile plus
        /// any profile switch; a registry status other than 2 passes 1 and adds /addfilter.
        /// </summary>
        private void HandleProfileFilterDriverUpdate()
        {
            string argForProfileFilterDrvInstall;
            int FilterDrvStatus;

            FilterDrvStatus = GetFilterFileStatus();
            int FilterDrvRegStatus = GetFilterDriverRegStatus();
            if (4 == FilterDrvStatus && 2 == FilterDrvRegStatus)
            {
                FileLogger.WriteTraceInfo(4, "Filter driver already exists", "HandleProfileFilterDriverUpdate");
                argForProfileFilterDrvInstall = GetArgumentsForProfileFilterDrvInstall(3);
                if (argForProfileFilterDrvInstall != null)
                    run_ProfileFilterDriverUpdate(argForProfileFilterDrvInstall);
            }
            else
            {
                if (2 != FilterDrvRegStatus)
                {
                    FileLogger.WriteTraceInfo(4, "Filter driver registry not found", "HandleProfileFilterDriverUpdate");
                    argForProfileFilterDrvInstall = GetArgumentsForProfileFilterDrvInstall(1);
                }
                else
                {
                    argForProfileFilterDrvInstall = GetArgumentsForProfileFilterDrvInstall(2);
                }
                show_FilterDriverUpdateDlg(argForProfileFilterDrvInstall);
            }            
        }

        /// <summary>
        /// Runs on mPinTaskbarThread, using the MessageBox class with a checkbox. Yes pins through
        /// the script. The checkbox is stored whatever the answer, so No without a tick writes 0
        /// and the prompt returns on the next start unless a pinned shortcut is then found.
        /// </summary>
        private void run_PinToTaskbarDlg()
        {
            string DisplayMessage = rm.GetString("IDS_UTILITY_PIN_TO_TASK_BAR_DIALOG");
            string DisplayCaption = rm.GetString("IDS_INFORMATION_DLG");
            string checkBoxCaption = rm.GetString("IDS_BT_DO_NOT_SHOW");
            int dont_show_pin_icon = 0;
            MessageBoxButtons btn = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;


            MessageBox mb = new MessageBox();
            var result = mb.Show(System.Windows.Forms.DialogResult.None, checkBoxCaption, DisplayMessage, DisplayCaption, btn, icon);

            if (result.ToString().Equals("Yes"))
            {
                //create a shortcut on task bar
                PinToTaskbar();
            }
            if (mb.m_bCheck) dont_show_pin_icon = 1;

            //set the registry key
            SetPinTaskbarRegistry(dont_show_pin_icon);
        }

        private void SetUtilityLaunchedRegistry(int value)
        {
            Microsoft.Win32.RegistryKey key;
            string registry = "SOFTWARE\\SOLVIMEX\\BluetoothStack\\V1.0\\TruConnect";

            FileLogger.WriteTraceInfo(4, "SetUtilityLaunchedRegistry", "SetUtilityLaunchedRegistry");
            lock (thisLock)
            {
                try
                {
                    key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registry, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key != null)
                    {
                        // Stored as a DWORD in the per-user settings key; the window writes 1 once
                        // it has loaded.
                        key.SetValue("UTILITY_LAUNCHED", value, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "SetUtilityLaunchedRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.Message, "SetUtilityLaunchedRegistry");
                }
            }
        }

        /// <summary>
        /// Connected writes HFP_STATUS = 1. Disconnected deletes the value rather than writing 0,
        /// and a value that is already missing is not an error. HFP_STATUS is separate from the
        /// HFP_CONNECTION_STATE written by StoreHFPStatusToRegistry.
        /// </summary>
        private void UpdateHFPStatusToRegistry(bool connected)
        {
            FileLogger.WriteTraceInfo(4, "UpdateHFPStatusToRegistry is " + connected, "UpdateHFPStatusToRegistry");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    if (connected == false)
                    {
                        key.DeleteValue("HFP_STATUS", false);
                        key.Close();
                    }
                    else
                    {
                        key.SetValue("HFP_STATUS", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateHFPStatusToRegistry");
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateHFPStatusToRegistry");
            }
        }

        /// <summary>
        /// Same scheme as UpdateHFPStatusToRegistry for A2DP_STATUS, which is separate from the
        /// A2DP_CONNECTION_STATE written by StoreA2DPStatusToRegistry.
        /// </summary>
        private void UpdateA2DPStatusToRegistry(bool connected)
        {
            FileLogger.WriteTraceInfo(4, "UpdateA2DPStatusToRegistry is " + connected, "UpdateA2DPStatusToRegistry");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    if (connected == false)
                    {
                        key.DeleteValue("A2DP_STATUS", false);
                        key.Close();
                    }
                    else
                    {
                        key.SetValue("A2DP_STATUS", 1, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateA2DPStatusToRegistry");
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateA2DPStatusToRegistry");
            }
        }

        /// <summary>
        /// True only when SDP_VAR is exactly 1. A missing key returns false directly; a missing
        /// value throws on the int cast, is logged, and also ends in false.
        /// </summary>
        private bool CheckMultipleSDPValue()
        {
            FileLogger.WriteTraceInfo(4, "CheckMultipleSDPValue  ", "CheckMultipleSDPValue");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    int sdpVal = 0;
                    sdpVal = (int)key.GetValue("SDP_VAR");
                    key.Close();
                    if (1 == sdpVal)
                    {
                        FileLogger.WriteTraceInfo(4, "SDP_VAL is set", "CheckMultipleSDPValue");
                        return true;
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "SDP_VAL is not set ", "CheckMultipleSDPValue");
                        return false;
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "CheckMultipleSDPValue");

            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "CheckMultipleSDPValue");
            }
            return false;
        }


        /// <summary>
        /// Writes SDP_VAR = 0 only when the key already exists, since OpenSubKey does not create
        /// it.
        /// </summary>
        private void ResetMultipleSDPValue()
        {
            FileLogger.WriteTraceInfo(4, "CheckMultipleSDPValue  ", "ResetMultipleSDPValue");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {

                    key.SetValue("SDP_VAR", 0, Microsoft.Win32.RegistryValueKind.DWord);
                    key.Close();

                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetMultipleSDPValue");

            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetMultipleSDPValue");
            }
        }

        ///<summary>
        ///Handle the messages received from the profile applications
        ///</summary>
        private void OnCopyData(int aArgs, string msg)
        {

            // Dispatches reports from the three helper processes. It runs on the UI thread inside
            // WndProc, so every Sleep here stalls the window, and any exception silently ends the
            // current case. Profile state is kept in three places that must agree: the
            // ValroBexUtils ENABLE flags, the registry values written by the Store and Update
            // methods, and the toggle controls of HomeSettings.
            HomeSettings hs = getHomeSettingInstance();

            switch (aArgs)
            {
                // The icon turns green, A2DP_STATUS is set, the timers change and the reset button
                // is enabled before the address check, so these happen even when the connection is
                // then rejected.
                case ValroBexUtils.COPY_A2DPCONNECTED:
                    FileLogger.WriteTraceInfo(4, "A2DP_CONNECTED message received " + msg + "connected address" + deviceConnectionAddress, "OnCopyData");
                    LogDataToPCHM("BLUETOOTH Link: A2DP profile is ON. SystemTime: " + DateTime.Now);

                    // Switch to green icon for A2DP
                    Stream iconStream_a2dp_on = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Img/WinBT_ON.ico")).Stream;
                    MainWindow.tray_icon.Icon = new System.Drawing.Icon(iconStream_a2dp_on);
                    MainWindow.tray_icon.Visible = true;
                    a2dpEnableDone = false;
                    UpdateA2DPStatusToRegistry(true);

                    //Stop enable btn timer
                    hs.a2dp_enable_btn_timer.Stop();
                    //Start a timer for 20 secs to show reset button
                    hs.a2dp_reset_timer();

                    //enable the reset button whenever any profile connection is successful
                    getHomeSettingInstance().enable_reset_button(true);

                    // Compares with the address set by the ADDRESS reports. A mismatch means the
                    // A2DP device is not the stored pairing, and the helper is sent
                    // HFP_DISCONNECTED.
                    if (deviceConnectionAddress.Equals(a2dpConnectionAddress))
                    {
                        FileLogger.WriteTraceInfo(4, "A2DP connection request is from the same device connected to HID/HFP", "OnCopyData");

                        //make sure BT service info is updated before the profile is updated
                        reset_discoverable_timer();
                        flash_timer.Stop();

                        SetA2DPConnectionStatus(true);

                        // Profiles not connected yet get usable toggles that stay off, ready for
                        // the same device.
                        if (!ValroBexUtils.HID_ENABLE)
                        {
                            HomeSettings.isHidHandled = false;
                            hs.enable_HID_Enable_Button(true);
                            hs.DoSwitchHIDSliderON(false);
                            HomeSettings.isHidHandled = true;
                        }

                        if (!ValroBexUtils.HFP_ENABLE)
                        {
                            HomeSettings.isHfpHandled = false;
                            hs.enable_HFP_Enable_Button(true);
                            hs.DoSwitchHFPSliderON(false);
                            HomeSettings.isHfpHandled = true;
                        }

                        HandleA2dpProfileConnected();
                        StorePairedDeviceNameToRegistry(msg);
                        // Status text precedence: the HID connect always sets it, HFP sets it when
                        // the HID toggle is off, and A2DP only when both the HID and HFP toggles
                        // are off.
                        if (((hs.hid_enable_btn.IsChecked == false) && (hs.hfp_enable_btn.IsChecked == false)))
                            hs.set_status_text(msg);
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "A2DP connection request is NOT from the same device connected to HID/HFP", "OnCopyData");
                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.HFP_DISCONNECTED);
                    }
                    break;

                case ValroBexUtils.COPY_A2DPCONNECTED_ADDRESS:
                    FileLogger.WriteTraceInfo(4, "A2DP_CONNECTED_ADDRESS message received" + msg, "OnCopyData");
                    // CheckAndStorePairedDeviceAddress returns the stored pairing address if there
                    // is one, so once a pairing exists a new address does not replace it.
                    a2dpConnectionAddress = msg;
                    deviceConnectionAddress = CheckAndStorePairedDeviceAddress(a2dpConnectionAddress);
                    break;

                case ValroBexUtils.COPY_A2DPDISCONNECTED:
                    FileLogger.WriteTraceInfo(4, "A2DP_DISCONNECTED message received", "OnCopyData");
                    LogDataToPCHM("BLUETOOTH Link: A2DP profile is OFF. SystemTime: " + DateTime.Now);

                    //For SDP related issue
                    if (CheckMultipleSDPValue())
                        return;

                    // Only an A2DP marked enabled is torn down. A disconnect for an A2DP that was
                    // never enabled only gets the radio check below.
                    if (ValroBexUtils.A2DP_ENABLE == true)
                    {
                        // Set the Utility icon to red
                        Stream iconStream_a2dp_off = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Img/WinBT_OFF.ico")).Stream;
                        MainWindow.tray_icon.Icon = new System.Drawing.Icon(iconStream_a2dp_off);
                        MainWindow.tray_icon.Visible = true;
                        a2dpEnableDone = false;
                        UpdateA2DPStatusToRegistry(false);

                        //Stop enable btn timer if it is running
                        hs.a2dp_enable_btn_timer.Stop();
                        //Start a timer for 20 secs to show reset button
                        hs.a2dp_reset_timer();

                        SetA2DPConnectionStatus(false);
                        a2dpConnectionAddress = null;
                        ValroBexUtils.A2DP_ENABLE = false;
                        // After a reset, the toggle is disabled; if no other profile remains,
                        // discovery restarts and the stored address and name are removed. Without
                        // a reset, the toggle stays usable and shows disconnected.
                        if (ResetViews == true)
                        {
                            hs.enable_A2dp_Enable_Button(false);
                            HomeSettings.isA2dpHandled = false;
                            hs.DoSwitchA2dpSliderON(false);
                            HomeSettings.isA2dpHandled = true;
                            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED);

                            //Mapping => If there are no profiles ENABLED and connected => Start the Reset Timer..
                            if (!ValroBexUtils.HID_ENABLE && !ValroBexUtils.HFP_ENABLE)
                            {
                                hs.enable_reset_button(true);
                                hs.set_status_text(null);
                                reset_discoverable_timer();
                                flash_timer.Stop();
                                reset_discoverable_timer();
                                initialize_timer();
                                flash_timer.Start();
                            }
                            ResetPairedDeviceAddress();
                            ResetPairedDeviceName();
                        }
                        else
                        {
                            HandleA2dpProfileDisConnected();
                        }
                    }

                    // If the radio went away in the meantime, the off state is applied again after
                    // this profile's own changes.
                    if (GetBtStatus() == false)
                    {
                        //Restore UI to Default OFF state
                        updateUIonBTOFF();
                    }
                    break;

                // a2dpEnableDone records a finished enable while A2DP is marked connected in the
                // registry. If HID is not marked connected, A2DP is asked to connect at once;
                // otherwise the request waits for the next HID connect or disconnect report, which
                // checks a2dpEnableDone.
                case ValroBexUtils.COPY_A2DP_ENDED:
                    FileLogger.WriteTraceInfo(4, "A2DP_ENABLE_COMPLETED", "OnCopyData");

                    if (GetA2DPStatusFromRegistry())
                    {
                        a2dpEnableDone = true;
                    }

                    //Doing this check as during resume in case stack restore takes time, we are seeing false stack restore in UI
                    if ((GetA2DPStatusFromRegistry() == true) && (GetHIDStatusFromRegistry() == false))
                    {
                        FileLogger.WriteTraceInfo(4, "Sending UI_CONNET to A2DP", "OnCopyData");
                        ValroBexUtils.A2DP_ENABLE = true;
                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UI_CONNECT);
                    }
                    break;
                //HFP
                case ValroBexUtils.COPY_HFPCONNECTED:
                    // Same order as for A2DP: HFP_STATUS, the timers and the reset button change
                    // before the address check.
                    FileLogger.WriteTraceInfo(4, "HFP_CONNECTED message received" + msg + "connected address " + deviceConnectionAddress, "OnCopyData");
                    LogDataToPCHM("BLUETOOTH Link: HFP profile is ON. SystemTime: " + DateTime.Now);
                    UpdateHFPStatusToRegistry(true);

                    //Stop enable btn timer
                    hs.hfp_enable_btn_timer.Stop();
                    //Start a timer for 20 secs to show reset button
                    hs.hfp_reset_timer();

                    //enable the reset button whenever any profile connection is successful
                    getHomeSettingInstance().enable_reset_button(true);

                    // A mismatch sends HFP_DISCONNECTED to the HFP helper, and the relay check
                    // below still runs.
                    if (deviceConnectionAddress.Equals(hfpConnectionAddress))
                    {
                        FileLogger.WriteTraceInfo(4, "HFP connection request is from the same device connected to HID", "OnCopyData");

                        //make sure BT service info is updated before the profile is updated
                        reset_discoverable_timer();
                        flash_timer.Stop();

                        SetHFPConnectionStatus(true);

                        if (!ValroBexUtils.HID_ENABLE)
                        {
                            HomeSettings.isHidHandled = false;
                            hs.enable_HID_Enable_Button(true);
                            hs.DoSwitchHIDSliderON(false);
                            HomeSettings.isHidHandled = true;
                        }

                        if (!ValroBexUtils.A2DP_ENABLE)
                        {
                            FileLogger.WriteTraceInfo(4, "HFP is connected and A2DP is NOT connected, Enable the toggle for A2DP but in OFF state", "OnCopyData");
                            //set the on/off relavent flag for A2DP to false and enable A2dp Enable btn
                            HomeSettings.isA2dpHandled = false;
                            hs.enable_A2dp_Enable_Button(true);
                            hs.DoSwitchA2dpSliderON(false);
                            HomeSettings.isA2dpHandled = true;
                        }

                        HandleHFPProfileConnected();
                        // HFP_CONNECTION_STATE is written from HFP_ENABLE, which
                        // HandleHFPProfileConnected has just set to true; moved above that call,
                        // it would store false.
                        StoreHFPStatusToRegistry();
                        StorePairedDeviceNameToRegistry(msg);

                        //If HID is not connected, set the status text to HFP device name
                        if (hs.hid_enable_btn.IsChecked == false)
                            hs.set_status_text(msg);
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "HFP connection request is NOT from the same device connected to HID", "OnCopyData");
                        ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.HFP_DISCONNECTED);
                    }

                    // Passes on a pending unlock or resume led by HFP, whether or not the
                    // connection was accepted. The Prev flags are cleared, A2DP and HID get the
                    // event after a 50 ms pause, and the pending event goes back to 0.
                    if ((GetSerializedEvent() == ValroBexUtils.UNLOCK_BT) ||
                        (GetSerializedEvent() == ValroBexUtils.RESUME_BT))
                    {
                        FileLogger.WriteTraceInfo(4, "SendMessageToA2DP(" + GetSerializedEvent() + ")", "OnCopyData");
                        ValroBexUtils.A2DP_Prev_ENABLE = false;
                        ValroBexUtils.HFP_Prev_ENABLE = false;
                        ValroBexUtils.HID_Prev_ENABLE = false;
                        System.Threading.Thread.Sleep(50);
                        ValroBexUtils.SendMessageToA2dp(0, null, GetSerializedEvent());
                        ValroBexUtils.SendMessageToHID(0, null, GetSerializedEvent());
                        SetSerializedEvent(0);
                    }
                    break;

                case ValroBexUtils.COPY_HFPCONNECTED_ADDRESS:
                    FileLogger.WriteTraceInfo(4, "HFP_CONNECTED_ADDRESS message received" + msg, "OnCopyData");
                    hfpConnectionAddress = msg;
                    deviceConnectionAddress = CheckAndStorePairedDeviceAddress(hfpConnectionAddress);
                    break;

                // Ignored while SDP_VAR is 1. Otherwise, unlike the A2DP case, HFP_ENABLE is
                // cleared and HFP_CONNECTION_STATE written for every disconnect, before the
                // reset-or-not choice.
                case ValroBexUtils.COPY_HFPDISCONNECTED:
                    //For SDP related issue
                    if (CheckMultipleSDPValue())
                        return;

                    ValroBexUtils.HFP_ENABLE = false;
                    LogDataToPCHM("BLUETOOTH Link: HFP profile is OFF. SystemTime" + DateTime.Now);
                    StoreHFPStatusToRegistry();

                    if (ResetViews == true)
                    {
                        hs.enable_HFP_Enable_Button(false);
                        HomeSettings.isHfpHandled = false;
                        hs.DoSwitchHFPSliderON(false);
                        HomeSettings.isHfpHandled = true;
                        hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED);

                        //Mapping => If there are no profiles ENABLED and connected => Start the Reset Timer..
                        if (!ValroBexUtils.HID_ENABLE && !ValroBexUtils.A2DP_ENABLE)
                        {
                            hs.enable_reset_button(true);
                            hs.set_status_text(null);
                            reset_discoverable_timer();
                            flash_timer.Stop();
                            reset_discoverable_timer();
                            initialize_timer();
                            flash_timer.Start();
                        }
                        ResetPairedDeviceAddress();
                        ResetPairedDeviceName();
                    }
                    else
                    {
                        HandleHFPProfileDisConnected();
                    }
                    UpdateHFPStatusToRegistry(false);

                    //Stop enable btn timer if it is running
                    hs.hfp_enable_btn_timer.Stop();
                    //Start a timer for 20 secs to show reset button
                    hs.hfp_reset_timer();

                    SetHFPConnectionStatus(false);
                    hfpConnectionAddress = null;

                    // Same relay as on HFP connect, except A2DP gets the event before the 50 ms
                    // pause and HID after it.
                    if ((GetSerializedEvent() == ValroBexUtils.UNLOCK_BT) ||
                        (GetSerializedEvent() == ValroBexUtils.RESUME_BT))
                    {
                        FileLogger.WriteTraceInfo(4, "SendMessageToA2DP(" + GetSerializedEvent() + ")", "OnCopyData");
                        ValroBexUtils.A2DP_Prev_ENABLE = false;
                        ValroBexUtils.HFP_Prev_ENABLE = false;
                        ValroBexUtils.HID_Prev_ENABLE = false;
                        ValroBexUtils.SendMessageToA2dp(0, null, GetSerializedEvent());
                        System.Threading.Thread.Sleep(50);
                        ValroBexUtils.SendMessageToHID(0, null, GetSerializedEvent());
                        SetSerializedEvent(0);
                    }

                    //If incoming call dialog is open, close it
                    if (Incmg != null)
                    {
                        if (Incmg.IsAlive && (incmgDlg != null))
                        {
                            incmgDlg._hideRequest = true;
                        }
                    }
                    //If incoming receive call dialog is open, close it
                    if (IncmgRec != null)
                    {
                        if (IncmgRec.IsAlive && (incmgDlgRec != null))
                        {
                            incmgDlgRec._hideRequest = true;
                        }
                    }
                    // A running toast thread sees dismisstoast, leaves its wait loop and hides the
                    // toast.
                    if (InNotificationDlg != null)
                    {
                        if (InNotificationDlg.IsAlive)
                        {
                            dismisstoast = true;
                        }
                    }

                    if (GetBtStatus() == false)
                    {
                        //Restore UI to Default OFF state
                        updateUIonBTOFF();
                    }

                    break;

                // Starts two STA threads, one for the incoming-call dialog and one for the toast.
                // Each report starts a new pair, and the fields keep only the latest threads.
                case ValroBexUtils.HFP_INCOMING_CALL_STARTED:

                    //Workaround to make HID work in case if HF is connected and call is received
                    //So HID will go out of SNIFF and i release HF and hence HF and HID will be interoperable
                    if (ValroBexUtils.HID_ENABLE)
                    {
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SCO_CONNECTED);
                    }

                    Incmg = new System.Threading.Thread(new System.Threading.ThreadStart(run_IncomingCall));
                    Incmg.SetApartmentState(System.Threading.ApartmentState.STA);
                    Incmg.Start();

                    InNotificationDlg = new System.Threading.Thread(new System.Threading.ThreadStart(CreateToastNofity));
                    InNotificationDlg.SetApartmentState(System.Threading.ApartmentState.STA);
                    InNotificationDlg.Start();
                    InNotificationDlg.DisableComObjectEagerCleanup();
                    break;

                // The number in msg is not used; Phone_no is set to the unknown text.
                case ValroBexUtils.COPY_PHONENO_INCOMMING:
                    Phone_no = rm.GetString("IDS_UNKNOWN");
                    break;

                // Closes all call UI (incoming dialog, toast and received-call dialog) and resets
                // Phone_no.
                case ValroBexUtils.HFP_CALL_ENDED:
                    {
                        isCallendorCallaccept = false;//ca-regression : when call is Accepted on Gaming pad and end  from  headset the Gaming pad should restore back

                        FileLogger.WriteTraceInfo(4, "ValroBexUtils.HFP_CALL_ENDED ", "OnCopyData");
                        //If incoming call dialog is open, close it
                        if (Incmg != null)
                        {
                            if (Incmg.IsAlive && (incmgDlg != null))
                            {
                                incmgDlg._hideRequest = true;
                            }
                        }

                        if (InNotificationDlg != null)
                        {
                            if (InNotificationDlg.IsAlive)
                            {
                                dismisstoast = true;
                            }
                        }


                        //If incoming receive call dialog is open, close it
                        if (IncmgRec != null)
                        {
                            if (IncmgRec.IsAlive && (incmgDlgRec != null))
                            {
                                incmgDlgRec._hideRequest = true;
                            }
                        }

                        Phone_no = rm.GetString("IDS_UNKNOWN");
                    }
                    break;
                // HID is sent SCO_CONNECTED if enabled, the incoming-call UI closes, and a new
                // received-call dialog starts on its own thread.
                case ValroBexUtils.HFP_CALL_ACCEPTED:
                    if (ValroBexUtils.HID_ENABLE)
                    {
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SCO_CONNECTED);
                    }
                    FileLogger.WriteTraceInfo(4, "ValroBexUtils.HFP_CALL_ACCEPTED ", "OnCopyData");
                    isCallendorCallaccept = false;//ca-regression : when call is Accepted on Gaming pad and end  from  headset the Gaming pad should restore back

                    //If incoming call dialog is open, close it
                    if (Incmg != null)
                    {
                        if (Incmg.IsAlive && (incmgDlg != null))
                        {
                            incmgDlg._hideRequest = true;
                        }
                    }

                    if (InNotificationDlg != null)
                    {
                        if (InNotificationDlg.IsAlive)
                        {
                            dismisstoast = true;
                        }
                    }


                    //If incoming receive call dialog is open, close it
                    if (IncmgRec != null)
                    {
                        if (IncmgRec.IsAlive && (incmgDlgRec != null))
                        {
                            incmgDlgRec._hideRequest = true;
                        }
                    }

                    IncmgRec = new System.Threading.Thread(new System.Threading.ThreadStart(run_IncomingCallRec));
                    IncmgRec.SetApartmentState(System.Threading.ApartmentState.STA);
                    IncmgRec.Start();
                    break;

                //HID
                case ValroBexUtils.COPY_HIDCONNECTED:
                    // Store HID Status to registry
                    StoreHIDStatusToRegistry();

                    //Stop enable btn timer if it is running
                    hs.hid_enable_btn_timer.Stop();
                    //Start a timer for 20 secs to show reset button
                    hs.hid_reset_timer();

                    //enable the reset button whenever any profile connection is successful
                    getHomeSettingInstance().enable_reset_button(true);
                    // The status, timers and reset button changes above happen before the address
                    // check, as in the other connect cases.
                    FileLogger.WriteTraceInfo(1, "HID_CONNECTED (" + GetSerializedEvent() + ")Connection address  =" + deviceConnectionAddress, "OnCopyData");
                    LogDataToPCHM("BLUETOOTH Link: HID profile is ON. SystemTime: " + DateTime.Now);

                    // Same address check as for HFP; a mismatch sends HID_DISCONNECTED to the HID
                    // helper.
                    if (deviceConnectionAddress.Equals(hidConnectionAddress))
                    {
                        FileLogger.WriteTraceInfo(4, "HID connection request is from the same device connected to HFP", "OnCopyData");
                        SetHIDConnectionStatus(true);

                        if (!ValroBexUtils.HFP_ENABLE)
                        {
                            FileLogger.WriteTraceInfo(4, "HID is connected and HFP is NOT connected, Enable the toggle for HFF but in OFF state", "OnCopyData");
                            //set the on/off relavent flag for HFP to false before calling ENABLE BTN
                            HomeSettings.isHfpHandled = false;
                            hs.enable_HFP_Enable_Button(true);
                            hs.DoSwitchHFPSliderON(false);
                            HomeSettings.isHfpHandled = true;
                        }

                        if (!ValroBexUtils.A2DP_ENABLE)
                        {
                            FileLogger.WriteTraceInfo(4, "HID is connected and A2DP is NOT connected, Enable the toggle for A2DP but in OFF state", "OnCopyData");
                            //set the on/off relavent flag for A2DP to false before calling ENABLE BTN
                            HomeSettings.isA2dpHandled = false;
                            hs.enable_A2dp_Enable_Button(true);
                            hs.DoSwitchA2dpSliderON(false);
                            HomeSettings.isA2dpHandled = true;
                        }

                        // Sets HID_ENABLE, shows the HID dialog and makes this device the status
                        // text.
                        HandleHIDProfileConnected(msg);
                        StorePairedDeviceNameToRegistry(msg);
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "HID connection request is NOT from the same device connected to HFP", "OnCopyData");
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.HID_DISCONNECTED);
                    }

                    // HID-led relay. With HFP saved on, the event goes to HFP and stays pending
                    // for HFP's own report. With A2DP saved on instead, A2DP and HFP both get it.
                    // Otherwise the pending event is set to 0 and HFP and A2DP get UNLOCK_BT,
                    // whichever event was pending.
                    if ((GetSerializedEvent() == ValroBexUtils.UNLOCK_BT) ||
                        (GetSerializedEvent() == ValroBexUtils.RESUME_BT))
                    {

                        if ((ValroBexUtils.HFP_Prev_ENABLE == true) && (ValroBexUtils.HID_Prev_ENABLE == true))
                        {
                            FileLogger.WriteTraceInfo(4, "SendMessageToHFP(" + GetSerializedEvent() + ")", "OnCopyData");
                            ValroBexUtils.HFP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            System.Threading.Thread.Sleep(50);
                            ValroBexUtils.SendMessageToHFP(0, null, GetSerializedEvent());
                        }
                        else if ((ValroBexUtils.A2DP_Prev_ENABLE == true) && (ValroBexUtils.HID_Prev_ENABLE == true))
                        {
                            FileLogger.WriteTraceInfo(4, "SendMessageToA2DP(" + GetSerializedEvent() + ")", "OnCopyData");
                            ValroBexUtils.A2DP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            System.Threading.Thread.Sleep(50);
                            ValroBexUtils.SendMessageToA2dp(0, null, GetSerializedEvent());
                            ValroBexUtils.SendMessageToHFP(0, null, GetSerializedEvent());
                        }
                        else
                        {
                            SetSerializedEvent(0);
                            ValroBexUtils.A2DP_Prev_ENABLE = false;
                            ValroBexUtils.HFP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UNLOCK_BT);
                            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UNLOCK_BT);
                        }
                    }
                    //HANDLE A2DP_ANY_PROFILE RULE!!
                    if ((GetA2DPStatusFromRegistry() == true) && (a2dpEnableDone == true))
                    {
                        a2dpEnableDone = false;
                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UI_CONNECT);
                    }
                    //FOR SDP related issue
                    if (CheckMultipleSDPValue() == true)
                    {
                        // While SDP_VAR is 1, the A2DP and HFP disconnect reports are ignored.
                        // Here HID restarts its connection, SDP_VAR is set back to 0, and HFP and
                        // A2DP are asked to connect.
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.HID_PROFILE_START_CONNECTION);
                        ResetMultipleSDPValue();
                        ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UI_CONNECT);
                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UI_CONNECT);
                    }
                    break;

                case ValroBexUtils.COPY_HIDCONNECTED_ADDRESS:
                    FileLogger.WriteTraceInfo(4, "HID_CONNECTED_ADDRESS message received " + msg, "OnCopyData");
                    hidConnectionAddress = msg;
                    deviceConnectionAddress = CheckAndStorePairedDeviceAddress(hidConnectionAddress);
                    break;

                // An occupied report needs no action.
                case ValroBexUtils.COPY_HIDOCCUPIED:
                    break;

                case ValroBexUtils.COPY_HIDDISCONNECTED:
                    // Both HID dialogs are closed and HID_CONNECTION_STATE is written before any
                    // flag changes.
                    FileLogger.WriteTraceInfo(1, "HID_DISCONNECTED (" + GetSerializedEvent() + ")", "OnCopyData");
                    LogDataToPCHM("BLUETOOTH Link: HID profile is OFF. SystemTime: " + DateTime.Now);
                    CloseRouteInputDialog();
                    CloseHidConnectedDialog();
                    //Store HID Status to registry
                    StoreHIDStatusToRegistry();

                    // Same leader choice as on HID connect, but with A2DP saved on only A2DP gets
                    // the event.
                    if ((GetSerializedEvent() == ValroBexUtils.UNLOCK_BT) ||
                        (GetSerializedEvent() == ValroBexUtils.RESUME_BT))
                    {
                        if ((ValroBexUtils.HFP_Prev_ENABLE == true) && (ValroBexUtils.HID_Prev_ENABLE == true))
                        {
                            FileLogger.WriteTraceInfo(4, "SendMessageToHFP(" + GetSerializedEvent() + ")", "OnCopyData");
                            ValroBexUtils.HFP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            System.Threading.Thread.Sleep(50);
                            ValroBexUtils.SendMessageToHFP(0, null, GetSerializedEvent());
                        }
                        else if ((ValroBexUtils.A2DP_Prev_ENABLE == true) && (ValroBexUtils.HID_Prev_ENABLE == true))
                        {
                            FileLogger.WriteTraceInfo(4, "SendMessageToA2DP(" + GetSerializedEvent() + ")", "OnCopyData");
                            ValroBexUtils.A2DP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            System.Threading.Thread.Sleep(50);
                            ValroBexUtils.SendMessageToA2dp(0, null, GetSerializedEvent());
                        }
                        else
                        {
                            SetSerializedEvent(0);
                            ValroBexUtils.A2DP_Prev_ENABLE = false;
                            ValroBexUtils.HFP_Prev_ENABLE = false;
                            ValroBexUtils.HID_Prev_ENABLE = false;
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UNLOCK_BT);
                            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UNLOCK_BT);
                        }
                    }
                    //Stop enable btn timer if it is running
                    hs.hid_enable_btn_timer.Stop();
                    //Start a timer for 20 secs to show reset button
                    hs.hid_reset_timer();

                    SetHIDConnectionStatus(false);
                    hidConnectionAddress = null;

                    ValroBexUtils.HID_ENABLE = false;

                    // After a reset, the HID toggle is disabled, and with no other profile left,
                    // discovery restarts and the pairing is removed. Otherwise
                    // Handle_HID_Profile_Disconnected leaves the toggle usable.
                    if (ResetViews == true)
                    {
                        FileLogger.WriteTraceInfo(4, "Flag made to false", "OnCopyData");
                        hs.enable_HID_Enable_Button(false);
                        HomeSettings.isHidHandled = false;
                        hs.DoSwitchHIDSliderON(false);
                        HomeSettings.isHidHandled = true;
                        hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);

                        //Mapping => If there are no profiles ENABLED and connected => Start the Reset Timer..
                        if (!ValroBexUtils.HFP_ENABLE && !ValroBexUtils.A2DP_ENABLE)
                        {
                            hs.enable_reset_button(true);
                            hs.set_status_text(null);
                            reset_discoverable_timer();
                            flash_timer.Stop();
                            reset_discoverable_timer();
                            initialize_timer();
                            flash_timer.Start();
                        }
                        ResetPairedDeviceAddress();
                        ResetPairedDeviceName();
                    }
                    else
                    {
                        Handle_HID_Profile_Disconnected();
                    }
                    //Just pass even if its already running..
                    if ((GetA2DPStatusFromRegistry() == true) && (a2dpEnableDone == true))
                    {
                        a2dpEnableDone = false;
                        ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UI_CONNECT);
                    }
                    break;

                // UNREGISTER passes true, which closes the route dialog and sets NOT_ROUTED.
                // REGISTER passes false, which opens the dialog and sets ROUTED.
                case ValroBexUtils.COPY_HIDHOTKEYPRESSED_UNREGISTER:
                    Handle_HID_HotKey_pressed(true);
                    break;

                case ValroBexUtils.COPY_HIDHOTKEYPRESSED_REGISTER:
                    Handle_HID_HotKey_pressed(false);
                    break;

                case ValroBexUtils.HID_ENABLE_COMPLETED:
                    FileLogger.WriteTraceInfo(4, "HID_ENABLE_COMPLETED", "OnCopyData");
                    // Connect is requested only when HID_CONNECTION_STATE holds a value above 0.
                    if (GetHIDStatusFromRegistry() == true)
                    {
                        FileLogger.WriteTraceInfo(4, "Sending UI_CONNECT to HID", "OnCopyData");
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_CONNECT);
                    }
                    break;
                case ValroBexUtils.HFP_ENABLE_COMPLETED:
                    FileLogger.WriteTraceInfo(4, "HFP_ENABLE_COMPLETED", "OnCopyData");
                    // Connect is requested only when HFP_CONNECTION_STATE holds a value above 0.
                    // The wait below blocks the window thread for 2 seconds, and only when HID is
                    // also marked connected.
                    if (GetHFPStatusFromRegistry() == true)
                    {
                        //Add some delay to make sure the filter driver is loaded
                        if (GetHIDStatusFromRegistry() == true)
                        {
                            System.Threading.Thread.Sleep(2000);
                            FileLogger.WriteTraceInfo(4, "Sending UI_CONNECT to HFP", "OnCopyData");
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UI_CONNECT);
                        }
                        else
                        {
                            FileLogger.WriteTraceInfo(4, "Sending UI_CONNECT to HFP", "OnCopyData");
                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UI_CONNECT);
                        }
                    }
                    break;
                // ResetViews stays set until some profile connects. With any profile enabled, only
                // the idle toggles are disabled and the reset button is greyed; a later disconnect
                // of an enabled profile takes the ResetViews branch. With none enabled, the whole
                // UI resets at once. Either way speaker auto-connect is switched off and, when
                // KEYBOARD_TYPE_JP is set, key mapping is switched on and requested again.
                case ValroBexUtils.COPY_BTN_RESET:
                    //Revert the UI to Default state...
                    ResetViews = true;
                    if (ValroBexUtils.HID_ENABLE || ValroBexUtils.HFP_ENABLE || ValroBexUtils.A2DP_ENABLE)
                    {
                        hs.enable_reset_button(false);

                        if (!ValroBexUtils.HID_ENABLE)
                        {
                            hs.enable_HID_Enable_Button(false);
                            HomeSettings.isHidHandled = false;
                            hs.DoSwitchHIDSliderON(false);
                            HomeSettings.isHidHandled = true;
                            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);
                        }

                        if (!ValroBexUtils.HFP_ENABLE)
                        {
                            hs.enable_HFP_Enable_Button(false);
                            HomeSettings.isHfpHandled = false;
                            hs.DoSwitchHFPSliderON(false);
                            HomeSettings.isHfpHandled = true;
                            hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED);
                        }

                        if (!ValroBexUtils.A2DP_ENABLE)
                        {
                            hs.enable_A2dp_Enable_Button(false);
                            HomeSettings.isA2dpHandled = false;
                            hs.DoSwitchA2dpSliderON(false);
                            HomeSettings.isA2dpHandled = true;
                            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED);
                        }
                    }
                    else
                    {
                        DoUpdateUIforResetButtonAction();
                    }

                    getSpeakerSettingInstance().DoSwitchSpeakerSliderON(false);
                    getSpeakerSettingInstance().UpdateA2DPAutoConnectToRegistry(false);

                    if (ValroBexUtils.KEYBOARD_TYPE_JP)
                    {
                        getKeyboardSettingInstance().DoSwitchMappingSliderON(true);
                        getKeyboardSettingInstance().UpdateEnableMappingStatusToRegistry(true);
                        ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_MAPPING_REQ);
                    }
                    break;

                // Brings the window forward with the same minimize-restore toggle the tray uses.
                case ValroBexUtils.COPY_SPEAKER:
                    FileLogger.WriteTraceInfo(1, "APP_RESTORE", "OnCopyData");
                    this.WindowState = System.Windows.WindowState.Minimized;
                    this.WindowState = System.Windows.WindowState.Normal;
                    Show();
                    break;

                // A hidden window only gets the tray balloon; a visible window is left as it is.
                case ValroBexUtils.COPY_RESTORE:
                    {
                        if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
                        {
                            MainWindow.tray_icon.Visible = true;
                            MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                                                rm.GetString("IDS_TRAY_TEXT"), System.Windows.Forms.ToolTipIcon.Info);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the UI to its starting discovery state: profile timers restarted, all toggles
        /// off and disabled, indicators disabled, status blank, flash timer restarted, and the
        /// stored address and name removed.
        /// </summary>
        private void DoUpdateUIforResetButtonAction()
        {
            HomeSettings hs = getHomeSettingInstance();

            try
            {
                //Stop all enable/reset-timers
                hs.a2dp_enable_btn_timer.Stop();
                // The reset-timer calls share the try with the Stops, so an exception from any of
                // them skips the ones after it.
                hs.a2dp_reset_timer();
                hs.hfp_enable_btn_timer.Stop();
                hs.hfp_reset_timer();
                hs.hid_enable_btn_timer.Stop();
                hs.hid_reset_timer();
                FileLogger.WriteTraceInfo(4, "DoUpdateUIforResetButtonAction", "DoUpdateUIforResetButtonAction");
            }
            catch
            {
                FileLogger.WriteTraceInfo(4, "Reset timer exception", "DoUpdateUIforResetButtonAction");
            }

            //Set Status text to blank
            hs.set_status_text(null);

            //Make the Enable buttons as Unchecked!!
            hs.enable_HFP_Enable_Button(false);
            hs.enable_A2dp_Enable_Button(false);
            hs.enable_HID_Enable_Button(false);

            HomeSettings.isHfpHandled = false;
            HomeSettings.isHidHandled = false;
            HomeSettings.isA2dpHandled = false;

            hs.DoSwitchHFPSliderON(false);
            hs.DoSwitchA2dpSliderON(false);
            hs.DoSwitchHIDSliderON(false);

            HomeSettings.isHfpHandled = true;
            HomeSettings.isA2dpHandled = true;
            HomeSettings.isHidHandled = true;

            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);
            hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED);
            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED);
            reset_discoverable_timer();
            flash_timer.Stop();
            reset_discoverable_timer();

            //Resart Timer and start again
            initialize_timer();
            flash_timer.Start();

            ResetPairedDeviceAddress();
            ResetPairedDeviceName();
        }

        /// <summary>
        /// Leaves HID as an enabled but off toggle with a DISCONNECTED indicator. The paired name
        /// is shown again only when all three toggles are off, and a balloon appears when the
        /// window is hidden.
        /// </summary>
        private void Handle_HID_Profile_Disconnected()
        {
            //Show the device states in UI and update the tooltip to disconneted

            FileLogger.WriteTraceInfo(4, "Flag made to false", "Handle_HID_Profile_Disconnected");
            //Set the flags after "enableResetBtn"
            HomeSettings hs = getHomeSettingInstance();
            HomeSettings.isHidHandled = false;
            hs.DoSwitchHIDSliderON(false);
            HomeSettings.isHidHandled = true;

            //set indicator
            hs.enable_HID_Enable_Button(false);
            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);
            //set slider
            hs.enable_HID_Enable_Button(true);
            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISCONNECTED);

            //Set slideer info i.e paired device
            String sConnectDevice;

            if ((hs.hid_enable_btn.IsChecked == false) &&
                (hs.hfp_enable_btn.IsChecked == false) &&
                (hs.a2dp_enable_btn.IsChecked == false))
            {
                sConnectDevice = GetDeviceNameFromRegistry();
                if (sConnectDevice != null)
                {
                    hs.set_paired_status_text(sConnectDevice);
                }

            }
            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                                  rm.GetString("IDS_HID_BACKGROUND_DISCONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void ShowRouteInputDialogThread()
        {
            String DisplayMessage;
            String DisplayCaption;

            DisplayMessage = rm.GetString("IDS_HID_ROUTE_INPUT_MSG");
            DisplayCaption = rm.GetString("IDS_HID_PROFILE_DLG");

            MessageBoxButtons btn = MessageBoxButtons.OK;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;

            // When this window is not in front, the box is shown with DefaultDesktopOnly so it
            // appears on the active desktop; otherwise it is an ordinary owned box.
            if (Process.GetCurrentProcess().MainWindowHandle != GetForegroundWindow())
            {
                System.Windows.Forms.MessageBox.Show(DisplayMessage, DisplayCaption, btn, icon, MessageBoxDefaultButton.Button1,
                                                                          System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
                return;
            }

            System.Windows.Forms.MessageBox.Show(DisplayMessage, DisplayCaption, btn, icon);
        }

        /// <summary>
        /// Same close sequence as CloseHidConnectedDialog and the same caption, so either HID
        /// dialog can be closed by this lookup.
        /// </summary>
        private void CloseRouteInputDialog()
        {
            if (mRouteInputDlgThread != null && mRouteInputDlgThread.IsAlive)
            {
                mRouteInputDlgThread.Abort();
                mRouteInputDlgThread = null;
            }

            MessageHelper m1 = new MessageHelper();
            int RouteputInputhWnd = m1.getWindowId(null, rm.GetString("IDS_HID_PROFILE_DLG"));
            if (RouteputInputhWnd != 0)
            {
                SendMessage(RouteputInputhWnd, 0x0010, 0x0, 0x0);
            }
        }

        private void ShowRouteInputDialog()
        {
            // Closing first keeps at most one route dialog open.
            CloseRouteInputDialog();

            mRouteInputDlgThread = new System.Threading.Thread(new System.Threading.ThreadStart(ShowRouteInputDialogThread));
            mRouteInputDlgThread.SetApartmentState(System.Threading.ApartmentState.STA);
            mRouteInputDlgThread.Start();
        }

        private void Handle_HID_HotKey_pressed(bool aIsInputBlocked)
        {
            //Block the Routing input outside Call back thread - so that UI WILL BE RESPONSIVE always..,
            if (aIsInputBlocked)
            {
                CloseRouteInputDialog();
                //Set Routing Mode here..
                getHomeSettingInstance().set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_NOT_ROUTED);
            }
            else
            {
                ShowRouteInputDialog();
                //Set Routing Mode here..
                getHomeSettingInstance().set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_ROUTED);
            }
        }

        /// <summary>
        /// Keeps only the low 16 bits of the language ID. 0x411 sets KEYBOARD_TYPE_JP, 0x409 sets
        /// nothing, and any other ID sets KEYBOARD_TYPE_ENG_UK. This method never clears either
        /// flag.
        /// </summary>
        private void SetKeyboardTypeVar()
        {
            System.UInt16 wKeyboardType;

            wKeyboardType = (System.UInt16)GetSystemDefaultLangID();
            FileLogger.WriteTraceInfo(4, "GetSystemDefaultLangID =" + wKeyboardType, "SetKeyboardTypeVar");

            if (0x411 == wKeyboardType)
            {
                ValroBexUtils.KEYBOARD_TYPE_JP = true;
            }
            else if (0x409 != wKeyboardType)
            {
                ValroBexUtils.KEYBOARD_TYPE_ENG_UK = true;
            }
        }

        /// <summary>
        /// Sets the starting UI: ENABLE flags off, indicators disabled, sliders off and disabled,
        /// reset greyed. It then applies a smaller button font for the el-GR culture, restores the
        /// speaker slider from the registry and sends the keyboard type to HID.
        /// </summary>
        private void InitUtilityMainWindow()
        {
            ValroBexUtils.HID_ENABLE = false;
            ValroBexUtils.HFP_ENABLE = false;
            ValroBexUtils.A2DP_ENABLE = false;
            HomeSettings hs = getHomeSettingInstance();
            KeyboardSettings ks = getKeyboardSettingInstance();
            SpeakerSettings ss = getSpeakerSettingInstance();

            // Set default indicator status in main window

            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISABLED);
            hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED);
            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED);
            hs.set_status_text(null);
            hs.enable_reset_button(false);

            // set default no config state for each tog switches in UI
            hs.DoSwitchHFPSliderON(false);
            hs.DoSwitchA2dpSliderON(false);
            hs.DoSwitchHIDSliderON(false);

            //Current app state should be disabled
            hs.enable_HID_Enable_Button(false);
            hs.enable_HFP_Enable_Button(false);
            hs.enable_A2dp_Enable_Button(false);

            //Greek font size fix
            try
            {
                // Resources.Culture is null unless it has been set, in which case the current UI
                // culture decides.
                var culture = VelbeMex.Properties.Resources.Culture;
                if (culture == null)
                    culture = System.Globalization.CultureInfo.CurrentUICulture;
                if (String.Equals(culture.Name, "el-GR"))
                {
                    FileLogger.WriteTraceInfo(4, "Culture is Greek", "InitUtilityMainWindow");
                    // make Changes to UI font for every button of Home to get the required space
                    hs.hid_enable_btn_off_text.FontSize = 9.7;
                    hs.hid_enable_btn_on_text.FontSize = 9.7;
                    hs.hfp_enable_btn_off_text.FontSize = 9.7;
                    hs.hfp_enable_btn_on_text.FontSize = 9.7;
                    hs.a2dp_enable_btn_off_text.FontSize = 9.7;
                    hs.a2dp_enable_btn_on_text.FontSize = 9.7;
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, "Culture is Greek exception " + e.ToString(), "InitUtilityMainWindow");
            }

            if (ss.GetA2DPAutoConnectFromRegistry() == true)
            {
                ss.DoSwitchSpeakerSliderON(true);
            }
            else
            {
                ss.DoSwitchSpeakerSliderON(false);
            }

            // Sending keyboard type
            SendKeyboardTypeToHID(ks);
        }

        /// <summary>
        /// KEYBOARD_TYPE_JP wins over ENG_UK. With JP, a stored mapping value at or above
        /// KEYBOARD_MAPPING_ENABLED turns the slider on and requests mapping, and anything lower
        /// turns it off. With neither flag, HID is told mapping is not required.
        /// </summary>
        private void SendKeyboardTypeToHID(KeyboardSettings keyboardInstance)
        {
            if (ValroBexUtils.KEYBOARD_TYPE_JP)
            {
                //Support for JP INSTALLED UTILITY CASE
                //Store setting to registry
                if (keyboardInstance.GetEnableMappingStatusFromRegistry() >= ValroBexUtils.KEYBOARD_MAPPING_ENABLED)
                {
                    keyboardInstance.DoSwitchMappingSliderON(true);
                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_MAPPING_REQ);
                }
                else
                {
                    keyboardInstance.DoSwitchMappingSliderON(false);
                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_MAPPING_NOT_REQ);
                }
            }
            else if (ValroBexUtils.KEYBOARD_TYPE_ENG_UK == true)
            {
                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.KEYBOARD_TYPE_ENG_UK_IND);
                FileLogger.WriteTraceInfo(4, "KEYBOARD_TYPE_ENG_UK", "SendKeyboardTypeToHID");
            }
            else
            {
                ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UI_MAPPING_NOT_REQ);
                FileLogger.WriteTraceInfo(4, "UI_MAPPING_NOT_REQ", "SendKeyboardTypeToHID");
            }
        }

        /// <summary>
        /// Marks HID enabled, clears ResetViews, shows the HID toggle on with a NOT_ROUTED
        /// indicator, makes the device name the status text, ends discovery, opens the
        /// HID-connected dialog, and shows a balloon when the window is hidden.
        /// </summary>
        private void HandleHIDProfileConnected(String sConnectedDevicename)
        {
            FileLogger.WriteTraceInfo(4, "Flag made to true", "HandleHIDProfileConnected");
            ValroBexUtils.HID_ENABLE = true;
            ResetViews = false;
            HomeSettings hs = getHomeSettingInstance();

            HomeSettings.isHidHandled = false;
            hs.enable_HID_Enable_Button(true);
            hs.DoSwitchHIDSliderON(true);
            HomeSettings.isHidHandled = true;

            hs.set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_NOT_ROUTED);
            hs.set_status_text(sConnectedDevicename);
            reset_discoverable_timer();
            flash_timer.Stop();
            ShowHidConnectedDialog();

            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                            rm.GetString("IDS_HID_BACKGROUND_CONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Same steps as HandleHIDProfileConnected for A2DP, with a CONNECTED indicator and no
        /// dialog or status-text change.
        /// </summary>
        private void HandleA2dpProfileConnected()
        {
            ResetViews = false;
            ValroBexUtils.A2DP_ENABLE = true;
            HomeSettings hs = getHomeSettingInstance();

            HomeSettings.isA2dpHandled = false;
            hs.enable_A2dp_Enable_Button(true);
            hs.DoSwitchA2dpSliderON(true);
            HomeSettings.isA2dpHandled = true;

            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_CONNECTED);
            reset_discoverable_timer();
            flash_timer.Stop();

            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                            rm.GetString("IDS_A2DP_BACKGROUND_CONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }

        }

        /// <summary>
        /// Same steps as HandleA2dpProfileConnected, for HFP.
        /// </summary>
        private void HandleHFPProfileConnected()
        {
            ResetViews = false;
            ValroBexUtils.HFP_ENABLE = true;
            HomeSettings hs = getHomeSettingInstance();

            HomeSettings.isHfpHandled = false;
            hs.enable_HFP_Enable_Button(true);
            hs.DoSwitchHFPSliderON(true);
            HomeSettings.isHfpHandled = true;

            hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_CONNECTED);
            reset_discoverable_timer();
            flash_timer.Stop();

            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                            rm.GetString("IDS_HFP_BACKGROUND_CONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }

        }

        private void SetA2DPConnectionStatus(bool a2dpConnectionState)
        {
            a2dpConnectionStatus = a2dpConnectionState;
        }

        private bool GetA2DPConnectionStatus()
        {
            return a2dpConnectionStatus;
        }

        private void SetHFPConnectionStatus(bool hfpConnectionState)
        {
            hfpConnectionStatus = hfpConnectionState;
        }

        private bool GetHFPConnectionStatus()
        {
            return hfpConnectionStatus;
        }

        private void SetHIDConnectionStatus(bool hidConnectionState)
        {
            hidConnectionStatus = hidConnectionState;
        }

        private bool GetHIDConnectionStatus()
        {
            return hidConnectionStatus;
        }

        /// <summary>
        /// Returns the stored DEVICE_ADDRESS if there is one, so the first address reported after a
        /// reset becomes the pairing; otherwise it stores and returns the given address. If the key
        /// is null or anything throws, the given address comes back without being stored. Example:
        /// nothing stored, HFP reports A, then HID reports B. Both calls return A, so HID's connect
        /// report fails the address check.
        /// </summary>
        private string CheckAndStorePairedDeviceAddress(string deviceAddressToStore)
        {
            FileLogger.WriteTraceInfo(4, "CheckAndStorePairedDeviceAddressaddress to store = " + deviceAddressToStore, "CheckAndStorePairedDeviceAddress");
            String returnAddress;
            lock (thisLock)
            {
                returnAddress = null;
                FileLogger.WriteTraceInfo(4, "Inside lock", "CheckAndStorePairedDeviceAddress");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        returnAddress = (String)key.GetValue("DEVICE_ADDRESS");
                        FileLogger.WriteTraceInfo(4, "deviceAddressFromRegistry" + returnAddress, "CheckAndStorePairedDeviceAddress");
                        if (returnAddress == null)
                        {
                            FileLogger.WriteTraceInfo(4, "setting REGISTRY_DEVICE_ADDRESS to " + deviceAddressToStore, "CheckAndStorePairedDeviceAddress");
                            key.SetValue("DEVICE_ADDRESS", deviceAddressToStore, Microsoft.Win32.RegistryValueKind.String);
                            returnAddress = (String)key.GetValue("DEVICE_ADDRESS");
                        }
                        key.Close();
                    }
                    else
                    {
                        // If key doesnt exists..,
                        returnAddress = deviceAddressToStore;
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "CheckAndStorePairedDeviceAddress");
                    returnAddress = deviceAddressToStore;
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "CheckAndStorePairedDeviceAddress");
                    returnAddress = deviceAddressToStore;
                }
                FileLogger.WriteTraceInfo(4, "returning " + returnAddress, "CheckAndStorePairedDeviceAddress");
            }
            return returnAddress;
        }

        /// <summary>
        /// Deletes DEVICE_ADDRESS so the next address reported becomes the new pairing. A missing
        /// value leaves the registry unchanged.
        /// </summary>
        public void ResetPairedDeviceAddress()
        {
            String deviceAddressFromRegistry = null;

            FileLogger.WriteTraceInfo(4, "ResetPairedDeviceAddress", "ResetPairedDeviceAddress");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    deviceAddressFromRegistry = (String)key.GetValue("DEVICE_ADDRESS");
                    FileLogger.WriteTraceInfo(4, " deviceAddressFromRegistry" + deviceAddressFromRegistry, "ResetPairedDeviceAddress");
                    if (deviceAddressFromRegistry != null)
                    {
                        FileLogger.WriteTraceInfo(4, " deleting the value of REGISTRY_DEVICE_ADDRESS", "ResetPairedDeviceAddress");
                        key.DeleteValue("DEVICE_ADDRESS", false);
                        key.Close();
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetPairedDeviceAddress");
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetPairedDeviceAddress");
            }
        }

        /// <summary>
        /// Overwrites DEVICE_NAME on every accepted connect; the value read back afterwards is only
        /// logged.
        /// </summary>
        private void StorePairedDeviceNameToRegistry(string deviceNameToStore)
        {
            FileLogger.WriteTraceInfo(4, "StorePairedDeviceNameToRegistry", "StorePairedDeviceNameToRegistry");
            String returnDeviceName;
            lock (thisLock)
            {
                returnDeviceName = null;
                FileLogger.WriteTraceInfo(4, "Inside lock", "StorePairedDeviceNameToRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        FileLogger.WriteTraceInfo(4, "setting REGISTRY_DEVICE_NAME to " + deviceNameToStore, "StorePairedDeviceNameToRegistry");
                        key.SetValue("DEVICE_NAME", deviceNameToStore, Microsoft.Win32.RegistryValueKind.String);
                        returnDeviceName = (String)key.GetValue("DEVICE_NAME");
                        FileLogger.WriteTraceInfo(4, "device name from registry= " + returnDeviceName, "StorePairedDeviceNameToRegistry");
                        key.Close();
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "key is NULL could not set REGISTRY_DEVICE_NAME", "StorePairedDeviceNameToRegistry");
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StorePairedDeviceNameToRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StorePairedDeviceNameToRegistry");
                }
            }
        }

        /// <summary>
        /// Returns null when the value is missing or on any error, and callers treat null as no
        /// stored pairing. CreateSubKey means even this read creates the key if it is missing.
        /// </summary>
        public String GetDeviceNameFromRegistry()
        {
            String returnDeviceName;
            lock (thisLock)
            {
                returnDeviceName = null;
                FileLogger.WriteTraceInfo(4, "GetDeviceNameFromRegistry", "GetDeviceNameFromRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        returnDeviceName = (String)key.GetValue("DEVICE_NAME");
                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetDeviceNameFromRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetDeviceNameFromRegistry");
                }
            }
            return returnDeviceName;
        }

        /// <summary>
        /// Deletes DEVICE_NAME when present, so GetDeviceNameFromRegistry returns null until a
        /// device connects again.
        /// </summary>
        public void ResetPairedDeviceName()
        {
            String deviceNameFromRegistry = null;

            FileLogger.WriteTraceInfo(4, "ResetPairedDeviceAddress", "ResetPairedDeviceName");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    deviceNameFromRegistry = (String)key.GetValue("DEVICE_NAME");
                    FileLogger.WriteTraceInfo(4, " deviceNameFromRegistry" + deviceNameFromRegistry, "ResetPairedDeviceName");
                    if (deviceNameFromRegistry != null)
                    {
                        FileLogger.WriteTraceInfo(4, " deleting the value of REGISTRY_DEVICE_NAME", "ResetPairedDeviceName");
                        key.DeleteValue("DEVICE_NAME", false);
                        key.Close();
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetPairedDeviceName");
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "ResetPairedDeviceName");
            }
        }

        /// <summary>
        /// With RegistryValueKind.DWord the bool is stored as 1 or 0. GetHIDStatusFromRegistry
        /// reads it back as an int and treats anything above 0 as connected.
        /// </summary>
        private void StoreHIDStatusToRegistry()
        {
            FileLogger.WriteTraceInfo(4, "StoreHIDStatusToRegistry", "StoreHIDStatusToRegistry");
            lock (thisLock)
            {
                FileLogger.WriteTraceInfo(4, "Inside lock", "StoreHIDStatusToRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        FileLogger.WriteTraceInfo(4, "setting HID_CONNECTION_STATE to " + ValroBexUtils.HID_ENABLE, "StoreHIDStatusToRegistry");
                        key.SetValue("HID_CONNECTION_STATE", ValroBexUtils.HID_ENABLE, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "key is NULL could not set REGISTRY_DEVICE_NAME", "StoreHIDStatusToRegistry");
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreHIDStatusToRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreHIDStatusToRegistry");
                }
            }
        }

        /// <summary>
        /// Same as StoreHIDStatusToRegistry for A2DP_ENABLE; the only caller here is the quit path
        /// of window_Closing.
        /// </summary>
        private void StoreA2DPStatusToRegistry()
        {
            FileLogger.WriteTraceInfo(4, "StoreA2DPStatusToRegistry", "StoreA2DPStatusToRegistry");
            lock (thisLock)
            {
                FileLogger.WriteTraceInfo(4, "Inside lock", "StoreA2DPStatusToRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        FileLogger.WriteTraceInfo(4, "setting A2DP_CONNECTION_STATE to " + ValroBexUtils.A2DP_ENABLE, "StoreA2DPStatusToRegistry");
                        key.SetValue("A2DP_CONNECTION_STATE", ValroBexUtils.A2DP_ENABLE, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "key is NULL could not set REGISTRY_DEVICE_NAME", "StoreA2DPStatusToRegistry");
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreA2DPStatusToRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreA2DPStatusToRegistry");
                }
            }
        }

        /// <summary>
        /// Same as StoreHIDStatusToRegistry for HFP_ENABLE, written on HFP connect and disconnect
        /// and when quitting.
        /// </summary>
        private void StoreHFPStatusToRegistry()
        {
            FileLogger.WriteTraceInfo(4, "StoreHFPStatusToRegistry", "StoreHFPStatusToRegistry");
            lock (thisLock)
            {
                FileLogger.WriteTraceInfo(4, "Inside lock", "StoreHFPStatusToRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        FileLogger.WriteTraceInfo(4, "setting HFP_CONNECTION_STATE to " + ValroBexUtils.HFP_ENABLE, "StoreHFPStatusToRegistry");
                        key.SetValue("HFP_CONNECTION_STATE", ValroBexUtils.HFP_ENABLE, Microsoft.Win32.RegistryValueKind.DWord);
                        key.Close();
                    }
                    else
                    {
                        FileLogger.WriteTraceInfo(4, "key is NULL could not set REGISTRY_DEVICE_NAME", "StoreHFPStatusToRegistry");
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreHFPStatusToRegistry");

                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "StoreHFPStatusToRegistry");
                }
            }
        }

        /// <summary>
        /// True only for a stored int above 0. A missing value throws on the cast, is logged, and
        /// gives false.
        /// </summary>
        public bool GetHIDStatusFromRegistry()
        {
            bool returnValue;
            lock (thisLock)
            {
                returnValue = false;
                FileLogger.WriteTraceInfo(4, "GetHIDStatusFromRegistry", "GetHIDStatusFromRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        int enabled = (int)key.GetValue("HID_CONNECTION_STATE");
                        returnValue = (enabled > 0) ? true : false;
                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetHIDStatusFromRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetHIDStatusFromRegistry");
                }
            }
            return returnValue;
        }

        public bool GetHFPStatusFromRegistry()
        {
            bool returnValue;
            lock (thisLock)
            {
                returnValue = false;
                FileLogger.WriteTraceInfo(4, "GetHFPStatusFromRegistry", "GetHFPStatusFromRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        int enabled = (int)key.GetValue("HFP_CONNECTION_STATE");
                        returnValue = (enabled > 0) ? true : false;
                        key.Close();
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetHFPStatusFromRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetHFPStatusFromRegistry");
                }
            }
            return returnValue;
        }

        public bool GetA2DPStatusFromRegistry()
        {
            bool returnValue;
            lock (thisLock)
            {
                returnValue = false;
                FileLogger.WriteTraceInfo(4, "GetA2DPStatusFromRegistry", "GetA2DPStatusFromRegistry");
                try
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (key != null)
                    {
                        int enabled = (int)key.GetValue("A2DP_CONNECTION_STATE");
                        returnValue = (enabled > 0) ? true : false;
                        key.Close();
                    }

                }
                catch (System.UnauthorizedAccessException e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetA2DPStatusFromRegistry");
                }
                catch (Exception e)
                {
                    FileLogger.WriteTraceInfo(4, e.ToString(), "GetA2DPStatusFromRegistry");
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Leaves A2DP as an enabled but off toggle with a DISCONNECTED indicator; the caller has
        /// already cleared A2DP_ENABLE. The paired name returns to the status only when the HID and
        /// HFP toggles are both off.
        /// </summary>
        private void HandleA2dpProfileDisConnected()
        {
            string sConnectDevice = null;
            HomeSettings hs = getHomeSettingInstance();
            HomeSettings.isA2dpHandled = false;
            hs.enable_A2dp_Enable_Button(true);
            hs.DoSwitchA2dpSliderON(false);
            HomeSettings.isA2dpHandled = true;
            hs.set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISCONNECTED);

            if ((hs.hid_enable_btn.IsChecked == false) &&
                (hs.hfp_enable_btn.IsChecked == false))
            {
                sConnectDevice = GetDeviceNameFromRegistry();
                if (sConnectDevice != null)
                {
                    hs.set_paired_status_text(sConnectDevice);
                }

            }
            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                            rm.GetString("IDS_A2DP_BACKGROUND_DISCONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Mirror of HandleA2dpProfileDisConnected for HFP, clearing HFP_ENABLE itself and checking
        /// the HID and A2DP toggles.
        /// </summary>
        private void HandleHFPProfileDisConnected()
        {
            ValroBexUtils.HFP_ENABLE = false;
            string sConnectDevice = null;
            HomeSettings hs = getHomeSettingInstance();
            HomeSettings.isHfpHandled = false;
            hs.enable_HFP_Enable_Button(true);
            hs.DoSwitchHFPSliderON(false);
            HomeSettings.isHfpHandled = true;
            hs.set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISCONNECTED);

            if ((hs.hid_enable_btn.IsChecked == false) &&
                (hs.a2dp_enable_btn.IsChecked == false))
            {
                sConnectDevice = GetDeviceNameFromRegistry();
                if (sConnectDevice != null)
                {
                    hs.set_paired_status_text(sConnectDevice);
                }

            }
            if (!IsWindowVisible(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                MainWindow.tray_icon.Visible = true;
                MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"),
                                            rm.GetString("IDS_HFP_BACKGROUND_DISCONNECTED"), System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        /// <summary>
        /// Runs on InNotificationDlg. It shows a one-line toast and then polls dismisstoast every
        /// 20 ms; each pass also pushes an empty delegate onto the window's dispatcher at
        /// Background priority and waits for it. The loop ends on dismisstoast or when that
        /// dispatcher shuts down, and the toast is then hidden. The toast's own three events and
        /// the call-end, call-accepted and HFP-disconnect reports are what set the flag.
        /// </summary>
        public void CreateToastNofity()
        {

            //Translation Not Done for this field as this Toast Notification UI is part of windows 

            //get Toast template content => Input Type
            var toastXML = Windows.UI.Notifications.ToastNotificationManager.GetTemplateContent(Windows.UI.Notifications.ToastTemplateType.ToastText01);

            //get text node of the template selected
            var toastTextNodeList = toastXML.GetElementsByTagName("text");

            //append our message as text to the node list
            toastTextNodeList[0].AppendChild(toastXML.CreateTextNode(rm.GetString("IDS_INCOMING_CALL")));

            //new node representing the toast
            toast = new Windows.UI.Notifications.ToastNotification(toastXML);

            // Register the event handlers
            toast.Activated += ToastActivated;
            toast.Dismissed += ToastDismissed;
            toast.Failed += ToastFailed;

            //creating notifier
            toastNotifier = Windows.UI.Notifications.ToastNotificationManager.CreateToastNotifier("ObdeVo");
            //show the notification
            toastNotifier.Show(toast);

            dismisstoast = false;
            while (dismisstoast == false)
            {
                if (this.Dispatcher.HasShutdownStarted || this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new System.Threading.ThreadStart(delegate { }));
                }
                System.Threading.Thread.Sleep(20);
            }
            toastNotifier.Hide(toast);
        }
        /// <summary>
        /// Brings the incoming-call dialog forward on that dialog's own dispatcher, then ends the
        /// toast wait loop.
        /// </summary>
        private void ToastActivated(Windows.UI.Notifications.ToastNotification sender, object e)
        {
            if (Incmg != null)
            {
                if (Incmg.IsAlive)
                {
                    incmgDlg.Dispatcher.Invoke(() =>
                    {
                        incmgDlg.Activate();
                    });
                }
            }
            dismisstoast = true;
        }

        private void ToastDismissed(Windows.UI.Notifications.ToastNotification sender, Windows.UI.Notifications.ToastDismissedEventArgs e)
        {
            // The reason does not change the outcome; every dismissal ends the wait loop.
            switch (e.Reason)
            {
                case Windows.UI.Notifications.ToastDismissalReason.ApplicationHidden:
                    break;
                case Windows.UI.Notifications.ToastDismissalReason.UserCanceled:
                    break;
                case Windows.UI.Notifications.ToastDismissalReason.TimedOut:
                    break;
            }
            dismisstoast = true;
        }

        private void ToastFailed(Windows.UI.Notifications.ToastNotification sender, Windows.UI.Notifications.ToastFailedEventArgs e)
        {
            // A failed toast also ends the wait loop, so the thread does not poll forever.
            dismisstoast = true;

        }

        private void AboutButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AboutDialogPopup();
        }

        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ValroBexUtils.LaunchHelp();
        }

        /// <summary>
        /// Closes the helper dialogs first, then decides how to close. Outside shutdown and
        /// sign-out, with any profile enabled or a pairing stored, the user chooses: OK with the
        /// checkbox hides to the tray, OK without it quits, and Cancel stays. In every other case
        /// the application quits directly. Quitting deletes HFP_STATUS, stores the three connection
        /// states, sends UTILITY_CLOSED to each helper, closes help and shuts the application down.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FileLogger.WriteTraceInfo(4, "window_Closing", "window_Closing");
            MessageHelper m1 = new MessageHelper();

            CloseHidConnectedDialog();
            //KILL about dialog box of this main process
            if (aboutDlgThread != null)
            {
                aboutDlgThread.Abort();
                aboutDlgThread = null;
            }

            int dlgMessagehWnd = m1.getWindowId(null, rm.GetString("IDS_INFORMATION_DLG"));
            if (dlgMessagehWnd != 0)
            {
                IntPtr dlgMessagehWndPtr = new IntPtr(dlgMessagehWnd);
                // An open pin prompt is found by caption, and message 0x0111 is sent with its No
                // button's ID and handle; its own thread then stores the checkbox as usual.
                IntPtr btnPtr = GetDlgItem(dlgMessagehWndPtr, (Int32)System.Windows.Forms.DialogResult.No);
                if (btnPtr.ToInt32() != 0)
                {
                    SendMessage(dlgMessagehWnd, 0x0111, (Int32)System.Windows.Forms.DialogResult.No, btnPtr.ToInt32());
                }
            }


            int abouthWnd = m1.getWindowId(null, rm.GetString("IDS_VERSION_INF_DLG"));
            if (abouthWnd != 0)
            {
                SendMessage(abouthWnd, 0x0010, 0x0, 0x0);
            }

            // With isExitApp set, nothing below runs and the close continues normally.
            if ((isExitApp == false))
            {
                // Both halves of the OR share the not-shutdown, not-sign-out test; one then needs
                // any ENABLE flag, the other a stored device name. Example: a sign-out with HID on
                // makes both halves false, so the application quits without asking.
                if ((isSystemShutdowning == false && isSystemSignOut == false) && (ValroBexUtils.HID_ENABLE == true || ValroBexUtils.HFP_ENABLE == true || ValroBexUtils.A2DP_ENABLE == true)
                    || (isSystemShutdowning == false && isSystemSignOut == false && GetDeviceNameFromRegistry() != null)
                    )
                {
                    String DisplayMessage = rm.GetString("IDS_CLOSE_TRUCONNECT_ACTIVE");
                    String DisplayCaption = rm.GetString("IDS_CLOSE_APP_DLG");
                    String checkBoxCaption = rm.GetString("IDS_CLOSE_TRUCONNECT_RUN_BACKGROUND");
                    MessageBoxButtons btn = MessageBoxButtons.OKCancel;
                    MessageBoxIcon icon = MessageBoxIcon.Warning;



                    MessageBox mb = new MessageBox();
                    var result = mb.Show(System.Windows.Forms.DialogResult.None, checkBoxCaption, DisplayMessage, DisplayCaption, btn, icon);


                    if (result.ToString().Equals("OK"))
                    {
                        // Checkbox ticked: the close is cancelled and the application keeps
                        // running in the tray.
                        if (mb.m_bCheck)
                        {
                            e.Cancel = true;
                            this.Hide();
                            MainWindow.tray_icon.Visible = true;
                            MainWindow.tray_icon.ShowBalloonTip(1000, rm.GetString("IDS_TRUCONNECT_APP_NAME"), rm.GetString("IDS_TRAY_TEXT"), System.Windows.Forms.ToolTipIcon.Info);
                            return;
                        }
                        else
                        {
                            //If incoming call dialog is open, close it
                            if (Incmg != null)
                            {
                                if (Incmg.IsAlive && (incmgDlg != null))
                                {
                                    incmgDlg._hideRequest = true;
                                }
                            }

                            //If incoming receive call dialog is open, close it
                            if (IncmgRec != null)
                            {
                                if (IncmgRec.IsAlive && (incmgDlgRec != null))
                                {
                                    incmgDlgRec._hideRequest = true;
                                }
                            }

                            //Make Connection States to FALSE
                            UpdateHFPStatusToRegistry(false);

                            MainWindow.tray_icon.Visible = false;
                            StoreHIDStatusToRegistry();
                            StoreHFPStatusToRegistry();
                            StoreA2DPStatusToRegistry();

                            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UTILITY_CLOSED);
                            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UTILITY_CLOSED);
                            ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UTILITY_CLOSED);
                            ValroBexUtils.CloseHelpFile();
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    else
                    {//i.e cancel is pressed.
                        e.Cancel = true;
                        MainWindow.tray_icon.Visible = true;
                        return;
                    }
                }
                else
                {
                    //Make Connection States to FALSE
                    UpdateHFPStatusToRegistry(false);

                    MainWindow.tray_icon.Visible = false;
                    StoreHIDStatusToRegistry();
                    StoreHFPStatusToRegistry();
                    StoreA2DPStatusToRegistry();

                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.UTILITY_CLOSED);
                    ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.UTILITY_CLOSED);
                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.UTILITY_CLOSED);
                    ValroBexUtils.CloseHelpFile();
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }

        private int GetSerializedEvent()
        {
            return mSerializedEvent;
        }

        private void SetSerializedEvent(int cur_event)
        {
            mSerializedEvent = cur_event;
        }

        private void SetLockStatus(bool isLocked)
        {
            mLockStatus = isLocked;
        }

        private bool GetLockStatus()
        {
            return mLockStatus;
        }

        /// <summary>
        /// Marshaled as a pointer to a single size field; the constructor fills it, since
        /// BluetoothFindFirstRadio checks that field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class BluetoothFindRadioParams
        {
            public uint dwSize;

            public BluetoothFindRadioParams()
            {
                dwSize = 4;
            }
        }

        /// <summary>
        /// Owns the handle from the radio search. The runtime calls ReleaseHandle once on disposal,
        /// which closes the search. 0 and -1 count as invalid, which is what IsInvalid reports to
        /// the callers.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        public sealed class SafeBluetoothRadioFindHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [DllImport("Irprops.cpl")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            private static extern bool BluetoothFindRadioClose(IntPtr hFind);

            private SafeBluetoothRadioFindHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return BluetoothFindRadioClose(handle);
            }
        }

        /// <summary>
        /// Layout for radio information with a fixed 248-character name buffer; CharSet.Unicode
        /// makes that buffer UTF-16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BluetoothRadioInfo
        {
            public const int BLUETOOTH_MAX_NAME_SIZE = 248;
            public uint dwSize;
            public ulong address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BLUETOOTH_MAX_NAME_SIZE)]
            public string szName;
            public uint ulClassOfDevice;
            public ushort lmpSubversion;
            public ushort manufacturer;
        }

        /// <summary>
        /// Header of a WM_COPYDATA payload; WndProc only reads lpData, which points at the sender's
        /// MESSAGE_INFO.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Used both to build the registration filter and to read arrival and removal data. Name
        /// holds only the first character of the variable-length name, so the marshaled size covers
        /// just the fixed part.
        /// </summary>
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Name;
        }

        /// <summary>
        /// Must match the sender's layout exactly: an int ID followed by a 128-character inline
        /// string buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MESSAGE_INFO
        {
            public int mMessageID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Message;
        }

        /// <summary>
        /// The common header of device broadcasts; its three ints match the first three fields of
        /// DevBroadcastDeviceinterface.
        /// </summary>
        private struct _DEV_BROADCAST_HDR
        {
            internal int dbch_size;
            internal int dbch_devicetype;
            internal int dbch_reserved;
        }

}
}
