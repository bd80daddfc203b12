using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace VelbeMex
{
    /// <summary>
    /// Shows the call in progress, after an incoming call was accepted, with the caller's number.
    /// </summary>
    public partial class IncommingDialogReceived : Window
    {
        private const int HFP_CALL_DECLINE = 9;
        public bool _hideRequest = false;

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
             "Message", typeof(String), typeof(IncommingDialogReceived), new UIPropertyMetadata(String.Empty));

        public String Message
        {
            get { return (String)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public IncommingDialogReceived()
        {
            this.InitializeComponent();
            PhoneNo.Text = MainWindow.Phone_no;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        private void title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Blocks the caller until _hideRequest is set or the dispatcher shuts down, as
        /// IncomingDialog.ShowHandlerDialog does.
        /// </summary>
        public bool ShowHandlerDialog(String message)
        {
            this.Message = message;
            this.Visibility = System.Windows.Visibility.Visible;
            this.Topmost = true;
            this._hideRequest = false;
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
            MainWindow.isCallendorCallaccept = true;
            this._hideRequest = true;
            this.Close();
        }

        /// <summary>
        /// Ends the call with the hang-up that IncomingDialog sends as its decline.
        /// </summary>
        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            HideHandlerDialog();
            ValroBexUtils.SendMessageToHFP(0, null, HFP_CALL_DECLINE);
        }
    }
}
