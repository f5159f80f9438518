/*
 * Shows every device in Global.AllDevices as a rotating carousel of MenuBox items on a canvas,
 * with a frame below that hosts an info sub-page chosen by device type and active state. On the
 * first load with a device ready, the canvas fades out. Its completion handler then builds the
 * items, padding the list with blank slots, and starts a background thread. That thread calls
 * rotate on the UI thread every pass while _isBreak is false. rotate eases _currentAngle toward
 * _targetAngle, lays items out on an ellipse and makes the largest item current. On arrival it
 * acts on the _switchState bits, either posting a device-switch message or opening the function
 * page. Mouse handlers set _targetAngle and those bits, and dragging the canvas spins the wheel.
 */
using BelteTor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections.ObjectModel;
using ToolLibrary;
using System.Windows.Navigation;
using OEMDriver.Controller;
using UiLibrary;

namespace OEMDriver.Pages
{
    /// <summary>
    /// PageHome.xaml 的交互逻辑
    /// </summary>
    public partial class PageHome : NavigationPage
    {
        public override PageIndex PageId
        {
            get { return PageIndex.Home; }
        }

        /// <summary>
        /// Reset on canvas mouse down and updated on each drag move, so each move turns the wheel
        /// only by its own delta.
        /// </summary>
        double _lastDragX = 0;//鼠标按下时的X坐标
        /// <summary>
        /// When true the background loop skips rotate; rotate sets it on arrival and click handlers
        /// clear it.
        /// </summary>
        bool _isBreak = false;
        /// <summary>
        /// Ends the background loop; only Window_Closed sets it.
        /// </summary>
        bool _isExit = false;//窗口是否退出

        ObservableCollection<MenuBox> _listMenuBox = null;//按钮列表

        /// <summary>
        /// Pixels reserved on each side of the canvas: layout width is ActualWidth minus twice
        /// this, and it is added back to each Left.
        /// </summary>
        int _offset = 135;

        double _minWidth = 200;//缩小图片的最小宽度
        double _showerHeight = 0;//轮盘image高度
        double _showerWidth = 0;//轮盘image宽度

        /// <summary>
        /// Current angle of item 0, in radians. rotate moves it toward _targetAngle a fraction at a time.
        /// </summary>
        double _currentAngle = 0; // 现在角度
        /// <summary>
        /// Angle in radians that _currentAngle eases toward; drags and clicks change it.
        /// </summary>
        double _targetAngle = 0;// 目标代表位置

        /// <summary>
        /// Angle between adjacent slots, 2π divided by the slot count (72° for 5 slots).
        /// </summary>
        double _slotAngle = 0;//两个产品之间的绝对位置
        /// <summary>
        /// Half the maximum item size: an item's size is _size * (1 + sin θ), so it ranges from 0
        /// to 440.
        /// </summary>
        const double _size = 220;

        MenuBox _currentItem = null;//选中的按钮
        bool _isDeviceReady = false;
        /// <summary>
        /// Also used as bit flags. Mouse down sets 1, release ORs in 2, and a change of front item
        /// ORs in 4. rotate tests 6 for a device switch and 3 for the function page. For example,
        /// press and release with no change gives 3, and press, release and a new front item gives
        /// 7.
        /// </summary>
        int _switchState = 0;//0 静止；1鼠标按下；2 鼠标抬起；3 旋转；4消失；5产品消失；6出现
        /// <summary>
        /// Set by MouseEnter and never cleared on leave, so it holds the last item hovered.
        /// </summary>
        MenuBox _itemChoose = null;//正在旋转的选中的产品设备按钮
        /// <summary>
        /// Set only by a press on an item, not on empty canvas; it is required before rotate opens
        /// the function page.
        /// </summary>
        bool itemMouseDown = false;

        protected DeviceBase _currentDevice
        {
            get
            {
                return Global.CurrDevice;
            }
        }
        /// <summary>
        /// 键盘产品数据类型
        /// </summary>
        private struct ProductParam
        {
            /// <summary>
            /// One carousel slot: image, width scale, and margin. Blank padding slots have a null
            /// image and an empty name.
            /// </summary>
            public BitmapImage Img;
            public string Name;
            public double Scale;
            public Thickness Thkness;

            public ProductParam(BitmapImage img, string name, double scale, Thickness thickness)
            {
                this.Img = img;
                this.Name = name;
                this.Scale = scale;
                this.Thkness = thickness;
            }
        }

        public PageHome(MainWindow mainWindow, bool isDeviceReady)
        {
            // InitPage relies on the named elements that InitializeComponent creates.
            InitializeComponent();
            InitPage(mainWindow, isDeviceReady);

            this.Loaded += new RoutedEventHandler(PageHome_Loaded);
            this.Unloaded += new RoutedEventHandler(PageHome_Unloaded);
            this.SizeChanged += new SizeChangedEventHandler(PageHome_SizeChanged);
            frameInfo.Navigating += FrameInfo_Navigating;
        }

        private MainWindow _mainWindow
        {
            get
            {
                // Null when _mainWnd is not a MainWindow, which the rotate branches check for.
                return _mainWnd as MainWindow;
            }
        }

        /// <summary>
        /// 装载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageHome_Loaded(object sender, RoutedEventArgs e)
        {
            // Added on every load and removed on unload, so repeated loads never stack handlers.
            this.PreviewMouseDown += PageHome_PreviewMouseDown;
            this.PreviewMouseUp += PageHome_PreviewMouseUp;
            cvsProduct.MouseDown += new MouseButtonEventHandler(cvsProduct_MouseDown);
            cvsProduct.MouseMove += new MouseEventHandler(cvsProduct_MouseMove);

            // The carousel is built only once, and only when a device is ready; later loads just
            // resubscribe.
            if (_listMenuBox != null)
                return;
            if (!_isDeviceReady)
                return;
            // Fades the canvas from 1 to 0 over 200 ms; the items are built in the completion
            // callback.
            AnimationEffect.OpacityAnimationShow(cvsProduct, 1, 0, 200, OpacityAnimation_Completed);
        }

        private void PageHome_Unloaded(object sender, RoutedEventArgs e)
        {
            this.PreviewMouseDown -= PageHome_PreviewMouseDown;
            this.PreviewMouseUp -= PageHome_PreviewMouseUp;
            cvsProduct.MouseDown -= new MouseButtonEventHandler(cvsProduct_MouseDown);
            cvsProduct.MouseMove -= new MouseEventHandler(cvsProduct_MouseMove);
        }

        private void FrameInfo_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Cancels back, forward and refresh navigation in the info frame, so only explicit
            // Navigate calls change the sub-page.
            if (e.NavigationMode != NavigationMode.New) { e.Cancel = true; }
        }

        private void PageHome_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isDeviceReady)
            {
                // Caches layout size for rotate, and re-lays out only once items exist.
                _showerHeight = cvsProduct.ActualHeight;
                _showerWidth = (cvsProduct.ActualWidth - _offset * 2);
                if (_listMenuBox != null)
                    rotate();
            }
        }

        private void OpacityAnimation_Completed(object sender, EventArgs e)
        {
            // 产品切换线程
            new Thread(() =>
            {
                while (!_isExit)
                {
                    if (!_isBreak)
                    {
                        Dispatcher.Invoke(new ThreadStart(() =>
                        {
                            rotate();
                        }));
                    }
                    TimerEx.Delay(10);
                }
            }) { IsBackground = true }.Start();

            _listMenuBox = new ObservableCollection<MenuBox>();
            ObservableCollection<ProductParam> ListProduct = new ObservableCollection<ProductParam>();
            foreach (DeviceBase device in Global.AllDevices)
            {
                Thickness tc = new Thickness(0);
                double scale = 1;
                // Virtual disk devices are drawn 1.45 times wider and shifted 30 px down.
                if (device.DevType == DeviceType.VirtualUdisk)
                {
                    scale = 1.45;
                    tc = new Thickness(0, 30, 0, 0);
                }
                ListProduct.Add(new ProductParam(device.ProductImage, device.ProductName, scale, tc));
            }
            int count = Global.AllDevices.Count;
            // Pads to 5 slots. A count of 0, 2 or 4 gets blanks appended; for 2 this gives
            // [A,B,_,_,_]. A count of 3 gets two blanks moved to index 2, giving [A,B,_,_,C], so
            // the real devices sit at 0, 1 and 4. A count of 1 or 5 and more is unchanged.
            if(count != 1 && count < 5)
            {
                if (count == 3)
                {
                    ListProduct.Add(new ProductParam(null, "", 1, new Thickness(0)));
                    ListProduct.Move(ListProduct.Count - 1, 2);
                    ListProduct.Add(new ProductParam(null, "", 1, new Thickness(0)));
                    ListProduct.Move(ListProduct.Count - 1, 2);
                    count = 5;
                }
                else
                {
                    int t = 5 - count;
                    for (int j = 0; j < t; j++)
                    {
                        ListProduct.Add(new ProductParam(null, "", 1, new Thickness(0)));
                        count++;
                    }
                }
            }
            _slotAngle = 2 * Math.PI / count;
            cvsProduct.Children.Clear();
            // c numbers only real devices. Blank slots have an empty name, take ID -1 and do not
            // advance it, so IDs stay aligned with Global.AllDevices.
            int c = 0;
            for (int i = 0; i < count; i++)
            {
                // The label uses the slot number, so blanks also consume a number.
                MenuBox mb = new MenuBox(ListProduct[i].Img,
                    ListProduct[i].Name, $"device {i+1}", ListProduct[i].Name.Length != 0 ? c : -1, ListProduct[i].Scale);
                if (ListProduct[i].Name.Length != 0)
                    c++;
                // Fixed slot angle in [0, 2π); click handlers use it to compute the angle that
                // brings this item to the front.
                mb.rotate = (_slotAngle * i + 2 * Math.PI) % (2 * Math.PI);
                mb.PreviewMouseDown += item_MouseDown;
                mb.PreviewMouseUp += item_MouseUp;
                mb.MouseLeave += item_MouseLeave;
                mb.MouseEnter += item_MouseEnter;
                mb.Margin = ListProduct[i].Thkness;
                _listMenuBox.Add(mb);
                cvsProduct.Children.Add(mb);
            }
            // Asin(1) is π/2, where sin = 1 gives item 0 the full 440 size and cos = 0 centres it
            // horizontally; the canvas then fades back in.
            _targetAngle = _currentAngle = Math.Asin(1);
            AnimationEffect.OpacityAnimationShow(cvsProduct, 0, 1, 200);
        }

        /// <summary>
        /// 加载本页面
        /// </summary>
        public override void LoadPage()
        {
            // The page opacity is reset and animated from 0 to 1 over 500 ms at Loaded priority,
            // after the page has been laid out.
            SetInfoArea(); // 把device的数据刷新到控件

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(() => {
                this.Opacity = 0;
                DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(500)));
                this.BeginAnimation(OpacityProperty, animation);
            }));
        }

        /// <summary>
        /// 把device的数据刷新到控件
        /// </summary>
        public void RefreshDeviceInfo(DeviceBase device)
        {
            // Does nothing unless the frame currently holds a PageDeviceInfo.
            var info2 = frameInfo.Content as PageDeviceInfo;
            if (info2 != null)
            {
                info2.RefreshDeviceInfo(device);
            }
        }

        public void SetInfoArea()
        {
            if(_currentDevice != null)
            {
                var info2 = frameInfo.Content as PageDeviceInfo;
                PageDeviceInfo newInfo;
                // An inactive device gets the disconnect page, headsets get PageDeviceInfoQf, and
                // every other type gets PageDeviceInfoJm.
                if (_currentDevice.IsActive)
                {
                    if (_currentDevice.DevType == DeviceType.Keyboard)
                    {

                        newInfo = new PageDeviceInfoJm(_mainWindow, _currentDevice);
                    }
                    else if (_currentDevice.DevType == DeviceType.Mouse)
                    {
                        newInfo = new PageDeviceInfoJm(_mainWindow, _currentDevice);
                    }
                    else if (_currentDevice.DevType == DeviceType.Headsets)
                    {
                        newInfo = new PageDeviceInfoQf(_mainWindow, _currentDevice);
                    }
                    else
                    {
                        newInfo = new PageDeviceInfoJm(_mainWindow, _currentDevice);
                    }
                }
                else
                {
                    newInfo = new PageDeviceInfoDisconnect(_mainWindow, _currentDevice);
                }

                // 加载新页面
                if (info2 == null)
                {
                    frameInfo.Navigate(newInfo);
                    newInfo.LoadPage();
                }
                else // 先卸载旧页面，加载新页面
                {
                    // Passes NavigatingPage as the callback that navigates the frame to the new
                    // page and loads it.
                    info2.UnloadPage(NavigatingPage, newInfo);
                }
            }
        }

        /// <summary>
        /// 加载轮询中的子页面，动态加载页面
        /// </summary>
        /// <param name="page"></param>
        public void NavigatingPage(FrameSubPage page)
        {
            frameInfo.Navigate(page); // 加载新页面
            page.LoadPage();
        }

        /// <summary>
        /// Normalises current to [0, 2π) and unwraps target so it is not below current. If the
        /// forward gap is under π, it moves one sixth of the gap forward; otherwise it moves one
        /// sixth of the way around backward. Example: current 0.2, target 6.0 gives a gap of 5.8,
        /// which is over π, so current steps by -(2π + 0.2 - 6.0)/6 ≈ -0.08 and takes the short
        /// way.
        /// </summary>
        public void rotate()
        {
            _currentAngle = (_currentAngle + 2 * Math.PI) % (2 * Math.PI);
            if (_targetAngle - _currentAngle < 0)
                _targetAngle = _targetAngle + 2 * Math.PI;
            if (_targetAngle - _currentAngle < Math.PI)
            {
                _currentAngle = _currentAngle + (_targetAngle - _currentAngle) / 6;
            }
            else
            {
                _currentAngle = _currentAngle - (2 * Math.PI + _currentAngle - _targetAngle) / 6;
            }
            // Within one degree of the target it snaps there and pauses the background loop until
            // the next click.
            if (_targetAngle != 0 && Math.Abs((_targetAngle + 2 * Math.PI) % (2 * Math.PI) - (_currentAngle + 2 * Math.PI) % (2 * Math.PI)) < (2 * Math.PI) / 360)
            {
                _currentAngle = _targetAngle;
                _isBreak = true;

                if (_currentItem != null)
                {
                    // Bits 2 and 4 mean a release brought a new item to the front, so the main
                    // window is told to switch to its device. Blank slots have ID -1 and are
                    // skipped.
                    if ((_switchState & 6) == 6)
                    {
                        // 执行设备对应的程序
                        if (_mainWindow != null && _currentItem.ID >= 0)
                        {
                            IntPtr winHandle = new WindowInteropHelper(_mainWindow).Handle;
                            Win32.PostMessage(winHandle, Win32.UM_DEVICE_SWITCH, _currentItem.ID, 0);
                        }

                        _switchState = 0;//改变状态
                    }
                    else if ((_switchState & 3) == 3 && itemMouseDown)
                    {
                        // 转到功能页面
                        if (itemMouseDown && _mainWindow != null)
                        {
                            _mainWindow.GotoFunctionPage();
                        }

                        itemMouseDown = false;
                    }
                }
            }

            // 设置选中的按钮
            MenuBox max = null;//界面最大图片
            double maxWidth = 0;
            if (_listMenuBox != null)
            {
                for (int i = 0; i < _listMenuBox.Count; i++)
                {
                    MenuBox theMenuBox = _listMenuBox[i];
                    if (theMenuBox == null)
                        continue;
                    // θ = slot angle + current angle. sin θ sets size (0 to 440, with width
                    // clamped to 200/Scale) and cos θ sets horizontal position. For example, θ =
                    // π/2 gives size 440, centred; θ = 3π/2 gives size 0, clamped to 200 and fully
                    // transparent.
                    double sin_value = Math.Sin(_slotAngle * i + _currentAngle);
                    double cos_value = Math.Cos(_slotAngle * i + _currentAngle);

                    double size = _size + _size * sin_value;//图标切换范围440：200
                    //图标宽度
                    double width = size;
                    if (width < _minWidth / theMenuBox.Scale)
                        width = _minWidth / theMenuBox.Scale;
                    //图标高度
                    double cvsHeight = width;
                    //设置宽高
                    theMenuBox.Width = width * theMenuBox.Scale;
                    theMenuBox.Height = cvsHeight;

                    //图标定位
                    double top = (_showerHeight - theMenuBox.Height) / 2;
                    double left = _showerWidth / 2 + cos_value * _showerWidth/2 - width * theMenuBox.Scale / 2 + _offset;//计算Left
                    //控件下沉
                    double buttonWidth = width;

                    if (buttonWidth > maxWidth)//选种最大的图标为选中图片
                    {
                        maxWidth = buttonWidth;
                        max = theMenuBox;
                    }
                    Canvas.SetLeft(theMenuBox, left);
                    Canvas.SetTop(theMenuBox, top);
                    // Z-order follows width, so front items draw over back ones.
                    Panel.SetZIndex(theMenuBox, (int)buttonWidth);
                    //透明度
                    if (theMenuBox.Width <= _minWidth)
                        theMenuBox.Opacity = size / (_size * 2);
                    else
                        theMenuBox.Opacity = 1;
                }
            }
            if (max != null)
            {
                // The largest item becomes current; the label binding switches to it and bit 4 is
                // set.
                if (max != _currentItem)//如果选中不同与之前的图标则进行文本切换
                {
                    _currentItem = max;
                    this.tbMode.DataContext = _currentItem;
                    _switchState |= 4;//出现
                }
                //消失
                if (max.Width == (_size * 2))
                    tbMode.Opacity = 1;
                else
                    tbMode.Opacity = 1 - (_size * 2 - max.Width) / 50;//出现、消失
            }
        }

        /// <summary>
        /// 子页面发出切换设备完成的消息
        /// </summary>
        public void Task_DeviceSelectedChanged_Completed(object sender, EventArgs e)
        {
        }

        private void PageHome_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Page-level preview events tunnel before the item's own. A release inside the canvas
            // height turns the hovered item to the front: item angle is rotate + current, so the
            // target is π/2 - rotate.
            if (_mainWindow.IsDeviceReady && _itemChoose != null)
            {
                Point point = e.GetPosition(cvsProduct);
                if (point.Y > 0 && point.Y < cvsProduct.Height)
                {
                    _targetAngle = Math.PI / 2 - _itemChoose.rotate;
                    _isBreak = false;
                    _switchState |= 2;
                }
            }
        }

        private void PageHome_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_mainWindow.IsDeviceReady && _itemChoose != null)
            {
                Point point = e.GetPosition(cvsProduct);
                if (point.Y > 0 && point.Y < cvsProduct.Height)
                {
                    _switchState = 1;
                    // Press feedback: the image margin becomes 15, and item_MouseUp sets it to 20.
                    _itemChoose.btnImg.Margin = new Thickness(15);
                }
            }
        }

        /// <summary>
        /// 鼠标松开产品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_mainWindow.IsDeviceReady)
            {
                _isBreak = false;
                MenuBox menuBox = sender as MenuBox;
                // Same front-item target as the page handler, here for the released item itself.
                _targetAngle = Math.PI / 2 - menuBox.rotate;
                _switchState |= 2;

                if (_itemChoose != null)
                {
                    _itemChoose.btnImg.Margin = new Thickness(20);
                }
            }
        }

        private void item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_mainWindow.IsDeviceReady)
            {
                // Resets the flags to "pressed" and marks that the press landed on an item.
                _switchState = 1;
                itemMouseDown = true;
            }
        }

        private void item_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void item_MouseEnter(object sender, MouseEventArgs e)
        {
            _itemChoose = sender as MenuBox;
        }

        private void cvsProduct_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // 0.01 rad per pixel: dragging right lowers the target and dragging left raises
                // it, so 50 px right turns it by 0.5 rad. rotate is called directly so the wheel
                // follows even while the loop is paused.
                double count = e.GetPosition(cvsProduct).X;
                if (count > _lastDragX)
                {
                    double p = (count - _lastDragX) * 0.01;
                    _targetAngle = (_targetAngle - p + (2 * Math.PI)) % (2 * Math.PI);
                }
                else if (count != _lastDragX)
                {
                    double p = (_lastDragX - count) * 0.01;
                    _targetAngle = (_targetAngle + p + (2 * Math.PI)) % (2 * Math.PI);
                }
                // Updated on each move so the rotation follows the change since the last event.
                _lastDragX = count;
                rotate();
            }
        }

        private void cvsProduct_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _lastDragX = e.GetPosition(cvsProduct).X;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _isExit = true;
        }
        #region 初始化
        /// <summary>
        /// Without a device, the carousel and profile area are hidden and the no-device text is
        /// shown; _isDeviceReady also gates the carousel build and SizeChanged layout.
        /// </summary>
        private void InitPage(MainWindow mainWindow, bool isDeviceReady)
        {
            _mainWnd = mainWindow;
            _isDeviceReady = isDeviceReady;
            if (!_isDeviceReady)//无键盘显示提示视图
            {
                this.cvsProduct.Visibility = Visibility.Collapsed;
                this.gdProfileArea.Visibility = Visibility.Collapsed;

                this.tbNoDevice.Visibility = Visibility.Visible;
            }
            else
            {
                this.cvsProduct.Visibility = Visibility.Visible;
                this.gdProfileArea.Visibility = Visibility.Visible;

                this.tbNoDevice.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
