using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VelbeMex
{
    /// <summary>
    /// The system message box with a check box added under its text. A WH_CBT hook on the calling
    /// thread adds the check box when the box activates and reads it before the box is destroyed,
    /// so the box keeps its standard buttons and their ids.
    /// </summary>
    class MessageBox
    {
        public bool m_bCheck = false;

        private const int WH_CBT = 5;
        private const int HCBT_DESTROYWND = 4;
        private const int HCBT_ACTIVATE = 5;
        private const int WM_SETFONT = 0x0030;
        private const int WM_GETFONT = 0x0031;
        private const int BM_GETCHECK = 0x00F0;
        private const int BST_CHECKED = 1;
        private const int BS_AUTOCHECKBOX = 0x0003;
        private const int WS_TABSTOP = 0x00010000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CHILD = 0x40000000;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, String lpClassName, String lpWindowName, int dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        private HookProc m_hookProc;
        private IntPtr m_hHook = IntPtr.Zero;
        private IntPtr m_hBox = IntPtr.Zero;
        private IntPtr m_hCheckBox = IntPtr.Zero;
        private String m_checkBoxText;

        /// <summary>
        /// Returns the button the user chose; m_bCheck then tells whether the box was ticked.
        /// </summary>
        public DialogResult Show(DialogResult defaultResult, String checkBoxText, String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            m_checkBoxText = checkBoxText;
            // Kept in a field so the delegate lives as long as the hook.
            m_hookProc = new HookProc(CbtHookProc);
            m_hHook = SetWindowsHookEx(WH_CBT, m_hookProc, IntPtr.Zero, GetCurrentThreadId());
            try
            {
                return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
            }
            finally
            {
                UnhookWindowsHookEx(m_hHook);
            }
        }

        /// <summary>
        /// The first window activated on this thread after Show is the box itself.
        /// </summary>
        private IntPtr CbtHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == HCBT_ACTIVATE && m_hBox == IntPtr.Zero)
            {
                m_hBox = wParam;
                AddCheckBox();
            }
            else if (nCode == HCBT_DESTROYWND && wParam == m_hBox)
            {
                m_bCheck = (SendMessage(m_hCheckBox, BM_GETCHECK, IntPtr.Zero, IntPtr.Zero).ToInt32() == BST_CHECKED);
            }
            return CallNextHookEx(m_hHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// Puts the check box below the box's content, one line high with a line of margin, and
        /// grows the box to fit it.
        /// </summary>
        private void AddCheckBox()
        {
            IntPtr hFont = SendMessage(m_hBox, WM_GETFONT, IntPtr.Zero, IntPtr.Zero);
            Size textSize;
            using (Font font = Font.FromHfont(hFont))
            {
                textSize = TextRenderer.MeasureText(m_checkBoxText, font);
            }
            int margin = textSize.Height;
            int checkBoxWidth = SystemInformation.MenuCheckSize.Width * 2 + textSize.Width;
            int checkBoxHeight = textSize.Height * 3 / 2;

            RECT client;
            RECT frame;
            GetClientRect(m_hBox, out client);
            GetWindowRect(m_hBox, out frame);

            m_hCheckBox = CreateWindowEx(0, "BUTTON", m_checkBoxText, WS_CHILD | WS_VISIBLE | WS_TABSTOP | BS_AUTOCHECKBOX,
                margin, client.Bottom, checkBoxWidth, checkBoxHeight, m_hBox, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            SendMessage(m_hCheckBox, WM_SETFONT, hFont, new IntPtr(1));

            int frameWidth = frame.Right - frame.Left;
            int width = Math.Max(frameWidth, checkBoxWidth + 2 * margin + frameWidth - client.Right);
            SetWindowPos(m_hBox, IntPtr.Zero, 0, 0, width, frame.Bottom - frame.Top + checkBoxHeight + margin / 2, SWP_NOMOVE | SWP_NOZORDER);
        }
    }
}
