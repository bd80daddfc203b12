using System;
using System.Windows;
using System.Windows.Controls;

namespace VelbeMex
{
    /// <summary>
    /// Keyboard pane, shown on Japanese systems: key mapping of the Japanese keyboard on or off,
    /// stored per user and sent to the HID helper.
    /// </summary>
    public partial class KeyboardSettings : UserControl
    {
        private ValroBexSlider mapping_slider;

        public KeyboardSettings()
        {
            InitializeComponent();

            mapping_slider = new ValroBexSlider()
            {
                TosSliderThumbPosition = 0.0f,
            };

            mapping_btn.DataContext = mapping_slider;
        }

        public void DoSwitchMappingSliderON(bool aValue)
        {
            if (aValue)
            {
                mapping_slider.TosSliderThumbPosition = 1;
            }
            else
            {
                mapping_slider.TosSliderThumbPosition = 0;
            }
        }

        public void UpdateEnableMappingStatusToRegistry(bool enabled)
        {
            FileLogger.WriteTraceInfo(4, "UpdateEnableMappingStatusToRegistry is " + enabled, "UpdateEnableMappingStatusToRegistry");
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    key.SetValue("KEYBOARD_MAPPING", enabled, Microsoft.Win32.RegistryValueKind.DWord);
                    key.Close();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "UpdateEnableMappingStatusToRegistry");
            }
        }

        /// <summary>
        /// A missing value reads as mapping on, the state a new install starts in and the reset
        /// returns to.
        /// </summary>
        public int GetEnableMappingStatusFromRegistry()
        {
            int returnValue = ValroBexUtils.KEYBOARD_MAPPING_ENABLED;
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Solvimex\\BluetoothStack\\V1.0\\TruConnect", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    returnValue = (int)key.GetValue("KEYBOARD_MAPPING", ValroBexUtils.KEYBOARD_MAPPING_ENABLED);
                    key.Close();
                }
            }
            catch (Exception e)
            {
                FileLogger.WriteTraceInfo(4, e.ToString(), "GetEnableMappingStatusFromRegistry");
            }
            return returnValue;
        }

        /// <summary>
        /// Only a move away from the stored state comes from the user. DoSwitchMappingSliderON
        /// shows the stored state, also when its move reaches the Slider only once the pane is
        /// first shown, so those moves send nothing.
        /// </summary>
        private void mapping_btn_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            bool isOn = e.NewValue > 0;
            mapping_btn.IsChecked = isOn;

            if (isOn == (GetEnableMappingStatusFromRegistry() >= ValroBexUtils.KEYBOARD_MAPPING_ENABLED))
                return;

            UpdateEnableMappingStatusToRegistry(isOn);
            ValroBexUtils.SendMessageToHID(0, null, isOn ? ValroBexUtils.UI_MAPPING_REQ : ValroBexUtils.UI_MAPPING_NOT_REQ);
        }
    }
}
