/*
 * Base for the collapsible settings panels: a title row, a tip button, a minimize toggle and a
 * frame that hosts one ParamModule. Subclasses call InitControl to store the window and device and
 * set toggle and tip visibility, then navigate the frame to their module, and SetByProfile
 * forwards to it. Height is tracked by _isMinSize and _normalHeight: SetNormalSize and SetMinSize
 * apply it at once, and SwitchSize animates between the normal height and 40.
 */
using BelteTor;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using UiLibrary;


namespace OEMDriver.Pages
{
    /// <summary>
    /// ParamFrameCollapsible.xaml 的交互逻辑
    /// </summary>
    public partial class ParamFrameCollapsible : NotifyUserControl
    {
        protected MainWindow _mainWindow;
        protected DeviceBase _currentDevice;

        /// <summary>
        /// Shared by SetNormalSize, SetMinSize and SwitchSize; _normalHeight stays 0 until
        /// SetNormalSize is called, so expanding before that goes to height 0.
        /// </summary>
        protected bool _isMinSize = false;
        protected double _normalHeight;

        /// <summary>
        /// 是否SUB窗口--控制可以上下滑动的窗口（配合 MinSize 变量使用--[注]绑定方式--只绑定一次）
        /// </summary>
        private Visibility _isMinSizeAble = Visibility.Visible;
        private Visibility _isTipVisible = Visibility.Visible;

        /// <summary>
        /// 初始化控件
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="device"></param>
        protected virtual void InitControl(MainWindow mainWindow, DeviceBase device, bool showTip, bool showToggle)
        {
            this._mainWindow = mainWindow;
            this._currentDevice = device;

            // Both buttons take this control as DataContext so their bindings read IsMinSizeAble
            // and IsTipVisible.
            this.btnMin.DataContext = this;
            this.btnTip.DataContext = this;
            this.IsMinSizeAble = (showToggle == true) ? Visibility.Visible : Visibility.Collapsed;
            this.IsTipVisible = (showTip == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 得到参数功能模块
        /// </summary>
        /// <returns></returns>
        public ParamModule GetControlModule()
        {
            // Returns null when the frame holds nothing yet or holds something that is not a
            // ParamModule, and SetByProfile then does nothing.
            return this.frameModule.Content as ParamModule;
        }

        /// <summary>
        /// 设置框架控制模块
        /// </summary>
        /// <returns></returns>
        public void SetByProfile()
        {
            var module = this.GetControlModule();
            if (module != null)
            {
                module.SetByProfile();
            }
        }

        /// <summary>
        /// 是否可以最小化-对外显示
        /// </summary>
        public Visibility IsMinSizeAble
        {
            get
            {
                return _isMinSizeAble;
            }
            set
            {
                base.SetValue(ref _isMinSizeAble, value);
            }
        }

        /// <summary>
        /// 是否显示提示信息-对外显示
        /// </summary>
        public Visibility IsTipVisible
        {
            get
            {
                return _isTipVisible;
            }
            set
            {
                base.SetValue(ref _isTipVisible, value);
            }
        }

        /// <summary>
        /// 设置默认尺寸
        /// </summary>
        /// <param name="normalHeight"></param>
        public virtual void SetNormalSize(double normalHeight)
        {
            this._normalHeight = normalHeight;
            // While minimized only the stored value changes; the new height takes effect when the
            // panel is expanded again.
            if (this._isMinSize == false)
            {
                this.Height = this._normalHeight;
            }
        }

        /// <summary>
        ///  设置控件最小尺寸
        /// </summary>
        /// <param name="isMinSize"></param>
        public void SetMinSize(bool isMinSize)
        {
            this._isMinSize = isMinSize;

            if (this._isMinSize == true)
            {
                // 40 is the collapsed height, the same value SwitchSize animates to and from.
                this.Height = 40;
            }
            else
            {
                this.Height = this._normalHeight;
            }
            // Hidden rather than Collapsed, so the tip keeps its layout space while minimized.
            this.IsTipVisible = (this._isMinSize == true) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 转换大小（按压显示信息）
        /// </summary>
        public virtual void SwitchSize()
        {
            // A panel whose toggle is collapsed is never resized here, though SetMinSize can still
            // resize it.
            if (IsMinSizeAble == Visibility.Visible)
            {
                this._isMinSize = !this._isMinSize;

                if (this._isMinSize == true)
                {
                    // For example a panel with normal height 150 animates from 150 to 40 over 200
                    // when collapsing, and from 40 back to 150 when expanding.
                    AnimationEffect.HeightScale(this, this._normalHeight, 40, 200, this.HeightScale_Completed);
                }
                else
                {
                    AnimationEffect.HeightScale(this, 40, this._normalHeight, 200, this.HeightScale_Completed);
                }
                this.IsTipVisible = (this._isMinSize == true) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// 调整大小完毕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HeightScale_Completed(object sender, EventArgs e)
        {
            // The sender is the animation's ClockGroup; the handler detaches itself so it runs
            // once, and the first child's To value is written straight to Height to keep the final
            // size.
            var cg = sender as ClockGroup;
            if (cg != null)
            {
                cg.Completed -= HeightScale_Completed;
                var da = ((DoubleAnimation)cg.Children[0].Timeline);
                var target = Storyboard.GetTarget((DependencyObject)da) as FrameworkElement;
                target.Height = (double)da.To;
            }
        }

        /// <summary>
        /// 是否最小化状态（for xaml）
        /// </summary>
        protected bool IsMinSize
        {
            get
            {
                return this._isMinSize;
            }
        }

        #region 事件处理
        /// <summary>
        /// 鼠标小按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.SwitchSize();
            // IsMinSize is read after SwitchSize flips it, so collapsing fades the tip from 1 to 0
            // and expanding fades it back; if the toggle is not visible the state is unchanged and
            // the fade matches it.
            if (IsMinSize == true)
            {
                AnimationEffect.OpacityAnimationShow(this.btnTip, 1, 0, 200, null);
            }
            else
            {
                AnimationEffect.OpacityAnimationShow(this.btnTip, 0, 1, 200, null);
            }
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left-button press here toggles the panel exactly as the minimize button does.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.SwitchSize();
                if (IsMinSize == true)
                {
                    AnimationEffect.OpacityAnimationShow(this.btnTip, 1, 0, 200, null);
                }
                else
                {
                    AnimationEffect.OpacityAnimationShow(this.btnTip, 0, 1, 200, null);
                }
            }
        }

        #endregion
    }
}
