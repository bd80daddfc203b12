/*
 * Shows Bluetooth HID, HFP and A2DP profile switches, a reset button and one status line, and
 * turns switch changes into messages to the matching services. Flipping a switch sends a connect
 * or disconnect message, disables the switch and starts a one-second DispatcherTimer. The tick
 * counts seconds in a static counter, and once past the profile's limit the update_*_btn_timeout
 * methods stop the timer, turn the switch off, re-enable it and show the disconnected indicator.
 * Outside code drives the rest through the public methods: enabling controls, writing status text
 * from resources, moving slider thumbs and choosing indicator icons. The static isHidHandled,
 * isHfpHandled and isA2dpHandled flags decide whether a slider change triggers this messaging or
 * is passed over once.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using System.Resources;

namespace VelbeMex
{
    /// <summary>
    /// Interaction logic for HomeSettings.xaml
    /// </summary>
    public partial class HomeSettings : UserControl
    {
        public static bool isHandled = true;
        /// <summary>
        /// Per-profile guard read by the matching value-changed handler. When true, a slider change
        /// sends a service message and starts the timeout. When false, the handler only sets it
        /// back to true. All three start false, so the first change each switch raises after
        /// start-up sends nothing. Being static, they are shared by every HomeSettings instance.
        /// </summary>
        public static bool isHidHandled = false;
        public static bool isHfpHandled = false;
        public static bool isA2dpHandled = false;

        /// <summary>
        /// Interval of every profile timer; each tick adds one to that profile's counter, so the
        /// counters count roughly in seconds.
        /// </summary>
        private const int      TIMER_TICK = 1000; //1000ms = 1sec

        /// <summary>
        /// The tick handlers compare with a strict greater-than, so HID and HFP time out on the
        /// 16th tick (about 16 s after Start) and A2DP on the 26th.
        /// </summary>
        private const int      HID_ENABLE_BUTTON_TIMEOUT = 15; //15sec
        private const int      HFP_ENABLE_BUTTON_TIMEOUT = 15; //15sec
        private const int      A2DP_ENABLE_BUTTON_TIMEOUT = 25; //25sec
        /// <summary>
        /// Seconds elapsed in the current connect or disconnect attempt. The *_reset_timer methods
        /// zero them before each new attempt and on timeout.
        /// </summary>
        public static int      mHidEnableTimerCounter = 0;
        public static int      mHfpEnableTimerCounter = 0;
        public static int      mA2dpEnableTimerCounter = 0;
        /// <summary>
        /// These initial timers have no Tick handler or interval. The value-changed handlers stop
        /// the current timer and replace it through *_initialize_timer before each Start.
        /// </summary>
        public DispatcherTimer hid_enable_btn_timer = new DispatcherTimer();
        public DispatcherTimer hfp_enable_btn_timer = new DispatcherTimer();
        public DispatcherTimer a2dp_enable_btn_timer = new DispatcherTimer();

        /// <summary>
        /// DataContext objects of the three switches; setting TosSliderThumbPosition to 0 or 1 is
        /// how code turns a switch off or on.
        /// </summary>
        private ValroBexSlider   hid_slider;
        private ValroBexSlider   hfp_slider;
        private ValroBexSlider   a2dp_slider;
        /// <summary>
        /// Source of every status and HID hint string on this control, read by key from the
        /// VelbeMex.Properties.Resources set of this assembly.
        /// </summary>
        private ResourceManager rm;
        
        public HomeSettings( )
        {
            InitializeComponent();

            rm = new ResourceManager("VelbeMex.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());

            // Runs after InitializeComponent because it sets DataContext on switches that
            // InitializeComponent creates.
            InitializeUI();
        }

        private void InitializeUI( )
        {
            // Each switch gets its own ValroBexSlider as DataContext. The Slider in the CheckBox
            // template binds TosSliderThumbPosition from it, and position 0 starts the switch at
            // off.
            hid_slider = new ValroBexSlider()
            {
                TosSliderThumbPosition = 0.0f,
            };

            hid_enable_btn.DataContext = hid_slider;

            hfp_slider = new ValroBexSlider()
            {
                TosSliderThumbPosition = 0.0f,
            };

            hfp_enable_btn.DataContext = hfp_slider;

            a2dp_slider = new ValroBexSlider()
            {
                TosSliderThumbPosition = 0.0f,
            };

            a2dp_enable_btn.DataContext = a2dp_slider;
        }

        /// <summary>
        /// Sends SRV_RESET to the HFP, A2DP and HID services in that order, then sends
        /// NIT_RESET_SERVICE through SendMessageToSelf after all three services have been told.
        /// </summary>
        private void reset_btn_Click( object sender, RoutedEventArgs e )
        {
            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.SRV_RESET);
            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.SRV_RESET);
            ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SRV_RESET);
            ValroBexUtils.SendMessageToSelf(CommandID.NIT_RESET_SERVICE);
        }
        
        #region Public Functions

        public void enable_reset_button(bool isEnabled)
        {
            reset_btn.IsEnabled = isEnabled;    
        }

        /// <summary>
        /// The value-changed handlers disable a switch while its attempt is pending, and the
        /// timeout path re-enables it. Calling these with true lets the user act again before the
        /// timeout runs.
        /// </summary>
        public void enable_HID_Enable_Button(bool isEnabled)
        {
            hid_enable_btn.IsEnabled = isEnabled;
        }

        public void enable_HFP_Enable_Button(bool isEnabled)
        {
            hfp_enable_btn.IsEnabled = isEnabled;
        }

        public void enable_A2dp_Enable_Button(bool isEnabled)
        {
            a2dp_enable_btn.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Timeout not expired and shown gives IDS_DISCOVERABLE. Not expired but not shown gives an
        /// empty line. Expired gives IDS_NON_DISCOVERABLE whatever aShowStatusText is.
        /// </summary>
        public void update_connection_status_text(bool aTimeoutNotExpired, bool aShowStatusText)
        {
            if (aTimeoutNotExpired)
            {
                if(aShowStatusText)
                    status.Text = rm.GetString("IDS_DISCOVERABLE");
                else
                    status.Text = "";
            }
            else
                status.Text = rm.GetString("IDS_NON_DISCOVERABLE");
        }

        /// <summary>
        /// Overwrites any current status text with the Bluetooth-off string.
        /// </summary>
        public void update_bluetooth_off_status()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "Bt status text OFF");
            status.Text = rm.GetString("IDS_BT_OFF_STATUS");
        }

        /// <summary>
        /// Sends SRV_CONN_TIMEOUT to HID, HFP and A2DP in that order; no switch, indicator or timer
        /// is changed by this method.
        /// </summary>
        public void remove_profiles_on_timeout( )
        {
             //Tell services to stop connecting attempts & remove profile
            ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SRV_CONN_TIMEOUT);
            ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.SRV_CONN_TIMEOUT);
            ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.SRV_CONN_TIMEOUT); 
        }

        /// <summary>
        /// A non-null value is substituted into the IDS_CONNECTION_STATUS format string; null
        /// clears the status line.
        /// </summary>
        public void set_status_text(String aStatusText)
        {
            if (aStatusText != null)
            {
                status.Text = String.Format(rm.GetString("IDS_CONNECTION_STATUS"), aStatusText);
            }
            else
                status.Text = "";
        }

        /// <summary>
        /// Same rule as set_status_text but with the IDS_PAIRED_STATUS format string.
        /// </summary>
        public void set_paired_status_text(String aStatusText)
        {
            if (aStatusText != null)
            {
                status.Text = String.Format(rm.GetString("IDS_PAIRED_STATUS"), aStatusText);
            }
            else
                status.Text = "";
        }

        /// <summary>
        /// Moves the HFP thumb to 1 (on) or 0 (off). When that changes the slider value,
        /// hfp_enable_btn_valueChanged runs and, while isHfpHandled is true, sends a service
        /// message and starts the timeout. A caller wanting a silent move clears isHfpHandled
        /// first, as update_hfp_btn_timeout does.
        /// </summary>
        public void DoSwitchHFPSliderON(bool aValue)
        {
            if (aValue)
            {
                hfp_slider.TosSliderThumbPosition = 1;
            }
            else
            {
                hfp_slider.TosSliderThumbPosition = 0;
            }
        }

        /// <summary>
        /// Same as DoSwitchHFPSliderON for the A2DP switch, whose handler is guarded by
        /// isA2dpHandled.
        /// </summary>
        public void DoSwitchA2dpSliderON(bool aValue)
        {
            if(aValue)
            {
                a2dp_slider.TosSliderThumbPosition = 1;
            }
            else
            {
                a2dp_slider.TosSliderThumbPosition = 0;
            }
        }

        /// <summary>
        /// Besides moving the HID thumb, shows the IDS_HID_SWITCH hint in alt_shift_text when on
        /// and clears it when off. The hint therefore matches any switch position set through this
        /// method.
        /// </summary>
        public void DoSwitchHIDSliderON(bool aValue)
        {
            if (aValue)
            {
                hid_slider.TosSliderThumbPosition = 1;
                alt_shift_text.Text = rm.GetString("IDS_HID_SWITCH");
            }
            else
            {
                hid_slider.TosSliderThumbPosition = 0;
                alt_shift_text.Text = "";
            }
        }

        /// <summary>
        /// Maps a HID state to three keyboard icons and lights at most one border with the
        /// BorderBrush resource, giving the others transparent brushes. ROUTED and NOT_ROUTED show
        /// the same icons (1 and 2 enabled, 3 disabled) and differ only in whether border 1 or
        /// border 2 is lit. DISCONNECTED enables only icon 3 and lights its border. DISABLED and
        /// any other value show all three disabled with no highlight.
        /// </summary>
        public void set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator aMode)
        {
            BitmapImage hid_icon1_image_blur = null;
            BitmapImage hid_icon2_image_blur = null;
            BitmapImage hid_icon3_image_blur = null;

            // Every branch, default included, assigns all three images, so the null initialisers
            // above never reach the Image sources.
            switch (aMode)
            {
                case ValroBexUtils.HID_Connection_Indicator.HID_DISABLED:
                    hid_icon1_image_blur = new BitmapImage(new Uri("Img/icon_keyboard1_disable.png", UriKind.Relative));
                    hid_icon2_image_blur = new BitmapImage(new Uri("Img/icon_keyboard2_disable.png", UriKind.Relative));
                    hid_icon3_image_blur = new BitmapImage(new Uri("Img/icon_keyboard3_disable.png", UriKind.Relative));

                    hid_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image3_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.HID_Connection_Indicator.HID_ROUTED:
                    hid_icon1_image_blur = new BitmapImage(new Uri("Img/icon_keyboard1_enable.png", UriKind.Relative));
                    hid_icon2_image_blur = new BitmapImage(new Uri("Img/icon_keyboard2_enable.png", UriKind.Relative));
                    hid_icon3_image_blur = new BitmapImage(new Uri("Img/icon_keyboard3_disable.png", UriKind.Relative));

                    hid_image1_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    hid_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image3_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.HID_Connection_Indicator.HID_NOT_ROUTED:
                    hid_icon1_image_blur = new BitmapImage(new Uri("Img/icon_keyboard1_enable.png", UriKind.Relative));
                    hid_icon2_image_blur = new BitmapImage(new Uri("Img/icon_keyboard2_enable.png", UriKind.Relative));
                    hid_icon3_image_blur = new BitmapImage(new Uri("Img/icon_keyboard3_disable.png", UriKind.Relative));

                    hid_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image2_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    hid_image3_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.HID_Connection_Indicator.HID_DISCONNECTED:
                    hid_icon1_image_blur = new BitmapImage(new Uri("Img/icon_keyboard1_disable.png", UriKind.Relative));
                    hid_icon2_image_blur = new BitmapImage(new Uri("Img/icon_keyboard2_disable.png", UriKind.Relative));
                    hid_icon3_image_blur = new BitmapImage(new Uri("Img/icon_keyboard3_enable.png", UriKind.Relative));

                    hid_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image3_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    break;
                default:
                    hid_icon1_image_blur = new BitmapImage(new Uri("Img/icon_keyboard1_disable.png", UriKind.Relative));
                    hid_icon2_image_blur = new BitmapImage(new Uri("Img/icon_keyboard2_disable.png", UriKind.Relative));
                    hid_icon3_image_blur = new BitmapImage(new Uri("Img/icon_keyboard3_disable.png", UriKind.Relative));

                    hid_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hid_image3_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
            }
            
            // Sources are set after the switch so one call swaps all three images together; new
            // BitmapImage objects are built on each call.
            hid_img1.Source = hid_icon1_image_blur;
            hid_img2.Source = hid_icon2_image_blur;
            hid_img3.Source = hid_icon3_image_blur;
            
        }

        /// <summary>
        /// CONNECTED enables and lights handsfree icon 1, and DISCONNECTED enables and lights icon
        /// 2. DISABLED and any other value show both disabled with transparent borders.
        /// </summary>
        public void set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator aMode)
        {
            BitmapImage hfp_icon1_image_blur = null;
            BitmapImage hfp_icon2_image_blur = null;

            switch (aMode)
            {
                case ValroBexUtils.HFP_Connection_Indicator.HFP_DISABLED:
                    hfp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_handsfree1_disable.png", UriKind.Relative));
                    hfp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_handsfree2_disable.png", UriKind.Relative));

                    hfp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hfp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.HFP_Connection_Indicator.HFP_CONNECTED:
                    hfp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_handsfree1_enable.png", UriKind.Relative));
                    hfp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_handsfree2_disable.png", UriKind.Relative));

                    hfp_image1_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    hfp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.HFP_Connection_Indicator.HFP_DISCONNECTED:
                    hfp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_handsfree1_disable.png", UriKind.Relative));
                    hfp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_handsfree2_enable.png", UriKind.Relative));

                    hfp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hfp_image2_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    break;
                default:
                    hfp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_handsfree1_disable.png", UriKind.Relative));
                    hfp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_handsfree2_disable.png", UriKind.Relative));

                    hfp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    hfp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
            }

            // Each branch set both images, so neither Source receives null.
            hfp_img1.Source = hfp_icon1_image_blur;
            hfp_img2.Source = hfp_icon2_image_blur;
        }

        /// <summary>
        /// Same layout as set_HFP_Indicator with speaker images named on/off. CONNECTED lights
        /// speaker 1, DISCONNECTED lights speaker 2, and anything else shows both off without
        /// highlight.
        /// </summary>
        public void set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator aMode)
        {
            BitmapImage a2dp_icon1_image_blur = null;
            BitmapImage a2dp_icon2_image_blur = null;

            switch (aMode)
            {
                case ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISABLED:
                    a2dp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_speaker1_off.png", UriKind.Relative));
                    a2dp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_speaker2_off.png", UriKind.Relative));

                    a2dp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    a2dp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.A2DP_Connection_Indicator.A2DP_CONNECTED:
                    a2dp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_speaker1_on.png", UriKind.Relative));
                    a2dp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_speaker2_off.png", UriKind.Relative));

                    a2dp_image1_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    a2dp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
                case ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISCONNECTED:
                    a2dp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_speaker1_off.png", UriKind.Relative));
                    a2dp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_speaker2_on.png", UriKind.Relative));

                    a2dp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    a2dp_image2_border.BorderBrush = (SolidColorBrush)TryFindResource("BorderBrush");
                    break;
                default:
                    a2dp_icon1_image_blur = new BitmapImage(new Uri("Img/icon_speaker1_off.png", UriKind.Relative));
                    a2dp_icon2_image_blur = new BitmapImage(new Uri("Img/icon_speaker2_off.png", UriKind.Relative));

                    a2dp_image1_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    a2dp_image2_border.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    break;
            }

            a2dp_img1.Source = a2dp_icon1_image_blur;
            a2dp_img2.Source = a2dp_icon2_image_blur;
        }

        /// <summary>
        /// Logs the counter before zeroing it, so the trace shows how many seconds the finished
        /// attempt ran. Zeroing does not stop the timer; callers stop it separately.
        /// </summary>
        public void hid_reset_timer()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HID Timer reset = " + mHidEnableTimerCounter);
            mHidEnableTimerCounter = 0;
        }

        public void hfp_reset_timer()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HFP Timer reset = " + mHfpEnableTimerCounter);
            mHfpEnableTimerCounter = 0;
        }

        public void a2dp_reset_timer()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "A2DP Timer reset = " + mA2dpEnableTimerCounter);
            mA2dpEnableTimerCounter = 0;
        }

        #endregion

        #region UI Logic for timeout

        //Automatically stop connect attempts after timeout

        private void HidConnectTimer_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer raises this on the UI thread, so the timeout path can touch controls
            // directly. Example: counting from 0, the 15th tick leaves 15 and only logs. On the
            // 16th tick, 16 > 15, so the timeout path runs, stops this timer and zeroes the
            // counter.
            mHidEnableTimerCounter++;

            if (mHidEnableTimerCounter > HID_ENABLE_BUTTON_TIMEOUT)
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HID connect timeout happened");
                update_hid_btn_timeout();
            }
            else
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HID connect timer incrementing mHidEnableTimerCounter = " + mHidEnableTimerCounter);
            }

        }

        private void HfpConnectTimer_Tick(object sender, EventArgs e)
        {
            // HFP uses the same limit of 15 as HID, so it also times out on the 16th tick.
            mHfpEnableTimerCounter++;

            if (mHfpEnableTimerCounter > HFP_ENABLE_BUTTON_TIMEOUT)
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HFP connect timeout happened!!!");
                update_hfp_btn_timeout();
            }
            else
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HFP connect timer incrementing mHfpEnableTimerCounter = " + mHfpEnableTimerCounter);
            }
        }

        private void A2dpConnectTimer_Tick(object sender, EventArgs e)
        {
            // A2DP's limit is 25, so the timeout path runs on the 26th tick, about 26 s after the
            // attempt started.
            mA2dpEnableTimerCounter++;

            if (mA2dpEnableTimerCounter > A2DP_ENABLE_BUTTON_TIMEOUT)
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "A2DP connect timeout happened!!!");
                update_a2dp_btn_timeout();
            }
            else
            {
                FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "A2dP connect timer incrementing mA2dpEnableTimerCounter = " + mA2dpEnableTimerCounter);
            }
        }

        /// <summary>
        /// Returns the HID switch to a usable off state once an attempt has run out of time.
        /// Stopping the timer before zeroing matters: a running timer would start counting from 0
        /// again and time out a second time.
        /// </summary>
        private void update_hid_btn_timeout()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HOMESETTINGS update_hid_btn_timeout()");

            hid_enable_btn_timer.Stop();
            hid_reset_timer();
      
            // Clears the shared HID enable flag held in ValroBexUtils.
            ValroBexUtils.HID_ENABLE = false;
            // The flag is cleared around the thumb move so a value change raised by
            // DoSwitchHIDSliderON takes the handler's quiet branch and sends no disconnect or new
            // timer. It is set back to true afterwards for the case where the thumb was already 0
            // and no change was raised.
            HomeSettings.isHidHandled = false;
            DoSwitchHIDSliderON(false);
            HomeSettings.isHidHandled = true;

            // Re-enables the switch that the value-changed handler disabled when the attempt
            // began.
            enable_HID_Enable_Button(true);
            set_HID_Indicator(ValroBexUtils.HID_Connection_Indicator.HID_DISCONNECTED);
        }

        /// <summary>
        /// HFP counterpart of update_hid_btn_timeout, with the same order of steps.
        /// </summary>
        private void update_hfp_btn_timeout()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HOMESETTINGS update_hid_btn_timeout()");

            hfp_enable_btn_timer.Stop();
            hfp_reset_timer();

            ValroBexUtils.HFP_ENABLE = false;                
            // Same guard as the HID path: while isHfpHandled is false, hfp_enable_btn_valueChanged
            // neither sends a message nor starts a timer.
            HomeSettings.isHfpHandled = false;                
            DoSwitchHFPSliderON(false);
            HomeSettings.isHfpHandled = true;
            
            enable_HFP_Enable_Button(true);
            set_HFP_Indicator(ValroBexUtils.HFP_Connection_Indicator.HFP_DISCONNECTED);
        }

        /// <summary>
        /// A2DP counterpart, which also clears ValroBexUtils.A2DP_ENABLE, the flag the A2DP handler
        /// sets when switched on.
        /// </summary>
        private void update_a2dp_btn_timeout()
        {
            FileLogger.WriteTraceInfo(LogLevel.Log_Debug, "HOMESETTINGS update_a2dp_btn_timeout()");

            a2dp_enable_btn_timer.Stop();
            a2dp_reset_timer();

            ValroBexUtils.A2DP_ENABLE = false;
            HomeSettings.isA2dpHandled = false;
            DoSwitchA2dpSliderON(false);
            HomeSettings.isA2dpHandled = true;

            enable_A2dp_Enable_Button(true);
            set_A2dp_Indicator(ValroBexUtils.A2DP_Connection_Indicator.A2DP_DISCONNECTED);
        }

        private void hid_initialize_timer( )
        {
            // Each call makes a new timer with one Tick handler. The caller stops the previous
            // timer first, so only the new one keeps ticking.
            hid_enable_btn_timer = new DispatcherTimer();
            hid_enable_btn_timer.Tick += new EventHandler(HidConnectTimer_Tick);
            // TimeSpan(days, hours, minutes, seconds, milliseconds) with 1000 ms gives one second.
            hid_enable_btn_timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_TICK);
        }

        private void hfp_initialize_timer( )
        {
            // Same construction as hid_initialize_timer, bound to HfpConnectTimer_Tick.
            hfp_enable_btn_timer = new DispatcherTimer();
            hfp_enable_btn_timer.Tick += new EventHandler(HfpConnectTimer_Tick);
            hfp_enable_btn_timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_TICK);
        }

        private void a2dp_initialize_timer()
        {
            // Same construction, bound to A2dpConnectTimer_Tick; only the limit checked in the
            // tick differs.
            a2dp_enable_btn_timer = new DispatcherTimer();
            a2dp_enable_btn_timer.Tick += new EventHandler(A2dpConnectTimer_Tick);
            a2dp_enable_btn_timer.Interval = new TimeSpan(0, 0, 0, 0, TIMER_TICK);
        }

        #endregion
        #region UI events
        /// <summary>
        /// Raised when the slider inside the HID switch changes; any value above 0 counts as on,
        /// and IsChecked is kept in step. With isHidHandled true, both directions restart the
        /// timeout and disable the switch: on sends SRV_CONN_ON_OFF_BUTTON, off sends
        /// SRV_DISCONNECT_BUTTON. With it false, nothing is sent and the flag is set back to true,
        /// using up one quiet change.
        /// </summary>
        private void hid_enable_btn_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > 0)
            {
                hid_enable_btn.IsChecked = true;

                if (isHidHandled)
                {
                    //Stop previous connect attempts
                    hid_enable_btn_timer.Stop();
                    // Stop, zero and rebuild come before Start so the new attempt counts from 0.
                    // Otherwise the old timer would keep ticking alongside the new one, and
                    // leftover seconds could cut the attempt short.
                    hid_reset_timer();
                    hid_initialize_timer();

                    //Start timer counter for next connect attempt
                    hid_enable_btn_timer.Start();
                    
                    //Try to connect and start Advertising
                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SRV_CONN_ON_OFF_BUTTON);
                    // The switch stays disabled until update_hid_btn_timeout or outside code
                    // re-enables it, so no second request can be made while this one is pending.
                    enable_HID_Enable_Button(false);    
                }
                else
                {
                    // Only the flag changes here; no timer starts and no message is sent for this
                    // change.
                    isHidHandled = true;
                }
            }
            else
            {
                // The off path restarts the same timer, so a disconnect that stays pending also
                // ends in update_hid_btn_timeout after 16 ticks.
                hid_enable_btn.IsChecked = false;

                if (isHidHandled)
                {
                    //Stop previous connect attempts
                    hid_enable_btn_timer.Stop();
                    hid_reset_timer();
                    hid_initialize_timer();

                    //Start timer counter for next connect attempt
                    hid_enable_btn_timer.Start();

                    //Send message to service
                    ValroBexUtils.SendMessageToHID(0, null, ValroBexUtils.SRV_DISCONNECT_BUTTON);
                    enable_HID_Enable_Button(false);
                }
                else
                {
                    isHidHandled = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as hid_enable_btn_valueChanged, guarded by isA2dpHandled, with the limit of
        /// 25 enforced by A2dpConnectTimer_Tick.
        /// </summary>
        private void a2dp_enable_btn_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > 0)
            {
                a2dp_enable_btn.IsChecked = true;

                if (isA2dpHandled)
                {
                    //Stop previous connect attempts
                    a2dp_enable_btn_timer.Stop();
                    a2dp_reset_timer();
                    a2dp_initialize_timer();

                    //Start timer counter for next connect attempt
                    a2dp_enable_btn_timer.Start();
                    
                    //Try to connect and start Advertising
                    ValroBexUtils.A2DP_ENABLE = true;
                    // A2DP_ENABLE is set before the connect message is sent; the timeout path sets
                    // it back to false.
                    ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.SRV_CONN_ON_OFF_BUTTON); 
                    enable_A2dp_Enable_Button(false);
                }
                else
                {
                    isA2dpHandled = true;
                }
            }
            else
            {
                // The off path leaves A2DP_ENABLE as it is; it is cleared only on timeout.
                a2dp_enable_btn.IsChecked = false;

                if (isA2dpHandled)
                {
                    //Stop previous connect attempts
                    a2dp_enable_btn_timer.Stop();
                    a2dp_reset_timer();
                    a2dp_initialize_timer();

                    //Start timer counter for next connect attempt
                    a2dp_enable_btn_timer.Start();
                    
                    //Send message to service
                    ValroBexUtils.SendMessageToA2dp(0, null, ValroBexUtils.SRV_DISCONNECT_BUTTON);
                    enable_A2dp_Enable_Button(false);
                }
                else
                {
                    isA2dpHandled = true;
                }
            }
        }

        /// <summary>
        /// HFP version of the same handler, guarded by isHfpHandled and timed out by
        /// HfpConnectTimer_Tick after 16 ticks.
        /// </summary>
        private void hfp_enable_btn_valueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue > 0)
            {
                hfp_enable_btn.IsChecked = true;

                if (isHfpHandled)
                {
                    //Stop previous connect attempts
                    hfp_enable_btn_timer.Stop();
                    hfp_reset_timer();
                    hfp_initialize_timer();

                    //Start timer counter for next connect attempt
                    hfp_enable_btn_timer.Start();
                    
                    //Try to connect and start Advertising
                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.SRV_CONN_ON_OFF_BUTTON);
                    enable_HFP_Enable_Button(false);
                }
                else
                {
                    // The next change on this switch is handled normally, because the flag is true
                    // again.
                    isHfpHandled = true;
                }
            }
            else
            {
                hfp_enable_btn.IsChecked = false;

                if (isHfpHandled)
                {
                    //Stop previous connect attempts
                    hfp_enable_btn_timer.Stop();
                    hfp_reset_timer();
                    hfp_initialize_timer();
                    
                    //Start timer counter for next connect attempt
                    hfp_enable_btn_timer.Start();
                    
                    //Send message to service
                    ValroBexUtils.SendMessageToHFP(0, null, ValroBexUtils.SRV_DISCONNECT_BUTTON);
                    //Disable switch slider button to pressed for 15 secs
                    enable_HFP_Enable_Button(false);
                }
                else
                {
                    // Same as the on path: one quiet change is used up, and no timer or message
                    // follows.
                    isHfpHandled = true;
                }
            }
        }
        #endregion
    }
}
