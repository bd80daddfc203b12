/*
 * Maps a TabItemTypeValues value to its right-pane control. Each of the three controls is created
 * on first request and kept in a static field. Later calls from any TabItemType instance return
 * that same control, so its state survives tab switches.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelbeMex
{
    class TabItemType
    {
        private static HomeSettings HomeSettingsUI;
        private static KeyboardSettings KeyboardSettingsUI;
        private static SpeakerSettings SpeakerSettingsUI;

        public UserControl createRightPane(TabItemTypeValues type)
        {
            switch (type)
            {
                case TabItemTypeValues.HS:
                    return createAsfPane();
                case TabItemTypeValues.KS:
                    return createKbmPane();
                case TabItemTypeValues.SS:
                    return createspmPane();
                // An unrecognised type gives null rather than a control.
                default:
                    return null;
            }
        }

        private UserControl createAsfPane()
        {
            if (HomeSettingsUI == null)
                HomeSettingsUI = new HomeSettings();

            return HomeSettingsUI;
        }

        private UserControl createKbmPane()
        {
            if (KeyboardSettingsUI == null)
                KeyboardSettingsUI = new KeyboardSettings();

            return KeyboardSettingsUI;
        }

        private UserControl createspmPane()
        {
            if (SpeakerSettingsUI == null)
                SpeakerSettingsUI = new SpeakerSettings();

            return SpeakerSettingsUI;
        }
    }
}
