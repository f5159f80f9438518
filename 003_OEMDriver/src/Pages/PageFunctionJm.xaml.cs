/*
 * Drives the key and button assignment screen for one mouse or keyboard device: a product picture,
 * a list of keys, a list of function types and a detail frame where the chosen function's menu
 * opens. Choosing a key sets `_device.CurrentButton` and selects its function item. That item
 * either opens a reusable submenu or writes a fixed function through `SetKeyButtonFunction`.
 * `KeyButtonFunctionChanged` then updates row heights, the Default/Custom mode and the product
 * picture. `_device.sel_fn_layer` chooses whether `ObscKeyButtons` or `ObscFnKeyButtons` feeds the
 * list. Column 0 of `gdSub` is animated between widths 0, 174 and 350 to hide, narrow or widen the
 * detail frame.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using BelteTor;
using LangLibrary;
using OEMDriver.Pages.FunctionMenu;
using UiLibrary;

namespace OEMDriver.Pages
{
    public partial class PageFunctionJm : PageFunction
    {
        /// <summary>
        /// `InitPage` reads named XAML controls, `_device` and `_mainWnd`, so it runs after
        /// `InitializeComponent` and `InitParam`. Handler wiring is left to `Loaded`, so that it is
        /// paired with the removal in `Unloaded`.
        /// </summary>
        public PageFunctionJm(MainWindow mainWindow, DeviceBase device)
        {
            this.InitializeComponent();
            this.InitParam(mainWindow, device);
            this.InitPage();
            this.Loaded += new RoutedEventHandler(this.PageFunction_Loaded);
            this.Unloaded += new RoutedEventHandler(this.PageFunction_Unloaded);
        }

        /// <summary>
        /// Yields null when `_mainWnd` is not a `MainWindow`, and that null is passed on to every
        /// menu and page built in `InitPage`.
        /// </summary>
        private MainWindow _mainWindow
        {
            get
            {
                return this._mainWnd as MainWindow;
            }
        }

        /// <summary>
        /// Most subscriptions here are to static events, so each one is matched by a removal in
        /// `PageFunction_Unloaded`. A later `Loaded` then adds a fresh handler rather than a second
        /// one.
        /// </summary>
        private void PageFunction_Loaded(object sender, RoutedEventArgs e)
        {
            PageProduct.keyButtonClick += new PageProduct.ButtonClickEvent(this.KeyButton_Click);
            PageProduct.ButtonMouseEnter += new PageProduct.ButtonMouseEnterLeaveEvent(this.Chkb_MouseEnter);
            PageProduct.ButtonMouseLeave += new PageProduct.ButtonMouseEnterLeaveEvent(this.Chkb_MouseLeave);
            MenuBase.KeyButtonFunctionChanged += new MenuBase.KeyButtonFunctionChangedEvent(this.KeyButtonFunctionChanged);
            this.fuctionMode.RadioModeChanged += new UserMode.RadioModeChangedEvent(this.RaidoModeChanged);
            // `ScrollbarEventSetter.MouseEnter` and `MouseLeave` are delegate fields rather than
            // events, so handlers are chained with `Delegate.Combine`. The `Delegate.Remove` in
            // `Unloaded` matches on the same target and method.
            ScrollbarEventSetter.MouseEnter = (ScrollbarEventSetter.MouseEnterEvent)Delegate.Combine(ScrollbarEventSetter.MouseEnter, new ScrollbarEventSetter.MouseEnterEvent(this.Chkb_MouseEnter));
            ScrollbarEventSetter.MouseLeave = (ScrollbarEventSetter.MouseLeaveEvent)Delegate.Combine(ScrollbarEventSetter.MouseLeave, new ScrollbarEventSetter.MouseLeaveEvent(this.Chkb_MouseLeave));
            this.lvDistribution.SelectionChanged += new SelectionChangedEventHandler(this.LvDistribution_SelectionChanged);
            this.lvBtnFunction.SelectionChanged += new SelectionChangedEventHandler(this.LvBtnFunction_SelectionChanged);
            ListViewItemEventSetter.lvMouseButtonDownUpEvent += new MouseButtonEventHandler(this.LvMouseLeftButtonDownEvent);
            this.frameDetailMenu.Navigating += new NavigatingCancelEventHandler(this.FrameDetailMenu_Navigating);
            this.scvProduct.PreviewMouseWheel += new MouseWheelEventHandler(this.ScvProduct_PreviewMouseWheel);
            this._device.ProfileSelectedChanged = (DeviceBase.ProfileSelectedChangedEvent)Delegate.Combine(this._device.ProfileSelectedChanged, new DeviceBase.ProfileSelectedChangedEvent(this.ProfileSelectedChanged));
            Global.LanguageChanged += new Global.LanguageSelectChangedEvent(this.LanguageChanged);
            // Queued at Loaded priority: the page is made invisible and a 10 ms nudge to opacity
            // 0.01 runs first. Its completion starts the 250 ms fade-in and the first
            // `LanguageChanged`, so button info is filled only after layout.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(delegate
            {
                base.Opacity = 0.0;
                DoubleAnimation doubleAnimation = new DoubleAnimation(0.01, new Duration(TimeSpan.FromMilliseconds(10.0)));
                doubleAnimation.Completed += new EventHandler(FadeOutCompleted);
                base.BeginAnimation(OpacityProperty, doubleAnimation);
            }));
        }

        private void PageFunction_Unloaded(object sender, RoutedEventArgs e)
        {
            PageProduct.keyButtonClick -= new PageProduct.ButtonClickEvent(this.KeyButton_Click);
            PageProduct.ButtonMouseEnter -= new PageProduct.ButtonMouseEnterLeaveEvent(this.Chkb_MouseEnter);
            PageProduct.ButtonMouseLeave -= new PageProduct.ButtonMouseEnterLeaveEvent(this.Chkb_MouseLeave);
            MenuBase.KeyButtonFunctionChanged -= new MenuBase.KeyButtonFunctionChangedEvent(this.KeyButtonFunctionChanged);
            this.fuctionMode.RadioModeChanged -= new UserMode.RadioModeChangedEvent(this.RaidoModeChanged);
            ScrollbarEventSetter.MouseEnter = (ScrollbarEventSetter.MouseEnterEvent)Delegate.Remove(ScrollbarEventSetter.MouseEnter, new ScrollbarEventSetter.MouseEnterEvent(this.Chkb_MouseEnter));
            ScrollbarEventSetter.MouseLeave = (ScrollbarEventSetter.MouseLeaveEvent)Delegate.Remove(ScrollbarEventSetter.MouseLeave, new ScrollbarEventSetter.MouseLeaveEvent(this.Chkb_MouseLeave));
            this.lvDistribution.SelectionChanged -= new SelectionChangedEventHandler(this.LvDistribution_SelectionChanged);
            this.lvBtnFunction.SelectionChanged -= new SelectionChangedEventHandler(this.LvBtnFunction_SelectionChanged);
            ListViewItemEventSetter.lvMouseButtonDownUpEvent -= new MouseButtonEventHandler(this.LvMouseLeftButtonDownEvent);
            this.frameDetailMenu.Navigating -= new NavigatingCancelEventHandler(this.FrameDetailMenu_Navigating);
            Global.LanguageChanged -= new Global.LanguageSelectChangedEvent(this.LanguageChanged);
            this.scvProduct.PreviewMouseWheel -= new MouseWheelEventHandler(this.ScvProduct_PreviewMouseWheel);
            if (this._device != null)
            {
                this._device.ProfileSelectedChanged = (DeviceBase.ProfileSelectedChangedEvent)Delegate.Remove(this._device.ProfileSelectedChanged, new DeviceBase.ProfileSelectedChangedEvent(this.ProfileSelectedChanged));
            }
        }

        /// <summary>
        /// Blocks the calling thread for 200 ms and does no other work.
        /// </summary>
        public override void PreInit()
        {
            Thread.Sleep(200);
        }

        public override void LoadPage()
        {
        }

        /// <summary>
        /// `sender` is the animation's clock. The fade-in is queued at Loaded priority again, and
        /// `LanguageChanged` runs right away, so labels and button info fill in while the page
        /// fades in.
        /// </summary>
        private void FadeOutCompleted(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= new EventHandler(this.FadeOutCompleted);
            base.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(delegate
            {
                DoubleAnimation doubleAnimation = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(250.0)));
                base.BeginAnimation(OpacityProperty, doubleAnimation);
            }));
            this.LanguageChanged();
        }

        /// <summary>
        /// Only `NavigationMode.New` gets through: Back, Forward and Refresh are cancelled, so the
        /// frame shows only what `SetDetailMenu` passes to `Navigate` and never an earlier menu
        /// from the journal.
        /// </summary>
        private void FrameDetailMenu_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.NavigationMode != NavigationMode.New)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// While the pointer is over a product button or a scrollbar, clicks are kept from clearing
        /// the selection in `scvProduct_PreviewMouseDown`.
        /// </summary>
        private void Chkb_MouseEnter(object sender, MouseEventArgs e)
        {
            this._isMouseClickEnable = false;
        }

        private void Chkb_MouseLeave(object sender, MouseEventArgs e)
        {
            this._isMouseClickEnable = true;
        }

        /// <summary>
        /// A click on empty product area clears the key selection and hides the detail column.
        /// Setting `SelectedIndex` to -1 also runs `LvDistribution_SelectionChanged`, which clears
        /// the product highlight.
        /// </summary>
        private void scvProduct_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this._isMouseClickEnable)
            {
                this.lvDistribution.SelectedIndex = -1;
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0.0, 200.0, new EventHandler(GridColumnWidthScale_Completed));
            }
        }

        /// <summary>
        /// _langIndex starts at 255, so the first call always takes the full path: GetFunctionParam
        /// and InitButtonInfo. Later calls with an unchanged language only refresh labels and
        /// button info, clear the selection and snap the function column to 0 with no animation. _device
        /// must implement IInputDevice, or obj is null here.
        /// </summary>
        public override void LanguageChanged()
        {
            DeviceBase deviceBase = this._device;
            IInputDevice obj = deviceBase as IInputDevice;
            if (this._langIndex == LangLibrary.Language.LangId)
            {
                obj.RefreshFunctionParam();
                this.pageProduct.RefreshLabel(deviceBase);
                this.pageProduct.RefreshButtonInfo(deviceBase);
                this.lvDistribution.SelectedIndex = -1;
                this.gdSub.ColumnDefinitions[0].Width = new GridLength(0.0);
                return;
            }
            this._langIndex = LangLibrary.Language.LangId;
            obj.GetFunctionParam();
            this.pageProduct.InitButtonInfo(deviceBase);
        }

        protected override void ThemeChanged()
        {
        }

        /// <summary>
        /// Builds the whole page once, from the constructor. It needs `_device` to implement
        /// `IInputDevice` and to have `DevType` Mouse or Keyboard. With any other type
        /// `pageProduct` stays null and the `FnModeChanged` call below throws.
        /// </summary>
        private void InitPage()
        {
            DeviceBase deviceBase = this._device;
            IInputDevice obj = deviceBase as IInputDevice;
            if (deviceBase.DevType == DeviceType.Mouse)
            {
                this.lbKeyConfig.SetResourceReference(ContentProperty, "LangKey.ButtonSetting");
            }
            else
            {
                this.lbKeyConfig.SetResourceReference(ContentProperty, "LangKey.KeySetting");
            }
            this.cmbbDistribution.DataContext = this;
            ObservableCollection<KeyValuePair<string, int>> observableCollection;
            // The second value of each pair is the filter code: index 0 shows every row, and index
            // 1 shows only rows whose `IsCustom` is set, as applied in
            // `CmbbDistribution_SelectionChanged` and the layer buttons.
            if (deviceBase.DevType == DeviceType.Mouse)
            {
                observableCollection = new ObservableCollection<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("LangKey.AllButtons", 0),
                    new KeyValuePair<string, int>("LangKey.CustomButtons", 1)
                };
            }
            else
            {
                observableCollection = new ObservableCollection<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("LangKey.AllKeys", 0),
                    new KeyValuePair<string, int>("LangKey.CustomKeys", 1)
                };
            }
            this.cmbbDistribution.ItemsSource = observableCollection;
            this.cmbbDistribution.SelectedIndex = 0;
            this.lvBtnFunction.DataContext = this;
            // Each item's first argument must equal its position and its FunctionItem value.
            // SetDetailMenu casts lvBtnFunction.SelectedIndex to FunctionItem, and
            // LvDistribution_SelectionChanged selects by IconID. For Dpi, the last argument is
            // true only when _device.IsSupportDpi.
            this.listFuntionItem = new ObservableCollection<FunctionItemData>
            {
                new FunctionItemData(0, "LangKey.Default", "Theme.FuntionItem.Default.Normal", "Theme.FuntionItem.Default.Selected", true),
                new FunctionItemData(1, "LangKey.KeyboardFunction", "Theme.FuntionItem.KeyboardFunction.Normal", "Theme.FuntionItem.KeyboardFunction.Selected", true),
                new FunctionItemData(2, "LangKey.MouseFunction", "Theme.FuntionItem.MouseFunction.Normal", "Theme.FuntionItem.MouseFunction.Selected", true),
                new FunctionItemData(3, "LangKey.DpiSetting", "Theme.FuntionItem.Dpi.Normal", "Theme.FuntionItem.Dpi.Selected", this._device != null && base._device.IsSupportDpi),
                new FunctionItemData(4, "LangKey.Macro", "Theme.FuntionItem.Macro.Normal", "Theme.FuntionItem.Macro.Selected", true),
                new FunctionItemData(5, "LangKey.SwitchLighting", "Theme.FuntionItem.Lighting.Normal", "Theme.FuntionItem.Lighting.Selected", false),
                new FunctionItemData(6, "LangKey.SwitchProfile", "Theme.FuntionItem.Profile.Normal", "Theme.FuntionItem.Profile.Selected", false),
                new FunctionItemData(7, "LangKey.Multimedia", "Theme.FuntionItem.Multimedia.Normal", "Theme.FuntionItem.Multimedia.Selected", true),
                new FunctionItemData(8, "LangKey.WindowsShortcut", "Theme.FuntionItem.WindowsShortcut.Normal", "Theme.FuntionItem.WindowsShortcut.Selected", true),
                new FunctionItemData(9, "LangKey.Disable", "Theme.FuntionItem.Disable.Normal", "Theme.FuntionItem.Disable.Selected", true),
                new FunctionItemData(10, "LangKey.FnExternButton", "Theme.FuntionItem.Fn.Normal", "Theme.FuntionItem.Fn.Selected", false),
                new FunctionItemData(11, "LangKey.LanchProgram", "Theme.FuntionItem.Program.Normal", "Theme.FuntionItem.Program.Selected", false),
                new FunctionItemData(12, "LangKey.TextFunction", "Theme.FuntionItem.Text.Normal", "Theme.FuntionItem.Text.Selected", false),
                new FunctionItemData(13, "LangKey.DigitizerTouch", "Theme.FuntionItem.Digitizer.Normal", "Theme.FuntionItem.Digitizer.Selected", false)
            };
            this.lvBtnFunction.ItemsSource = this.listFuntionItem;
            this.btnTip.SetResourceReference(ToolTipProperty, "LangKey.FnTip");
            this.lbDistribution.SetResourceReference(ContentProperty, "LangKey.Assignment");
            this.lbProfile.SetResourceReference(ContentProperty, "LangKey.Profiles");
            this.radioDefault.SetResourceReference(ContentProperty, "LangKey.Default");
            this.radioCustom.SetResourceReference(ContentProperty, "LangKey.Custom");
            this.btnNormalMode.SetResourceReference(ContentProperty, "LangKey.StandardMode");
            this.btnFnMode.SetResourceReference(ContentProperty, "LangKey.FnMode");
            this.lbDistribution.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            this.lbKeyConfig.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            this.lbProfile.SetResourceReference(ForegroundProperty, "Theme.Color.Foreground");
            this.btnContract.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Contract.Normal");
            this.btnContract.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Contract.Hover");
            this.btnContract.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Contract.Normal");
            this.btnExtand.SetResourceReference(ImageButton.NormalImageProperty, "Theme.Common.Extand.Normal");
            this.btnExtand.SetResourceReference(ImageButton.HoverImageProperty, "Theme.Common.Extand.Hover");
            this.btnExtand.SetResourceReference(ImageButton.PressedImageProperty, "Theme.Common.Extand.Normal");
            // The left panel starts closed through `btnContract_Click` at the end of this method,
            // so the extend button is made visible there. The Fn tip shows only on the Fn layer.
            this.btnExtand.Visibility = Visibility.Hidden;
            this.btnTip.Visibility = Visibility.Hidden;
            // The normal layer is active at start, so its button is disabled and the Fn layer
            // button enabled.
            this.SetFrontSideButtonState(true);
            this.radioDefault.DataContext = this.fuctionMode;
            this.radioCustom.DataContext = this.fuctionMode;
            // Each submenu is built once and reused; `SetDetailMenu` navigates to the stored
            // instance and calls `ReLoad` each time it is shown.
            this._kbdMenu = new MenuKeyboardJm(this._mainWindow, this._device);
            this._btnMenu = new MenuButtonJm(this._mainWindow, this._device);
            this._dpiMenu = new MenuDpiJm(this._mainWindow, this._device);
            this._macroMenu = new MenuMacroJm(this._mainWindow, this._device);
            this._profileMenu = new MenuProfile(this._mainWindow, this._device);
            this._multiMediaMenu = new MenuMultiMedia(this._mainWindow, this._device);
            this._shortcutMenu = new MenuShortcut(this._mainWindow, this._device);
            // The detail frame starts hidden. Width is set directly here, not animated, since
            // nothing is selected yet.
            this.gdSub.ColumnDefinitions[0].Width = new GridLength(0.0);
            // Function parameters are read before `ObscKeyButtons` is bound as the list source.
            obj.GetFunctionParam();
            this.lvDistribution.ItemsSource = this._device.ObscKeyButtons;
            if (deviceBase.DevType == DeviceType.Mouse)
            {
                // The product page and the height of its scroll viewer depend on device type: 500
                // for a mouse, 400 for a keyboard.
                this.pageProduct = new PageMouse(this._mainWindow, this._device);
                this.scvProduct.Height = 500.0;
            }
            else if (deviceBase.DevType == DeviceType.Keyboard)
            {
                this.pageProduct = new PageKeyboard(this._device);
                this.scvProduct.Height = 400.0;
            }
            this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            this.frameProduct.Navigate(this.pageProduct);
            this._isMouseClickEnable = true;
            this._profileConfigPage = new PageProfileConfig(this._mainWindow, this._device);
            this.framProfile.Navigate(this._profileConfigPage);
            // `checkFunction` returning true puts the radios on Custom; false puts them on
            // Default. This is set after `pageProduct` exists because the check is made on it.
            this.fuctionMode.Mode = ((!this.pageProduct.checkFunction()) ? UserModeIndex.Default : UserModeIndex.Custom);
            this.btnContract_Click(null, null);
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling of the product picture: two lines
        /// left when `Delta` is positive, two lines right otherwise, whatever the size of `Delta`.
        /// Marking it handled stops the viewer's own vertical scroll.
        /// </summary>
        private void ScvProduct_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
                scrollViewer.LineRight();
            }
            e.Handled = true;
        }

        /// <summary>
        /// `Dispatcher.Invoke` runs the body on the page's thread and holds the raising thread
        /// until it ends, so controls are only touched from their own thread. Steps: reload
        /// parameters, rebuild the product buttons, recompute the mode from them, reconcile the
        /// newly selected profile, then return to the normal layer.
        /// </summary>
        private void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
            base.Dispatcher.Invoke(new Action(delegate
            {
                (this._device as IInputDevice).GetFunctionParam();
                this.pageProduct.InitButtonInfo(base._device);
                this.fuctionMode.Mode = ((!this.pageProduct.checkFunction()) ? UserModeIndex.Default : UserModeIndex.Custom);
                // `selectedId` indexes `ObscProfiles` in the overload below, so it must be a valid
                // position in that collection.
                this.RaidoModeChanged(this.fuctionMode.Mode, selectedId);
                this.btnNormalMode_Click(null, null);
            }));
        }

        /// <summary>
        /// Handles the Default/Custom radio for the current profile. Choosing Default while the
        /// profile differs from `ProfileDefalut` writes the defaults. Choosing Custom while the
        /// profile still equals the defaults restores the backup. In both cases the page reloads
        /// and returns to the normal layer; in any other case nothing changes.
        /// </summary>
        private void RaidoModeChanged(UserModeIndex mode)
        {
            IInputDevice inputDevice = this._device as IInputDevice;
            ProfileBase currentProfile = this._device.CurrentProfile;
            if (mode == UserModeIndex.Default)
            {
                if (!currentProfile.CompareKeyButtonParam(this._device.ProfileDefalut))
                {
                    this._device.SetFunctionDefault();
                    inputDevice.GetFunctionParam();
                    this.pageProduct.InitButtonInfo(this._device);
                    this.btnNormalMode_Click(null, null);
                    return;
                }
            }
            else
            {
                bool isDefault = currentProfile.CompareKeyButtonParam(this._device.ProfileDefalut);
                if (isDefault)
                {
                    this._device.SetFunctionBackup();
                    inputDevice.GetFunctionParam();
                    this.pageProduct.InitButtonInfo(this._device);
                    this.btnNormalMode_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Does the same reconciliation as the overload above, but for the profile at `selectedId`
        /// rather than `CurrentProfile`. It does not switch layers itself; `ProfileSelectedChanged`
        /// calls `btnNormalMode_Click` afterwards.
        /// </summary>
        private void RaidoModeChanged(UserModeIndex mode, int selectedId)
        {
            IInputDevice inputDevice = this._device as IInputDevice;
            ProfileBase profileBase = this._device.ObscProfiles[selectedId];
            if (mode == UserModeIndex.Default)
            {
                if (!profileBase.CompareKeyButtonParam(this._device.ProfileDefalut))
                {
                    this._device.SetFunctionDefault();
                    inputDevice.GetFunctionParam();
                    // `ItemsSource` is cleared first because assigning the same collection
                    // instance again would not make the `ListView` rebuild its rows.
                    this.lvDistribution.ItemsSource = null;
                    this.lvDistribution.ItemsSource = ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons);
                    this.pageProduct.InitButtonInfo(this._device);
                    return;
                }
            }
            else
            {
                bool isDefault = profileBase.CompareKeyButtonParam(this._device.ProfileDefalut);
                if (isDefault)
                {
                    this._device.SetFunctionBackup();
                    inputDevice.GetFunctionParam();
                    this.lvDistribution.ItemsSource = null;
                    this.lvDistribution.ItemsSource = ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons);
                    this.pageProduct.InitButtonInfo(this._device);
                }
            }
        }

        /// <summary>
        /// The product page's checkbox carries the key id in `Tag`. The match is searched in
        /// `ObscKeyButtons` on either layer, and its `ID` is used as the row index. Example: Tag 5
        /// matching an item with `ID` 2 selects row 2. With no match, nothing changes.
        /// </summary>
        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            int keyId = Convert.ToInt32(checkBox.Tag);
            KeyButtonParamBase keyButtonParamBase = base._device.ObscKeyButtons.FirstOrDefault((KeyButtonParamBase item) => item.KeyId == keyId);
            if (keyButtonParamBase != null)
            {
                this.lvDistribution.SelectedIndex = keyButtonParamBase.ID;
                this.lvDistribution.ScrollIntoView(this.lvDistribution.SelectedItem);
            }
        }

        private void CmbbDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            if (selectedIndex >= 0)
            {
                // Filter 0 gives every row height 35. Any other filter shows only custom rows; the
                // rest get height 0 and so disappear from the list.
                foreach (KeyButtonParamBase keyButtonParamBase in ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons))
                {
                    keyButtonParamBase.ItemHight = ((selectedIndex == 0 || keyButtonParamBase.IsCustom) ? 35 : 0);
                }
            }
        }

        /// <summary>
        /// Acts only while `gdFrame` sits in grid column 0. Function items 0, 5, 9 and 10 (Default,
        /// switch lighting, disable, Fn) have no submenu, so the detail column narrows to 174; any
        /// other item widens it to 350.
        /// </summary>
        public void LvDefault_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Grid.GetColumn(this.gdFrame) == 0)
            {
                int selectedIndex = this.lvBtnFunction.SelectedIndex;
                if (-1 != selectedIndex)
                {
                    switch (selectedIndex)
                    {
                    case 0:
                    case 5:
                    case 9:
                    case 10:
                        AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
                        return;
                    }
                    AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 350.0, 400.0, new EventHandler(this.GridColumnWidthScale_Completed));
                }
            }
        }

        /// <summary>
        /// Index -1 is passed on to the product page to clear its highlight, and the detail column
        /// hides.
        /// </summary>
        private void LvDistribution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ListView).SelectedIndex;
            if (-1 == selectedIndex)
            {
                this.pageProduct.SetKeyButtonState(selectedIndex);
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
                return;
            }
            // The key id always comes from the normal-layer list, while `CurrentButton` comes from
            // the active layer. Both collections must line up by index with the same keys.
            int keyId = this._device.ObscKeyButtons[selectedIndex].KeyId;
            this._device.CurrentButton = ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons[selectedIndex] : this._device.ObscFnKeyButtons[selectedIndex]);
            // `IconID` is used as an index into `lvBtnFunction`, so it must equal the position of
            // the function item. This programmatic selection does not re-enter
            // `SetBtnFunctionItem` through `LvBtnFunction_SelectionChanged`, which needs the mouse
            // over that list.
            this.lvBtnFunction.SelectedIndex = this._device.CurrentButton.IconID;
            this.SetBtnFunctionItem(selectedIndex, this._device.CurrentButton.IconID);
            this.pageProduct.SetKeyButtonState(keyId);
        }

        /// <summary>
        /// Raised through `MenuBase` by the submenus and called directly by the fixed-function
        /// setters below. `paramNew` is copied into the existing `CurrentButton` object, so the row
        /// bound to it changes in place.
        /// </summary>
        private void KeyButtonFunctionChanged(KeyButtonParamBase paramNew, KeyButtonParamBase paramOld)
        {
            int selectedIndex = this.cmbbDistribution.SelectedIndex;
            this._device.CurrentButton.Copy(paramNew);
            // A row stays visible (36) when it is custom or the filter shows all keys. Otherwise
            // it collapses to 0, so a key set back to default disappears under the custom filter.
            this._device.CurrentButton.ItemHight = ((this._device.CurrentButton.IsCustom || selectedIndex == 0) ? 36 : 0);
            // A custom assignment always forces Custom mode. A non-custom one only re-checks while
            // in Default mode: both layers are scanned, and any custom key still found switches to
            // Custom. When already in Custom, the mode stays as it is.
            if (this._device.CurrentButton.IsCustom)
            {
                this.fuctionMode.Mode = UserModeIndex.Custom;
            }
            else if (this.fuctionMode.Mode == UserModeIndex.Default)
            {
                bool flag = true;
                ObservableCollection<KeyButtonParamBase> obscKeyButtons = this._device.ObscKeyButtons;
                ObservableCollection<KeyButtonParamBase> obscFnKeyButtons = this._device.ObscFnKeyButtons;
                foreach (KeyButtonParamBase keyButtonParamBase in obscKeyButtons)
                {
                    if (keyButtonParamBase.IsCustom)
                    {
                        flag = false;
                        break;
                    }
                }
                foreach (KeyButtonParamBase keyButtonParamBase2 in obscFnKeyButtons)
                {
                    if (!flag)
                    {
                        break;
                    }
                    if (keyButtonParamBase2.IsCustom)
                    {
                        flag = false;
                        break;
                    }
                }
                this.fuctionMode.Mode = ((!flag) ? UserModeIndex.Custom : UserModeIndex.Default);
            }
            this.pageProduct.SetKeyButtonState(paramNew.KeyId);
            this.pageProduct.FunctionChanged(this._device.CurrentButton);
        }

        /// <summary>
        /// Shared item mouse event, filtered to the function list. Items 0, 5, 9 and 10 are applied
        /// only here, on release, because `SetBtnFunctionItem` just narrows the column for them.
        /// Clicking an already-selected item raises no `SelectionChanged`, but it still reaches
        /// this path.
        /// </summary>
        public void LvMouseLeftButtonDownEvent(object sender, MouseButtonEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null && listView == this.lvBtnFunction)
            {
                int selectedIndex = listView.SelectedIndex;
                if (selectedIndex < 0)
                {
                    AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 0.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
                    return;
                }
                // No key is selected, so there is no button to apply the function to.
                if (this.lvDistribution.SelectedIndex < 0)
                {
                    return;
                }
                int keyId = base._device.ObscKeyButtons[this.lvDistribution.SelectedIndex].KeyId;
                if (e.ButtonState != MouseButtonState.Pressed)
                {
                    switch (selectedIndex)
                    {
                    case 0:
                    case 5:
                    case 9:
                    case 10:
                        this.SetDetailMenu(selectedIndex, keyId);
                        return;
                    }
                }
            }
        }

        private void LvBtnFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            // `IsMouseOver` keeps the selection made in code by `LvDistribution_SelectionChanged`
            // from opening the menu a second time; only user selection passes.
            if (listView != null && listView.IsMouseOver)
            {
                int selectedIndex = listView.SelectedIndex;
                this.SetBtnFunctionItem(this.lvDistribution.SelectedIndex, selectedIndex);
            }
        }

        /// <summary>
        /// Example: `functionSel` 4 with a key selected opens the macro menu through
        /// `SetDetailMenu` at width 350. `functionSel` 9 only narrows to 174 and waits for the
        /// release handled in `LvMouseLeftButtonDownEvent`. With no key selected, nothing happens.
        /// </summary>
        private void SetBtnFunctionItem(int distriSel, int functionSel)
        {
            if (-1 == functionSel)
            {
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
                return;
            }
            if (-1 != distriSel)
            {
                int keyId = base._device.ObscKeyButtons[this.lvDistribution.SelectedIndex].KeyId;
                switch (functionSel)
                {
                case 0:
                case 5:
                case 9:
                case 10:
                    AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
                    return;
                default:
                    this.SetDetailMenu(functionSel, keyId);
                    return;
                }
            }
        }

        /// <summary>
        /// The cast needs the `FunctionItem` values to match the order of `listFuntionItem`. Items
        /// with a submenu widen the column and navigate to their stored menu. Fixed functions write
        /// at once, narrow the column and load an empty `MenuBase` so the last submenu is cleared.
        /// Values with no case, other than `Fn`, fall to that empty view.
        /// </summary>
        private void SetDetailMenu(int id, int keyId)
        {
            MenuBase menuBase = null;
            FunctionItem functionItem = (FunctionItem)id;
            switch (functionItem)
            {
            case FunctionItem.DefaultMode:
                this.SetKeyButtonDefault();
                break;
            case FunctionItem.Keboard:
                menuBase = this._kbdMenu;
                break;
            case FunctionItem.Mouse:
                menuBase = this._btnMenu;
                break;
            case FunctionItem.Dpi:
                menuBase = this._dpiMenu;
                break;
            case FunctionItem.Macro:
                menuBase = this._macroMenu;
                break;
            case FunctionItem.Led:
                this.SetButtonSwitchLed();
                break;
            case FunctionItem.Profile:
                menuBase = this._profileMenu;
                break;
            case FunctionItem.Media:
                menuBase = this._multiMediaMenu;
                break;
            case FunctionItem.Shortcut:
                menuBase = this._shortcutMenu;
                break;
            case FunctionItem.Disable:
                this.SetButtonDisable();
                break;
            default:
                if (functionItem == FunctionItem.Fn)
                {
                    this.SetButtonFnFunction();
                }
                break;
            }
            if (menuBase != null)
            {
                AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 350.0, 400.0, new EventHandler(this.GridColumnWidthScale_Completed));
                this.frameDetailMenu.Navigate(menuBase);
                // Called after `Navigate` on every showing, since the same menu object is reused
                // for different keys.
                menuBase.ReLoad();
                return;
            }
            AnimationEffect.GridColumnWidthScale(this.gdSub.ColumnDefinitions[0], 174.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
            this.frameDetailMenu.Navigate(new MenuBase());
        }

        /// <summary>
        /// Builds the default assignment for the current key's `ID` on the active layer from
        /// `ProfileDefalut`: `ButtonParam` for a mouse, `KeyParam` for a keyboard, and nothing for
        /// other types.
        /// </summary>
        private void SetKeyButtonDefault()
        {
            KeyButtonParamBase keyButtonParamBase = null;
            // A copy of the button is taken before any write, so it is passed on as the old value
            // even after `CurrentButton` is overwritten.
            KeyButtonParamBase keyButtonParamBase2 = new KeyButtonParamBase(this._device);
            keyButtonParamBase2.Copy(this._device.CurrentButton);
            int sel_fn_layer = this._device.sel_fn_layer;
            int iD = this._device.CurrentButton.ID;
            ProfileKeyButtonParam defaultKeyButtonParam = this._device.ProfileDefalut.GetDefaultKeyButtonParam(iD, sel_fn_layer != 0);
            if (this._device.DevType == DeviceType.Mouse)
            {
                keyButtonParamBase = new ButtonParam(iD, defaultKeyButtonParam.KeyId, defaultKeyButtonParam.FunctionId, defaultKeyButtonParam.Data, this._device, false, sel_fn_layer != 0);
            }
            else if (this._device.DevType == DeviceType.Keyboard)
            {
                keyButtonParamBase = new KeyParam(iD, defaultKeyButtonParam.KeyId, defaultKeyButtonParam.FunctionId, defaultKeyButtonParam.Data, this._device, false, sel_fn_layer != 0);
            }
            // Writes only when the new assignment differs from the current one. The page updates
            // only if `SetKeyButtonFunction` reports success, so a failed write leaves the UI as
            // it was.
            if (keyButtonParamBase != null && !keyButtonParamBase.Compare(this._device.CurrentButton) && this._device.SetKeyButtonFunction(keyButtonParamBase, false))
            {
                this.KeyButtonFunctionChanged(keyButtonParamBase, keyButtonParamBase2);
            }
        }

        /// <summary>
        /// Builds a custom assignment with `FunctionId` 30, five zero data bytes and the localized
        /// switch-light name for the current key. It follows the same compare, write and notify
        /// steps as `SetKeyButtonDefault`.
        /// </summary>
        private void SetButtonSwitchLed()
        {
            KeyButtonParamBase keyButtonParamBase = new KeyButtonParamBase(this._device);
            KeyButtonParamBase keyButtonParamBase2 = new KeyButtonParamBase(this._device);
            keyButtonParamBase2.Copy(this._device.CurrentButton);
            keyButtonParamBase.ID = this._device.CurrentButton.ID;
            keyButtonParamBase.KeyId = this._device.CurrentButton.KeyId;
            keyButtonParamBase.IsCustom = true;
            keyButtonParamBase.Name = LangLibrary.Language.GetText(LangKey.Functions_SwitchLight);
            keyButtonParamBase.Data = new byte[5];
            keyButtonParamBase.FunctionId = 30;
            if (!keyButtonParamBase.Compare(this._device.CurrentButton) && this._device.SetKeyButtonFunction(keyButtonParamBase, false))
            {
                this.KeyButtonFunctionChanged(keyButtonParamBase, keyButtonParamBase2);
            }
        }

        /// <summary>
        /// Builds a custom assignment with `FunctionId` 0 that keeps the first five data bytes of
        /// the current button. Its name is the device's key string for code 0.
        /// </summary>
        private void SetButtonDisable()
        {
            KeyButtonParamBase keyButtonParamBase = new KeyButtonParamBase(this._device);
            KeyButtonParamBase keyButtonParamBase2 = new KeyButtonParamBase(this._device);
            keyButtonParamBase2.Copy(this._device.CurrentButton);
            keyButtonParamBase.ID = this._device.CurrentButton.ID;
            keyButtonParamBase.KeyId = this._device.CurrentButton.KeyId;
            keyButtonParamBase.IsCustom = true;
            keyButtonParamBase.Name = string.Format("{0}", (this._device as IInputDevice).GetKeyString(0));
            // Needs `CurrentButton.Data` and the new object's `Data` to be at least five bytes
            // long; otherwise `Buffer.BlockCopy` throws before anything is written.
            Buffer.BlockCopy(this._device.CurrentButton.Data, 0, keyButtonParamBase.Data, 0, 5);
            keyButtonParamBase.FunctionId = 0;
            if (!keyButtonParamBase.Compare(this._device.CurrentButton) && this._device.SetKeyButtonFunction(keyButtonParamBase, false))
            {
                this.KeyButtonFunctionChanged(keyButtonParamBase, keyButtonParamBase2);
            }
        }

        /// <summary>
        /// Builds a custom assignment with `FunctionId` 10. The first data byte depends on device
        /// type (77 for a mouse, 64 for a keyboard), and the other four bytes stay zero.
        /// </summary>
        private void SetButtonFnFunction()
        {
            KeyButtonParamBase keyButtonParamBase = new KeyButtonParamBase(this._device);
            KeyButtonParamBase keyButtonParamBase2 = new KeyButtonParamBase(this._device);
            keyButtonParamBase2.Copy(this._device.CurrentButton);
            keyButtonParamBase.ID = this._device.CurrentButton.ID;
            keyButtonParamBase.KeyId = this._device.CurrentButton.KeyId;
            keyButtonParamBase.IsCustom = true;
            keyButtonParamBase.Name = LangLibrary.Language.GetText(LangKey.Functions_Fn);
            keyButtonParamBase.Data = new byte[5];
            if (this._device.DevType == DeviceType.Mouse)
            {
                keyButtonParamBase.Data[0] = 77;
            }
            else if (this._device.DevType == DeviceType.Keyboard)
            {
                keyButtonParamBase.Data[0] = 64;
            }
            keyButtonParamBase.FunctionId = 10;
            if (!keyButtonParamBase.Compare(this._device.CurrentButton) && this._device.SetKeyButtonFunction(keyButtonParamBase, false))
            {
                this.KeyButtonFunctionChanged(keyButtonParamBase, keyButtonParamBase2);
            }
        }

        /// <summary>
        /// Opens the left panel (column 0 of `gdMain`) to 174 and hides the extend button.
        /// `btnContract_Click` undoes both.
        /// </summary>
        private void btnExtand_Click(object sender, RoutedEventArgs e)
        {
            AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[0], 174.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
            this.btnExtand.Visibility = Visibility.Hidden;
        }

        private void btnContract_Click(object sender, RoutedEventArgs e)
        {
            AnimationEffect.GridColumnWidthScale(this.gdMain.ColumnDefinitions[0], 0.0, 200.0, new EventHandler(this.GridColumnWidthScale_Completed));
            this.btnExtand.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// `sender` is the clock of the storyboard started by
        /// `AnimationEffect.GridColumnWidthScale`. The handler is detached, and the first child
        /// animation's `To` is written to its target column. The column's own `Width` then matches
        /// where the animation stopped. Senders of any other type are ignored.
        /// </summary>
        public void GridColumnWidthScale_Completed(object sender, EventArgs e)
        {
            ClockGroup clockGroup = sender as ClockGroup;
            if (clockGroup != null)
            {
                clockGroup.Completed -= new EventHandler(this.GridColumnWidthScale_Completed);
                GridLengthAnimation gridLengthAnimation = (GridLengthAnimation)clockGroup.Children[0].Timeline;
                (Storyboard.GetTarget(gridLengthAnimation) as ColumnDefinition).Width = gridLengthAnimation.To;
            }
        }

        /// <summary>
        /// Returns to layer 0. It rebinds the key list to `ObscKeyButtons`, reapplies the
        /// all/custom row heights, shows the Default/Custom radios and config area, and switches
        /// the product page to Normal. The null check covers calls made before `pageProduct` is
        /// assigned.
        /// </summary>
        private void btnNormalMode_Click(object sender, RoutedEventArgs e)
        {
            this._device.sel_fn_layer = 0;
            this.btnTip.Visibility = Visibility.Hidden;
            this.gdFunctionConfig.Visibility = Visibility.Visible;
            this.SetFrontSideButtonState(true);
            if (this.pageProduct != null)
            {
                this.pageProduct.FnModeChanged(PageProduct.PAGE_MODE.Normal);
            }
            this.lvDistribution.ItemsSource = null;
            this.lvDistribution.ItemsSource = ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons);
            int selectedIndex = this.cmbbDistribution.SelectedIndex;
            foreach (KeyButtonParamBase keyButtonParamBase in ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons))
            {
                keyButtonParamBase.ItemHight = ((keyButtonParamBase.IsCustom || selectedIndex == 0) ? 36 : 0);
            }
            this.bdConfigArea.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The Default/Custom radios are hidden on the Fn layer. The config area is shown only when
        /// _device implements IGesture.
        /// </summary>
        private void btnFnMode_Click(object sender, RoutedEventArgs e)
        {
            // From here on, `CmbbDistribution_SelectionChanged`, `LvDistribution_SelectionChanged`
            // and `SetKeyButtonDefault` work on `ObscFnKeyButtons` and the Fn-layer defaults.
            this._device.sel_fn_layer = 1;
            this.btnTip.Visibility = Visibility.Visible;
            this.SetFrontSideButtonState(false);
            this.gdFunctionConfig.Visibility = Visibility.Hidden;
            this.lvDistribution.ItemsSource = null;
            this.lvDistribution.ItemsSource = ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons);
            int selectedIndex = this.cmbbDistribution.SelectedIndex;
            foreach (KeyButtonParamBase keyButtonParamBase in ((this._device.sel_fn_layer == 0) ? this._device.ObscKeyButtons : this._device.ObscFnKeyButtons))
            {
                keyButtonParamBase.ItemHight = ((keyButtonParamBase.IsCustom || selectedIndex == 0) ? 36 : 0);
            }
            this.bdConfigArea.Visibility = ((!(this._device is IGesture)) ? Visibility.Hidden : Visibility.Visible);
        }

        /// <summary>
        /// The button of the active layer is disabled, so only the other layer can be chosen: true
        /// means the normal layer is active.
        /// </summary>
        private void SetFrontSideButtonState(bool bFront)
        {
            if (bFront)
            {
                this.btnNormalMode.IsEnabled = false;
                this.btnFnMode.IsEnabled = true;
                return;
            }
            this.btnNormalMode.IsEnabled = true;
            this.btnFnMode.IsEnabled = false;
        }

        #region Page Func
        /// <summary>
        /// Drag-to-scroll for the product picture. When the dragged frame is the scrolled content,
        /// each move scrolls by the press point minus the current point, which brings the pressed
        /// spot back under the cursor. Example: press at X 100, move to 80, scroll right 20.
        /// </summary>
        private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Frame frame = sender as Frame;
                Point position = e.MouseDevice.GetPosition(frame);
                double num = _clickPoint.X - position.X;
                this.scvProduct.ScrollToHorizontalOffset(this.scvProduct.HorizontalOffset + num);
            }
        }

        private void Content_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press point is taken relative to the frame and kept for the whole drag; it is
            // not updated on move.
            this._clickPoint = e.GetPosition(sender as Frame);
        }

        private void Content_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void frameLedEffect_MouseLeave(object sender, MouseEventArgs e)
        {
            _ = e.LeftButton;
        }

        private void frameLedEffect_MouseEnter(object sender, MouseEventArgs e)
        {
            _ = e.LeftButton;
        }
        #endregion
        /// <summary>
        /// Holds the Default/Custom state that both radios bind to. Code sets `Mode` directly, and
        /// the user's radio changes arrive through `RadioModeChanged`.
        /// </summary>
        private UserMode fuctionMode = new UserMode();

        /// <summary>
        /// False while the pointer is over a product button or scrollbar, so
        /// `scvProduct_PreviewMouseDown` does not clear the selection.
        /// </summary>
        private bool _isMouseClickEnable = true;

        private LanguageIndex _langIndex = (LanguageIndex)255;

        /// <summary>
        /// Detail menus built once in `InitPage` and reused by `SetDetailMenu` for whichever key is
        /// current.
        /// </summary>
        private MenuKeyboardJm _kbdMenu;

        private MenuButton _btnMenu;

        private MenuDpi _dpiMenu;

        private MenuMacroJm _macroMenu;

        private MenuProfile _profileMenu;

        private MenuMultiMedia _multiMediaMenu;

        private MenuShortcut _shortcutMenu;

        private PageProfileConfig _profileConfigPage;

		/// <summary>
		/// `PageMouse` or `PageKeyboard`, chosen in `InitPage`. It shows the device picture and
		/// receives highlight and function updates.
		/// </summary>
		private PageProduct pageProduct;

        /// <summary>
        /// Press point for drag-to-scroll, relative to the pressed frame.
        /// </summary>
        private Point _clickPoint = new Point(0,0);

		/// <summary>
		/// Source of `lvBtnFunction`; each item's position is the function index used in
		/// `SetBtnFunctionItem` and `SetDetailMenu`.
		/// </summary>
		public ObservableCollection<FunctionItemData> listFuntionItem;

        public ObservableCollection<MenuItemData> KeyFunctionItemData { get; set; }
	}
}
