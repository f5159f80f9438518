/*
 * Keeps a slider and a LiftedDistance mode object in step with the current profile's sensor
 * lifted-distance number, which maps 1, 2 and 3 to Low, Default and High. On load, and again from
 * SetByProfile, the stored number picks the mode and the slider position; load then attaches the
 * slider's press, release and value handlers. A release that follows a press and a value change
 * turns the slider position into a mode. LiftedDistanceModeChanged, subscribed to the mode's
 * change event, writes the matching number into the profile and sends it to ILiftedJm devices.
 * Unload detaches the four handlers that load attached.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

namespace OEMDriver.Pages
{
    /// <summary>
    /// liftedmodule.xaml 的交互逻辑
    /// </summary>
    public partial class LiftedModule : ParamModule
    {
        private LiftedDistance _liftedDistance = new LiftedDistance();
        /// <summary>
        /// Set by any slider value change, and cleared only when a release applies the value.
        /// </summary>
        private bool _sliderLiftedValueChanged = false;
        /// <summary>
        /// Set by a left press on the slider, and cleared only together with the value flag. A
        /// press with no change stays set until a later release that does apply a change.
        /// </summary>
        private bool _sliderLiftedMouseDown = false;

        public LiftedModule(MainWindow mainWindow, DeviceBase device)
        {
            InitializeComponent();
            InitControl(mainWindow, device);
            Loaded += LiftedModule_Loaded;
            Unloaded += LiftedModule_Unloaded;

            // Devices of type ILiftedThreeJm get a slider maximum of 3; others keep the slider's
            // declared maximum.
            if (device is BelteTor.ILiftedThreeJm)
            {
                sliderLifted.Maximum = 3;
            }
        }

        private void LiftedModule_Loaded(object sender, RoutedEventArgs e)
        {
            // Any number other than 1, 2 or 3 leaves the mode as it was. The slider still gets the
            // raw number, which the Slider coerces into its range.
            if (3 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.High;
            }
            else if(2 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.Default;
            }
            else if (1 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.Low;
            }
            sliderLifted.Value = _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance;

            // Handlers are attached only after the initial mode and slider value are set, so
            // showing the stored value neither sets the flags nor reaches
            // LiftedDistanceModeChanged.
            _liftedDistance.LiftedDistanceModeChanged += LiftedDistanceModeChanged;
            // Registered with handledEventsToo set to true, so these handlers run even if another
            // element on the route has marked the mouse event handled.
            sliderLifted.AddHandler(Slider.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderLifted_PreviewMouseLeftButtonDown), true);
            sliderLifted.AddHandler(Slider.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderLifted_PreviewMouseLeftButtonUp), true);
            sliderLifted.ValueChanged += SliderLifted_ValueChanged;
        }

        private void LiftedModule_Unloaded(object sender, RoutedEventArgs e)
        {
            _liftedDistance.LiftedDistanceModeChanged -= LiftedDistanceModeChanged;
            // RemoveHandler matches by delegate equality, so a new delegate for the same method
            // and instance removes the one added on load.
            sliderLifted.RemoveHandler(Slider.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SliderLifted_PreviewMouseLeftButtonDown));
            sliderLifted.RemoveHandler(Slider.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(SliderLifted_PreviewMouseLeftButtonUp));
            sliderLifted.ValueChanged -= SliderLifted_ValueChanged;
        }

        /// <summary>
        /// Repeats the load-time mapping without touching the handlers. If the module is loaded and
        /// the number differs from the slider's value, setting sliderLifted.Value raises
        /// ValueChanged and sets _sliderLiftedValueChanged.
        /// </summary>
        public override void SetByProfile()
        {
            if (3 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.High;
            }
            else if (2 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.Default;
            }
            else if (1 == _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance)
            {
                _liftedDistance.Mode = LiftedDistanceIndex.Low;
            }
            sliderLifted.Value = _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance;
        }

        private void SliderLifted_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Example: dragging from 2 to 3 and releasing sets High, which
            // LiftedDistanceModeChanged turns back into 3. A release without both flags set leaves
            // the flags as they were.
            if (_sliderLiftedValueChanged && _sliderLiftedMouseDown)
            {
                _sliderLiftedValueChanged = false;
                _sliderLiftedMouseDown = false;
                Slider slider = sender as Slider;
                if (1 == slider.Value)
                {
                    _liftedDistance.Mode = LiftedDistanceIndex.Low;
                }
                else if (2 == slider.Value)
                {
                    _liftedDistance.Mode = LiftedDistanceIndex.Default;
                }
                else if (3 == slider.Value)
                {
                    _liftedDistance.Mode = LiftedDistanceIndex.High;
                }
            }
        }

        private void SliderLifted_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _sliderLiftedMouseDown = true;
        }

        private void SliderLifted_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _sliderLiftedValueChanged = true;
        }

        /// <summary>
        /// Ignores devices that are not ILiftedJm. Low stores 1, High stores 3, and Default or any
        /// other mode stores 2; the stored number is then passed to SetSensorLiftedSetting for the
        /// device.
        /// </summary>
        private void LiftedDistanceModeChanged(LiftedDistanceIndex mode)
        {
            ILiftedJm ljm = _currentDevice as ILiftedJm;
            if (ljm != null)
            {
                if (mode == LiftedDistanceIndex.Low)
                {
                    _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance = 1;
                }
                else if (mode == LiftedDistanceIndex.High)
                {
                    _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance = 3;
                }
                else
                {
                    _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance = 2;
                }

                BelteTor.LiftedInterface.SetSensorLiftedSetting(ljm, _currentDevice.CurrentProfile.DpiParam.SensorParam.LiftedDistance);
            }
        }
    }
}
