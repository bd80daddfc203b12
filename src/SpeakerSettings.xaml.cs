using System;
using System.Windows;
using System.Windows.Controls;

namespace VelbeMex
{
    /// <summary>
    /// Speaker pane: A2DP auto-connect on or off, stored per user.
    /// </summary>
    public partial class SpeakerSettings : UserControl
    {
        private ValroBexSlider speaker_slider;

        public SpeakerSettings()
        {
            InitializeComponent();

            speaker_slider = new ValroBexSlider()
            {
                TosSliderThumbPosition = 0.0f,
            };

            speaker_btn.DataContext = speaker_slider;
        }

        public void DoSwitchSpeakerSliderON(bool aValue)
        {
            if (aValue)
            {
                speaker_slider.TosSliderThumbPosition = 1;
            }
            else
            {
                speaker_slider.TosSliderThumbPosition = 0;
            }
        }

        public void UpdateA2DPAutoConnectToRegistry(bool enabled)
        {
            FileLogger.WriteTraceInfo(4, "UpdateA2DPAutoConnectToRegistry is " + enabled, "UpdateA2DPAutoConnectToRegistry");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    key.SetValue("A2DP_AUTO_CONNECT", enabled, Microsoft.Win32.RegistryValueKind.DWord);
                    key.Close();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateA2DPAutoConnectToRegistry");
            }
        }

        /// <summary>
        /// A missing value reads as off, the state the reset stores.
        /// </summary>
        public bool GetA2DPAutoConnectFromRegistry()
        {
            bool returnValue = false;
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    returnValue = (int)key.GetValue("A2DP_AUTO_CONNECT", 0) > 0;
                    key.Close();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "GetA2DPAutoConnectFromRegistry");
            }
            return returnValue;
        }

        private void speaker_btn_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            speaker_btn.IsChecked = e.NewValue > 0;
            UpdateA2DPAutoConnectToRegistry(e.NewValue > 0);
        }
    }
}
