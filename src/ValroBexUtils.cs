using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VelbeMex
{
    /// <summary>
    /// State shared by the panes and the main window, the ids of the WM_COPYDATA messages
    /// exchanged with the three profile helpers and with this utility's own window, and the help
    /// file. Windows are found by their titles, so a helper that is not running makes a send a
    /// no-op.
    /// </summary>
    public static class ValroBexUtils
    {
        public enum HID_Connection_Indicator
        {
            HID_DISABLED,
            HID_ROUTED,
            HID_NOT_ROUTED,
            HID_DISCONNECTED
        }

        public enum HFP_Connection_Indicator
        {
            HFP_DISABLED,
            HFP_CONNECTED,
            HFP_DISCONNECTED
        }

        public enum A2DP_Connection_Indicator
        {
            A2DP_DISABLED,
            A2DP_CONNECTED,
            A2DP_DISCONNECTED
        }

        public static bool HID_ENABLE = false;
        public static bool HFP_ENABLE = false;
        public static bool A2DP_ENABLE = false;
        /// <summary>
        /// Snapshot of the ENABLE flags taken at suspend or lock, read by the ordered resume and
        /// unlock chain.
        /// </summary>
        public static bool HID_Prev_ENABLE = false;
        public static bool HFP_Prev_ENABLE = false;
        public static bool A2DP_Prev_ENABLE = false;
        public static bool KEYBOARD_TYPE_JP = false;
        public static bool KEYBOARD_TYPE_ENG_UK = false;

        /// <summary>
        /// Stored key mapping state that means mapping on.
        /// </summary>
        public const int KEYBOARD_MAPPING_ENABLED = 1;

        // Sent to this utility's main window. App sends 32 (WM_UISHOW) and 31 (WM_UIALREADYSHOW)
        // from a second start; the Reset button sends NIT_RESET_SERVICE.
        public const int COPY_RESTORE = 31;
        public const int COPY_SPEAKER = 32;
        public const int COPY_BTN_RESET = CommandID.NIT_RESET_SERVICE;

        // Reports from the HID helper
        public const int COPY_HIDCONNECTED = 40;
        public const int COPY_HIDDISCONNECTED = 41;
        public const int COPY_HIDCONNECTED_ADDRESS = 42;
        public const int COPY_HIDOCCUPIED = 43;
        public const int COPY_HIDHOTKEYPRESSED_REGISTER = 44;
        public const int COPY_HIDHOTKEYPRESSED_UNREGISTER = 45;
        public const int HID_ENABLE_COMPLETED = 46;

        // Reports from the HFP helper
        public const int COPY_HFPCONNECTED = 50;
        public const int COPY_HFPDISCONNECTED = 51;
        public const int COPY_HFPCONNECTED_ADDRESS = 52;
        public const int HFP_ENABLE_COMPLETED = 53;
        public const int HFP_INCOMING_CALL_STARTED = 54;
        public const int HFP_CALL_ACCEPTED = 55;
        public const int HFP_CALL_ENDED = 56;
        public const int COPY_PHONENO_INCOMMING = 57;

        // Reports from the A2DP helper
        public const int COPY_A2DPCONNECTED = 60;
        public const int COPY_A2DPDISCONNECTED = 61;
        public const int COPY_A2DPCONNECTED_ADDRESS = 62;
        public const int COPY_A2DP_ENDED = 63;

        // Commands to the helpers
        public const int UI_ENABLED_HID = 100;
        public const int UI_ENABLED_HFP = 101;
        public const int UI_ENABLED_A2DP = 102;
        public const int UI_CONNECT = 103;
        public const int SRV_CONN_ON_OFF_BUTTON = 104;
        public const int SRV_DISCONNECT_BUTTON = 105;
        public const int SRV_CONN_TIMEOUT = 106;
        public const int SRV_RESET = 107;
        public const int HID_DISCONNECTED = 108;
        public const int HFP_DISCONNECTED = 109;
        public const int HID_PROFILE_START_CONNECTION = 110;
        public const int SCO_CONNECTED = 111;
        public const int UI_MAPPING_REQ = 112;
        public const int UI_MAPPING_NOT_REQ = 113;
        public const int KEYBOARD_TYPE_ENG_UK_IND = 114;
        public const int BT_ON = 115;
        public const int BT_OFF = 116;
        public const int SLEEP_BT = 117;
        public const int RESUME_BT = 118;
        public const int LOCK_BT = 119;
        public const int UNLOCK_BT = 120;
        public const int UTILITY_CLOSED = 121;

        private const int HH_DISPLAY_TOPIC = 0x0000;
        private const int HH_CLOSE_ALL = 0x0012;

        [DllImport("hhctrl.ocx", CharSet = CharSet.Unicode)]
        private static extern IntPtr HtmlHelpW(IntPtr hwndCaller, String pszFile, int uCommand, IntPtr dwData);

        public static void SendMessageToHID(int wParam, String msg, int messageId)
        {
            SendMessageToWindow("ValroBex_HIDDevUtility", wParam, msg, messageId);
        }

        public static void SendMessageToHFP(int wParam, String msg, int messageId)
        {
            SendMessageToWindow("ValroBex_HFPDevUtility", wParam, msg, messageId);
        }

        public static void SendMessageToA2dp(int wParam, String msg, int messageId)
        {
            SendMessageToWindow("ValroBex_A2DPDevUtility", wParam, msg, messageId);
        }

        /// <summary>
        /// The main window carries the application name as its title, also while it is hidden in
        /// the tray, and a second start finds the first one's window the same way.
        /// </summary>
        public static void SendMessageToSelf(int messageId)
        {
            SendMessageToWindow(Properties.Resources.IDS_TRUCONNECT_APP_NAME, 0, null, messageId);
        }

        private static void SendMessageToWindow(String windowName, int wParam, String msg, int messageId)
        {
            MessageHelper helper = new MessageHelper();
            helper.sendWindowsStringMessage(helper.getWindowId(null, windowName), wParam, msg ?? "", messageId);
        }

        /// <summary>
        /// Shows the help file that lies beside the executable.
        /// </summary>
        public static void LaunchHelp()
        {
            HtmlHelpW(IntPtr.Zero, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObdeVo.chm"), HH_DISPLAY_TOPIC, IntPtr.Zero);
        }

        public static void CloseHelpFile()
        {
            HtmlHelpW(IntPtr.Zero, null, HH_CLOSE_ALL, IntPtr.Zero);
        }
    }
}
