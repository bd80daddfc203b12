/*
 * Incoming-call window that receives the caller's number in WM_COPYDATA messages through a hook on
 * its own window handle. It reports the user's choice with ValroBexUtils.SendMessageToHFP, using
 * code 8 for accept and 9 for decline. ShowHandlerDialog blocks its caller and keeps the
 * dispatcher pumping until HideHandlerDialog sets _hideRequest. HideHandlerDialog also sets the
 * shared MainWindow.isCallendorCallaccept flag, so closing the window after an answer sends no
 * extra decline.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.InteropServices;

namespace VelbeMex
{
    public partial class IncomingDialog : Window
    {
        private const int HFP_INCOMING_NUMBER = 10;
        private const int WM_CLOSE = 0x0010;
        private const int MSG_PHONE_NUMBER = 208;
        private const int HFP_CALL_ACCEPT = 8;
        private const int HFP_CALL_DECLINE = 9;
        public bool _hideRequest = false;
        private UIElement _parent;

        /// <summary>
        /// Text shown by the dialog, set by ShowHandlerDialog, with an empty string as the default.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
             "Message", typeof(String), typeof(IncomingDialog), new UIPropertyMetadata(String.Empty));

        public String Message
        {
            get { return (String)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Same field order as the Win32 COPYDATASTRUCT that arrives in lParam with WM_COPYDATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Must match the sender's MESSAGE_INFO in MessageHelper: an ID followed by up to 128
        /// characters stored inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MESSAGE_INFO
        {
            public int mMessageID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String Message;
        }

        public IncomingDialog()
        {
            this.InitializeComponent();
            this.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// The hook can only be added here because the HWND first exists at this point; the
        /// constructor is too early.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr HWND = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(HWND);
            source.AddHook(new HwndSourceHook(WndProc));
            MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(title_MouseLeftButtonDown);
        }

        private void title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_CLOSE:
                    {
                        // Closing an unanswered call declines it. For example, closing from the
                        // title bar before pressing a button sends 9. handled stays false, so the
                        // normal close still goes ahead.
                        if (MainWindow.isCallendorCallaccept == false)
                        {
                            ValroBexUtils.SendMessageToHFP(0, null, HFP_CALL_DECLINE);
                        }
                    }
                    break;
                case AppConst.WM_COPYDATA:
                    {
                        MESSAGE_INFO info = new MESSAGE_INFO();
                        // A payload that fails to unmarshal is dropped silently, but the message
                        // is still marked handled.
                        try
                        {
                            COPYDATASTRUCT cs = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                            info = (MESSAGE_INFO)Marshal.PtrToStructure(cs.lpData, typeof(MESSAGE_INFO));
                            OnCopyData(info.mMessageID, info.Message);
                        }
                        catch (Exception)
                        {
                        }
                        handled = true;
                    }
                    break;
                default:
                    {
                        handled = false;
                    }
                    break;
            }
            // Always returns zero, whichever message arrived.
            return IntPtr.Zero;
        }

        private void OnCopyData(int aArgs, String msg)
        {
            switch (aArgs)
            {
                // ID 208 shows the number and also stores it in the static MainWindow.Phone_no;
                // any other ID is ignored.
                case MSG_PHONE_NUMBER:
                    PhoneNo.Text = msg;
                    MainWindow.Phone_no = msg;
                    break;
                default:
                    break;
            }
        }

        public void SetParent(UIElement parent)
        {
            this._parent = parent;
        }

        public bool ShowHandlerDialog(String message)
        {
            this.Message = message;
            this.Visibility = System.Windows.Visibility.Visible;
            this.Topmost = true;
            this._hideRequest = false;
            // The empty Background-priority Invoke lets pending input and rendering run first, so
            // the window stays responsive while the caller waits. Sleep(20) limits CPU use, and
            // dispatcher shutdown also ends the wait. The method returns true in every case.
            while (this._hideRequest == false)
            {
                if (this.Dispatcher.HasShutdownStarted ||
                    this.Dispatcher.HasShutdownFinished)
                {
                    break;
                }
                this.Dispatcher.Invoke(
                     DispatcherPriority.Background,
                     new ThreadStart(delegate { }));
                Thread.Sleep(20);
            }
            return true;
        }

        public void HideHandlerDialog()
        {
            // Setting the flag before Close means a WM_CLOSE reaching WndProc afterwards sends no
            // decline.
            MainWindow.isCallendorCallaccept = true;
            this._hideRequest = true;
            this.Close();
        }

        /// <summary>
        /// Hides the dialog first so that its close path declines nothing, then sends the accept.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            HideHandlerDialog();
            ValroBexUtils.SendMessageToHFP(0, null, HFP_CALL_ACCEPT);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HideHandlerDialog();
            ValroBexUtils.SendMessageToHFP(0, null, HFP_CALL_DECLINE);
        }
    }
}
