/*
 * Hosts a wrap panel of report-rate radio buttons built from a dictionary whose keys are matched
 * against the current rate and whose values are the rates shown. Both InitRateCheckBoxs overloads
 * rebuild the panel: rates are sorted ascending, a layout is chosen by count, the button whose key
 * equals the current rate is checked, and the caller's click handler is attached.
 * ReportRateChanged later re-checks by the key kept in Tag.
 */
using BelteTor;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    /// <summary>
    /// ReportRateModule.xaml 的交互逻辑
    /// </summary>
    public partial class ReportRateModule : ParamModule
    {
        /// <summary>
        /// 报告刷新率模块
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        public ReportRateModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            this.InitControl(mainWindow, device);
        }

        /// <summary>
        /// 使用此方法上色(不管"速度"-只管速度-这个函数有问题--不用)
        /// xml ClickEvent="RateRadioButton_Click"
        /// </summary>
        /// <param name="dictFullSpeed"></param>
        public void InitRateCheckBoxs(byte rate, Dictionary<int, int> dictFullSpeed, RoutedEventHandler ClickEvent)
        {
            // Children are cleared first, so each call fully replaces the previous buttons and
            // their handlers.
            this.wpReportRate.Children.Clear();
            var listRate = new List<int>(dictFullSpeed.Values);
            listRate.Sort();

            // More than four rates use 90-wide items across two columns, and more than six also
            // drop item height to 30; for example 7 rates give 90 by 30, while 4 rates use 70 by
            // 35 across four columns.
            if (listRate.Count > 4)
            {
                wpReportRate.Margin = new Thickness(10.0, -30.0, 0.0, 0.0);
                wpReportRate.ItemWidth = 90;
                Grid.SetColumn(wpReportRate, 1);
                Grid.SetColumnSpan(wpReportRate, 2);
                wpReportRate.ItemHeight = listRate.Count>6 ? 30 : 35;
            }
            else
            {
                wpReportRate.Margin = new Thickness(15.0, -30.0, 0.0, 0.0);
                wpReportRate.ItemWidth = 70;
                Grid.SetColumn(wpReportRate, 0);
                Grid.SetColumnSpan(wpReportRate, 4);
                wpReportRate.ItemHeight = 35;
            }

            foreach (int index in listRate)
            {
                RadioButton cbx = new RadioButton();
                // FindResource throws if the RadioButtonBase style cannot be found in the resource
                // tree.
                Style style = (Style)FindResource("RadioButtonBase");
                cbx.Style = style;

                cbx.VerticalAlignment = VerticalAlignment.Center;
                // The key is found by value, so if two keys share a rate both buttons get the
                // first matching key; the byte rate is then compared to that key as an int.
                var pair = dictFullSpeed.FirstOrDefault(k => k.Value == index);
                var key = (int)pair.Key;
                if (key == rate)
                {
                    cbx.IsChecked = true;
                }

                cbx.Tag = key;
                cbx.Content = string.Format("{0}", index);
                cbx.Click += ClickEvent;

                // 设置是否可以应用鼠标回报率
                cbx.IsEnabled = this._currentDevice.IsEnableReportRateEdit;

                cbx.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.FontColor");
                cbx.SetResourceReference(RadioButton.BorderBrushProperty, "Theme.Color.Foreground");
                this.wpReportRate.Children.Add(cbx);
            }
        }

        /// <summary>
        /// Same layout and selection rules as the overload above, with an extra glassFlag gate on
        /// each button.
        /// </summary>
        public void InitRateCheckBoxs(byte rate, byte glassFlag, Dictionary<int, int> dictFullSpeed, RoutedEventHandler ClickEvent)
        {
            this.wpReportRate.Children.Clear();
            var listRate = new List<int>(dictFullSpeed.Values);
            listRate.Sort();

            if (listRate.Count > 4)
            {
                wpReportRate.Margin = new Thickness(10.0, -30.0, 0.0, 0.0);
                wpReportRate.ItemWidth = 90;
                Grid.SetColumn(wpReportRate, 1);
                Grid.SetColumnSpan(wpReportRate, 2);
                wpReportRate.ItemHeight = listRate.Count > 6 ? 30 : 35;
            }
            else
            {
                wpReportRate.Margin = new Thickness(15.0, -30.0, 0.0, 0.0);
                wpReportRate.ItemWidth = 70;
                Grid.SetColumn(wpReportRate, 0);
                Grid.SetColumnSpan(wpReportRate, 4);
                wpReportRate.ItemHeight = 35;
            }

            // Each button is also disabled when glassFlag is 0 and its rate is above 1000; for
            // example 1000 stays enabled and 4000 does not, while a nonzero glassFlag leaves only
            // the device edit flag.
            foreach (int index in listRate)
            {
                RadioButton cbx = new RadioButton();
                Style style = (Style)FindResource("RadioButtonBase");
                cbx.Style = style;

                cbx.VerticalAlignment = VerticalAlignment.Center;
                var pair = dictFullSpeed.FirstOrDefault(k => k.Value == index);
                var key = (int)pair.Key;
                if (key == rate)
                {
                    cbx.IsChecked = true;
                }

                cbx.Tag = key;
                cbx.Content = string.Format("{0}", index);
                cbx.Click += ClickEvent;

                // 设置是否可以应用鼠标回报率
    
                cbx.IsEnabled = this._currentDevice.IsEnableReportRateEdit & ((glassFlag!=0) || (index<=1000));

                cbx.SetResourceReference(RadioButton.ForegroundProperty, "Theme.Color.FontColor");
                cbx.SetResourceReference(RadioButton.BorderBrushProperty, "Theme.Color.Foreground");
                this.wpReportRate.Children.Add(cbx);
            }
        }

        public void ReportRateChanged(byte speed,byte rate)
        {
            // Buttons are matched on the key in Tag, not the shown rate; radio buttons in one
            // panel clear each other when one is checked, and a rate with no matching button
            // leaves the selection as it was.
            foreach (RadioButton cbx in wpReportRate.Children)
            {
                if (cbx != null && (int)cbx.Tag == rate)
                {
                    cbx.IsChecked = true;
                }
            }
        }
    }
}
