/*
 * Shows one check box per notification type on the notification settings page. A clear bit in
 * Global.NotificationFlag shows a box as checked, and a set bit shows it unchecked. InitPage loads
 * the boxes from the flag when the page is constructed. On Loaded, SetController enables only the
 * boxes that apply to the devices now in Global.AllDevices. Ticking a box writes the matching bit
 * back through Global.SetNotificationFlag, with the position in NotificationCheckBoxs serving as
 * the notification index.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver
{
    /// <summary>
    /// PageSettingsNotification.xaml 的交互逻辑
    /// </summary>
    public partial class PageSettingsNotification : NavigationPage
    {
        public PageSettingsNotification()
        {
            this.InitializeComponent();
            // The boxes are filled from the flag before the page loads, so the IsLoaded guard in
            // the change handler keeps this from being saved.
            InitPage();

            this.Loaded += PageSettingsNotification_Loaded;
            this.Unloaded += PageSettingsNotification_Unloaded;
        }

        private void PageSettingsNotification_Loaded(object sender, RoutedEventArgs e)
        {
            SetController();
        }

        private void PageSettingsNotification_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The check boxes in the order of Global.NotificationIndex (and of the flag bits).
        /// </summary>
        private CheckBox[] NotificationCheckBoxs => new CheckBox[] { chkbDpi, chkbHighEnergy, chkbSleep, chkbReprotRate, chkbLowEnergy, chkbLongDistanceMode, chkbUpdateNotice };

        /// <summary>
        /// A checked box shows that notification; an unchecked one sets its blocking bit. Changes
        /// made by InitPage, before the page is loaded, are not saved.
        /// </summary>
        private void ChkbNotification_CheckeChanged(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (this.IsLoaded)
            {
                // The box's position in NotificationCheckBoxs becomes the notification index. For
                // example, unchecking chkbSleep, at position 2, calls SetNotificationFlag with
                // index 2 and true.
                Global.SetNotificationFlag((Global.NotificationIndex)System.Array.IndexOf(NotificationCheckBoxs, chk), chk.IsChecked != true);
            }
        }

        public override void PreInit()
        {

        }

        public void InitPage()
        {
            SetCheckBoxsStatus(Global.NotificationFlag);
        }

        /// <summary>
        /// 设置界面上的opttion是否enabled
        /// </summary>
        public void SetController()
        {
            // Each bit is set when at least one device needs it, so the result is the union over
            // all devices. With no devices, flags stays 0 and every box is disabled.
            ushort flags = (ushort)0;

            foreach (DeviceBase device in Global.AllDevices)
            {
                if (device.IsSupportDpi)
                    flags = (ushort)(flags | 0x01);
                if ((device is IWireless) && (device.IsSupportLed || device is IDpiLed))
                    flags = (ushort)(flags | 0x02);
                if (device is IWireless)
                    flags = (ushort)(flags | 0x04);
                if (device is IWireless && device.IsSupportDpi)
                    flags = (ushort)(flags | 0x08);
                if ((device is IWireless) && (device is IBattery))
                    flags = (ushort)(flags | 0x10);
                // This bit is set for every device, so the update-notice box is enabled whenever
                // any device is present.
                flags = (ushort)(flags | 0x40);
            }

            this.chkbDpi.IsEnabled = (flags & 0x01) == 0x01;
            this.chkbHighEnergy.IsEnabled = (flags & 0x02) == 0x02;
            this.chkbSleep.IsEnabled = (flags & 0x04) == 0x04;
            this.chkbReprotRate.IsEnabled = (flags & 0x08) == 0x08;
            this.chkbLowEnergy.IsEnabled = (flags & 0x10) == 0x10;
            // No test in the loop above sets 0x20, so this box always ends disabled here.
            this.chkbLongDistanceMode.IsEnabled = (flags & 0x20) == 0x20;
            this.chkbUpdateNotice.IsEnabled = (flags & 0x40) == 0x40;
        }

        private void SetCheckBoxsStatus(ushort flag)
        {
            CheckBox[] boxes = NotificationCheckBoxs;
            for (int i = 0; i < boxes.Length; i++)
            {
                // Bit i belongs to box i. For example, flag 0x05 unchecks chkbDpi and chkbSleep
                // and leaves the other five checked.
                boxes[i].IsChecked = (flag & (0x01 << i)) == 0;
            }
        }

        private void DeviceChanged()
        {
            SetController();
        }
    }
}
