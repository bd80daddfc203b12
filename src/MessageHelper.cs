/*
 * Sends window messages to other processes through User32 using integer window handles.
 * sendWindowsStringMessage copies a message ID and up to 128 characters into unmanaged memory and
 * delivers them with WM_COPYDATA. sendWindowsMessage and sendWindowsMessageEx send plain integer
 * parameters. FindWindow, getWindowId and GetWnd supply target handles. Every send method skips
 * handles of zero or less and returns 0 in that case; otherwise it returns the SendMessage result.
 */
using System;
using System.Runtime.InteropServices;

namespace VelbeMex
{
    class MessageHelper
    {
        public const int WM_USER = 0x0400;

        [DllImport("User32.dll")]
        private static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Returns 0 when no window matches, which the send methods then treat as "do not send".
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(String lpClassName, String lpWindowName);

        [DllImport("User32.dll")]
        public static extern int SendMessage(
            int hWnd, // handle to destination window
            int Msg,  // message
            int wParam,  // first message parameter
            ref COPYDATASTRUCT lParam // second message parameter
            );

        [DllImport("User32.dll")]
        public static extern int PostMessage(
            int hWnd, // handle to destination window
            int Msg,  // message
            int wParam,  // first message parameter
            ref COPYDATASTRUCT lParam // second message parameter
            );

        [DllImport("User32.dll")]
        public static extern int SendMessage(
            int hWnd, // handle to destination window
            int Msg,  // message
            int wParam,  // first message parameter
            int lParam // second message parameter
            );

        [DllImport("User32.dll")]
        public static extern int PostMessage(
            int hWnd, // handle to destination window
            int Msg,  // message
            int wParam,  // first message parameter
            int lParam // second message parameter
            );

        [DllImport("User32.dll")]
        public static extern Boolean SetForegroundWindow(int hWnd);

        [DllImport("user32.dll")]
        public static extern int GetForegroundWindow();

        public bool bringAppToFront(int hWnd)
        {
            return SetForegroundWindow(hWnd);
        }
        /// <summary>
        /// Field order of the Win32 COPYDATASTRUCT that WM_COPYDATA expects in lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        // The same layout as the receivers' MESSAGE_INFO: WM_COPYDATA copies only the cbData
        // bytes, so the text travels inline and not as a pointer.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MESSAGE_INFO
        {
            public int mMessageID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String lpData;
        }

        public int sendWindowsStringMessage(int hWnd, int wParam, String msg, int aMessageID)
        {
            int result = 0;

            if (hWnd > 0)
            {
                MessageHelper.MESSAGE_INFO info = new MessageHelper.MESSAGE_INFO();

                info.mMessageID = aMessageID;
                info.lpData = msg;
                // StructureToPtr copies the ID and the text into the block; ByValTStr cuts text
                // that is too long so it fits the 128-character field.
                IntPtr dataptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(info));
                Marshal.StructureToPtr(info, dataptr, false);

                Byte[] sarr = System.Text.Encoding.Default.GetBytes(msg);
                MessageHelper.COPYDATASTRUCT cds;
                // The ID travels twice: in dwData and inside the copied structure, which is where
                // the receivers read it.
                cds.dwData = (IntPtr)aMessageID;
                cds.lpData = dataptr;
                // The struct size: a 4-byte int + 128 Unicode characters = 260 bytes.
                cds.cbData = Marshal.SizeOf(typeof(MessageHelper.MESSAGE_INFO));

                // SendMessage waits until the receiver has handled the message, so freeing the
                // block on the next line happens only after the data has been copied and read.
                result = SendMessage(hWnd, AppConst.WM_COPYDATA, wParam, ref cds);
                Marshal.FreeCoTaskMem(dataptr);
            }

            return result;
        }

        public int sendWindowsMessage(int hWnd, int Msg, int wParam, int lParam)
        {

            int result = 0;

            if (hWnd > 0)
            {
                result = SendMessage(hWnd, Msg, wParam, lParam);
            }

            return result;
        }

        /// <summary>
        /// Takes the same steps as sendWindowsMessage.
        /// </summary>
        public int sendWindowsMessageEx(int hWnd, int Msg, int wParam, int lParam)
        {

            int result = 0;

            if (hWnd > 0)
            {
                result = SendMessage(hWnd, Msg, wParam, lParam);
            }

            return result;
        }


        public int getWindowId(String className, String windowName)
        {
            return MessageHelper.FindWindow(className, windowName);
        }

        /// <summary>
        /// GetProcessById throws when no process has that ID. A process without a main window
        /// yields 0, which the send methods skip.
        /// </summary>
        public int GetWnd(int processID)
        {
            System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(processID);
            int hwnd = p.MainWindowHandle.ToInt32();
            p.Dispose();

            return hwnd;
        }
    }
}
