/*
 * Draws a keyboard as two canvases of checkboxes, one for the normal key layer and one for the Fn
 * layer. It builds both from the device's key button lists. InitButtonInfo creates the checkboxes,
 * RefreshButtonInfo updates them in place, RefreshLabel rewrites label texts, and FunctionChanged
 * applies one key's new function and keeps the matching Fn key in step. Checkbox i on each canvas,
 * label i and key button i in the device lists all describe the same key, so these lists must stay
 * the same length and order. The device's sel_fn_layer picks the layer that SetKeyButtonState and
 * FunctionChanged act on. Clicks and mouse enter and leave are forwarded to the keyButtonClick,
 * ButtonMouseEnter and ButtonMouseLeave delegates.
 */
using BelteTor;
using LangLibrary;
using System.Windows;
using System.Windows.Controls;

namespace OEMDriver.Pages
{
    public partial class PageKeyboard : PageProduct
    {
        /// <summary>
        /// InitializeComponent must run first so imgProduct and both canvases exist. _currentDevice
        /// is set before the buttons are built because the later handlers read it rather than the
        /// argument.
        /// </summary>
        public PageKeyboard(DeviceBase device)
        {
            this.InitializeComponent();
            this._currentDevice = device;
            this.InitPage(device);
            InitButtonInfo<DeviceBase>(device);
        }

        public void InitPage(DeviceBase device)
        {
            this.imgProduct.Source = device.ProductImage;
        }

        /// <summary>
        /// Does nothing unless the device is an IKeyboard. Each key button is matched to every
        /// label with the same KeyId, so duplicate KeyIds all get updated. The label receives the
        /// keyboard's key string and is flagged unstorable for the current profile.
        /// </summary>
        public override void RefreshLabel<T>(T device)
        {
            var dev = (device as DeviceBase);
            var kb = (device as IKeyboard);
            if (kb != null)
            {
                foreach (var keyButton in dev.ObscKeyButtons)
                {
                    foreach (KeyLabelParam label in dev.ListLabelParams)
                    {
                        if (label.KeyId == keyButton.KeyId)
                        {
                            var keyStr = ((IInputDevice)kb).GetKeyString(keyButton.KeyId);
                            label.SetKeyLabelParam(keyButton.ID, keyButton, keyStr, dev);
                            label.Unstorable = dev.IsUnstorability(keyButton.ToKeyButtonParam(), dev.CurrentProfile);
                        }
                    }
                }

                // Same matching for the Fn layer, using the Fn key buttons and Fn label list.
                foreach (var fKeyButton in dev.ObscFnKeyButtons)
                {
                    foreach (KeyLabelParam label in dev.ListFnLabelParams)
                    {
                        if (label.KeyId == fKeyButton.KeyId)
                        {
                            var keyStr = ((IInputDevice)kb).GetKeyString(fKeyButton.KeyId);
                            label.SetKeyLabelParam(fKeyButton.ID, fKeyButton, keyStr, dev);
                            label.Unstorable = dev.IsUnstorability(fKeyButton.ToKeyButtonParam(), dev.CurrentProfile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both label lists from copies of the key button collections, then clears and
        /// refills both canvases. The loop runs over the normal label count and reads the Fn label
        /// at the same index, so the Fn list must be at least as long. For example, 104 normal
        /// labels give 104 checkboxes on each canvas.
        /// </summary>
        public override void InitButtonInfo<T>(T device)
        {
            var kb = (device as IKeyboard);
            var dev = (device as DeviceBase);
            if (kb != null)
            {
                dev.ListLabelParams = kb.KeyParamToKeyLabelParam(new System.Collections.Generic.List<KeyButtonParamBase>(dev.ObscKeyButtons));
                dev.ListFnLabelParams = kb.KeyParamToKeyLabelParam(new System.Collections.Generic.List<KeyButtonParamBase>(dev.ObscFnKeyButtons));

                //普通按键
                cvButtons.Children.Clear();
                int num = dev.ListLabelParams.Count;
                //FN按键
                cvFnButtons.Children.Clear();
                //初始化键位界面
                for (var i = 0; i < num; ++i)
                {
                    var labelP = dev.ListLabelParams[i] as KeyLabelParam;
                    CheckBox chkb = new CheckBox();
                    // Only enabled keys get click and hover handlers. Disabled keys get a disable
                    // style and tooltip text instead. A non-null PathData selects the shaped
                    // variant of either style.
                    if (labelP.IsEnabled)
                    {
                        //Label着色
                        if (labelP.PathData != null)
                        {
                            chkb.Style = (Style)this.FindResource("KeyButtonShapeStyle");
                        }
                        else
                        {
                            chkb.Style = (Style)this.FindResource("KeyButtonStyle");
                        }
                        chkb.Click += Btn_Click;
                        chkb.MouseEnter += Chkb_MouseEnter;
                        chkb.MouseLeave += Chkb_MouseLeave;

                    }
                    else
                    {
                        if (labelP.PathData != null)
                        {
                            chkb.Style = (Style)this.FindResource("KeyButtonShapeDisableStyle");
                        }
                        else
                        {
                            chkb.Style = (Style)this.FindResource("KeyButtonDiableStyle");
                        }
                        labelP.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);
                    }

                    chkb.DataContext = labelP;
                    chkb.Width = labelP.Width;
                    chkb.Height = labelP.Height;
                    // Tag carries the KeyId so event handlers can tell which key was clicked.
                    chkb.Tag = labelP.KeyId;//ID
                    chkb.IsEnabled = labelP.IsEnabled;
                    chkb.Content = labelP.Content;
                    // An empty label is hidden rather than skipped, so the checkbox still takes
                    // index i in Children and stays aligned with the lists.
                    chkb.Visibility = ("" == labelP.Content) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                    System.Windows.Controls.Canvas.SetLeft(chkb, labelP.Left);
                    System.Windows.Controls.Canvas.SetTop(chkb, labelP.Top);
                    cvButtons.Children.Add(chkb);

                    //FN button
                    var labelPF = dev.ListFnLabelParams[i] as KeyLabelParam;
                    // Fn checkboxes are built the same way with Fn styles, but their disabled
                    // state reuses the normal layer's disable styles.
                    CheckBox chkbF = new CheckBox();
                    if (labelPF.IsEnabled)
                    {
                        //Label着色
                        if (labelPF.PathData != null)
                        {
                            chkbF.Style = (Style)this.FindResource("FnKeyButtonShapeStyle");
                        }
                        else
                        {
                            chkbF.Style = (Style)this.FindResource("FnKeyButtonStyle");
                        }
                        chkbF.Click += Btn_Click;
                        chkbF.MouseEnter += Chkb_MouseEnter;
                        chkbF.MouseLeave += Chkb_MouseLeave;

                    }
                    else
                    {
                        if (labelPF.PathData != null)
                        {
                            chkbF.Style = (Style)this.FindResource("KeyButtonShapeDisableStyle");
                        }
                        else
                        {
                            chkbF.Style = (Style)this.FindResource("KeyButtonDiableStyle");
                        }
                        labelPF.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);

                        //待启用的FN按键
                        //因为默认的不能启用的FN键
                        if (dev.ObscKeyButtons[i].FunctionId == (int)FunctionIndex.VendorKey && dev.ObscKeyButtons[i].Data[0] == 0x40)
                        {
                            // If the normal key at this index has the VendorKey function with
                            // first data byte 0x40, the disabled Fn key shows that normal key's
                            // content, description and context. FunctionChanged applies the same
                            // copy.
                            labelPF.Content = labelP.Content;
                            labelPF.Description = labelP.Description;
                            labelPF.Context = labelP.Context;
                        }
                    }

                    chkbF.DataContext = labelPF;
                    chkbF.Width = labelPF.Width;
                    chkbF.Height = labelPF.Height;
                    chkbF.Tag = labelPF.KeyId;
                    chkbF.IsEnabled = labelPF.IsEnabled;
                    chkbF.Visibility = ("" == labelPF.Content) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                    System.Windows.Controls.Canvas.SetLeft(chkbF, labelPF.Left);
                    System.Windows.Controls.Canvas.SetTop(chkbF, labelPF.Top);
                    cvFnButtons.Children.Add(chkbF);
                }
            }
        }

        /// <summary>
        /// Rebuilds both label lists, then updates the existing checkboxes by index instead of
        /// recreating them. The canvases must already hold at least as many children as there are
        /// labels, as InitButtonInfo leaves them.
        /// </summary>
        public override void RefreshButtonInfo<T>(T device)
        {
            var kb = (device as IKeyboard);
            var dev = (device as DeviceBase);
            if (kb != null)
            {
                dev.ListLabelParams = kb.KeyParamToKeyLabelParam(new System.Collections.Generic.List<KeyButtonParamBase>(dev.ObscKeyButtons));
                dev.ListFnLabelParams = kb.KeyParamToKeyLabelParam(new System.Collections.Generic.List<KeyButtonParamBase>(dev.ObscFnKeyButtons));

                //普通按键
                int num = dev.ListLabelParams.Count;
                //初始化键位界面
                for (var i = 0; i < num; ++i)
                {
                    //刷新非FN键
                    var labelP = dev.ListLabelParams[i] as KeyLabelParam;
                    // A child that is not a CheckBox is skipped, but the index still moves on so
                    // alignment holds.
                    CheckBox chkb = (cvButtons.Children[i] as CheckBox);
                    if(null != chkb)
                    {
                        var dataContext = chkb.DataContext as KeyLabelParam;
                        //11键鼠和13键鼠Win键Label的隐藏与否与其他Label不同
                        var isOtherChange = dataContext.Compare(labelP);
                        var isWinLockChange = kb.IsWinLock != dataContext.IsLockWin;
                        var isWinRight = labelP.KeyId == 98;
                        var isWinLeft = labelP.KeyId == 99;
                        // The checkbox is restyled when Compare on the old and new label returns
                        // false. It is also restyled when the keyboard's IsWinLock differs from
                        // the old label's IsLockWin and the key is KeyId 98 or 99 (isWinRight,
                        // isWinLeft).
                        if (!isOtherChange || (isWinLockChange && (isWinRight || isWinLeft)))
                        {
                            if (labelP.IsEnabled)
                            {
                                //Label着色
                                if (labelP.PathData != null)
                                {
                                    chkb.Style = (Style)this.FindResource("KeyButtonShapeStyle");
                                }
                                else
                                {
                                    chkb.Style = (Style)this.FindResource("KeyButtonStyle");
                                }
                                // Handlers are removed before being added, so each stays attached
                                // once however many refreshes run. Removing a handler that is not
                                // attached does nothing. Without this, every refresh would add
                                // another copy and each click would fire several times.
                                chkb.Click -= Btn_Click;
                                chkb.MouseEnter -= Chkb_MouseEnter;
                                chkb.MouseLeave -= Chkb_MouseLeave;
                                chkb.Click += Btn_Click;
                                chkb.MouseEnter += Chkb_MouseEnter;
                                chkb.MouseLeave += Chkb_MouseLeave;

                            }
                            else
                            {
                                if (labelP.PathData != null)
                                {
                                    chkb.Style = (Style)this.FindResource("KeyButtonShapeDisableStyle");
                                }
                                else
                                {
                                    chkb.Style = (Style)this.FindResource("KeyButtonDiableStyle");
                                }
                                labelP.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);
                            }
                            chkb.Width = labelP.Width;
                            chkb.Height = labelP.Height;
                            chkb.Tag = labelP.KeyId;//ID
                            chkb.IsEnabled = labelP.IsEnabled;
                            chkb.Content = labelP.Content;
                            chkb.Visibility = ("" == labelP.Content) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                            System.Windows.Controls.Canvas.SetLeft(chkb, labelP.Left);
                            System.Windows.Controls.Canvas.SetTop(chkb, labelP.Top);
                        }
                        //11键鼠和13键鼠逻辑：当Win键启用被禁用时需刷新Label的Disable状态
                        else if(!labelP.IsEnabled)
                        {
                            // The checkbox is unchanged, but a disabled label still needs its
                            // tooltip text, since the label object is new.
                            labelP.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);
                        }
                        // DataContext is always switched to the new label, so bindings and the
                        // next Compare use the latest list.
                        chkb.DataContext = labelP;
                    }
                }

                //FN按键
                //初始化键位界面
                for (var i = 0; i < num; ++i)
                {
                    var labelPF = dev.ListFnLabelParams[i] as KeyLabelParam;
                    CheckBox chkbF = (cvFnButtons.Children[i] as CheckBox);
                    if (null != chkbF)
                    {
                            var v = chkbF.DataContext as KeyLabelParam;
                            // The old DataContext must be a KeyLabelParam. If it is null, only the
                            // disabled-tip branch can run, and the checkbox keeps its style.
                            if ((null != v) && (!labelPF.Compare(v)))
                            {
                                if (labelPF.IsEnabled)
                                {
                                    //Label着色
                                    if (labelPF.PathData != null)
                                    {
                                        chkbF.Style = (Style)this.FindResource("FnKeyButtonShapeStyle");
                                    }
                                    else
                                    {
                                        chkbF.Style = (Style)this.FindResource("FnKeyButtonStyle");
                                    }
                                    chkbF.Click -= Btn_Click;
                                    chkbF.MouseEnter -= Chkb_MouseEnter;
                                    chkbF.MouseLeave -= Chkb_MouseLeave;
                                    chkbF.Click += Btn_Click;
                                    chkbF.MouseEnter += Chkb_MouseEnter;
                                    chkbF.MouseLeave += Chkb_MouseLeave;

                                }
                                else
                                {
                                    if (labelPF.PathData != null)
                                    {
                                        chkbF.Style = (Style)this.FindResource("KeyButtonShapeDisableStyle");
                                    }
                                    else
                                    {
                                        chkbF.Style = (Style)this.FindResource("KeyButtonDiableStyle");
                                    }
                                    labelPF.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);
                                }

                                chkbF.Width = labelPF.Width;
                                chkbF.Height = labelPF.Height;
                                chkbF.Tag = labelPF.KeyId;//ID
                                chkbF.IsEnabled = labelPF.IsEnabled;
                                chkbF.Visibility = ("" == labelPF.Content) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                                System.Windows.Controls.Canvas.SetLeft(chkbF, labelPF.Left);
                                System.Windows.Controls.Canvas.SetTop(chkbF, labelPF.Top);
                            }
                            //仅需要刷新Disable状态
                            else if (!labelPF.IsEnabled)
                            {
                                labelPF.DisableTip = LangLibrary.Language.GetText(LangKey.KeyDisable);
                            }

                        chkbF.DataContext = labelPF;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the base class delegate only when something is subscribed.
        /// </summary>
        private void Btn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (keyButtonClick != null)
                keyButtonClick(sender, e);
        }

        private void Chkb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ButtonMouseEnter != null)
                ButtonMouseEnter(sender, e);
        }

        private void Chkb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ButtonMouseLeave != null)
                ButtonMouseLeave(sender, e);
        }

        #region Abstract
        public override void FnModeChanged(PAGE_MODE mode)
        {
            // Normal shows the normal canvas and Fn shows the Fn canvas; any other mode hides
            // both.
            cvButtons.Visibility = ((int)mode == (int)PAGE_MODE.Normal) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            cvFnButtons.Visibility = (mode == PAGE_MODE.Fn) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Passing 0 unchecks every key on the active layer, unless some key has KeyId 0, which
            // would then be checked.
            SetKeyButtonState(0);
        }

        /// <summary>
        /// 设置键盘按键按下状态
        /// </summary>
        /// <param name="id"></param>
        public override void SetKeyButtonState(int id)
        {
            // sel_fn_layer 0 selects the normal layer; any other value selects the Fn layer.
            Canvas currCanvas = ((this._currentDevice.sel_fn_layer == 0) ? cvButtons : cvFnButtons);
            var labelPs = ((this._currentDevice.sel_fn_layer == 0) ? this._currentDevice.ListLabelParams : this._currentDevice.ListFnLabelParams);
            var keyParams = ((this._currentDevice.sel_fn_layer == 0) ?
                new System.Collections.Generic.List<KeyButtonParamBase>(this._currentDevice.ObscKeyButtons) :
                new System.Collections.Generic.List<KeyButtonParamBase>(this._currentDevice.ObscFnKeyButtons));
            int idx = 0;

            // With no key buttons, every child is unchecked and takes its enabled state from the
            // label at the same index. This needs labelPs to be non-null and at least as long as
            // Children.
            if (0 == keyParams.Count)
            {
                foreach (System.Windows.UIElement child in currCanvas.Children)
                {
                    (child as CheckBox).IsChecked = false;
                    child.IsEnabled = labelPs[idx].IsEnabled;
                    idx++;
                }
            }
            else
            {
                foreach (System.Windows.UIElement child in currCanvas.Children)
                {
                    // Children beyond the label count are left untouched, but idx still advances
                    // so later positions stay aligned.
                    if ((null != labelPs) && (labelPs.Count > idx))
                    {
                        // The key whose KeyId equals id is checked and disabled; all others are
                        // unchecked and restored to their label's enabled state. For example, id 5
                        // checks and disables the checkbox whose key has KeyId 5.
                        if ((keyParams[idx] as KeyParam).KeyId == id)
                        {
                            (child as CheckBox).IsChecked = true;
                            child.IsEnabled = false;
                        }
                        else
                        {
                            (child as CheckBox).IsChecked = false;
                            child.IsEnabled = labelPs[idx].IsEnabled;
                        }
                    }
                    idx++;
                }
            }
            
        }

        /// <summary>
        /// param.ID is used as a position in the label lists and canvas children, while param.KeyId
        /// picks the key string. Only the label on the active layer is rewritten. The Fn key is
        /// kept in step only when the normal layer is active.
        /// </summary>
        public override void FunctionChanged<T>(T t)
        {//T：KeyParam
            var param = (t as KeyParam);
            var keyStr = (_currentDevice as IInputDevice).GetKeyString(param.KeyId);
            var labelNormal = this._currentDevice.ListLabelParams[param.ID] as KeyLabelParam;
            var labelFn = this._currentDevice.ListFnLabelParams[param.ID] as KeyLabelParam;

            var labelCur = this._currentDevice.sel_fn_layer == 0 ? labelNormal : labelFn;
            labelCur.SetKeyLabelParam(param.ID, param, keyStr, this._currentDevice);
            labelCur.Unstorable = _currentDevice.IsUnstorability(param.ToKeyButtonParam(), _currentDevice.CurrentProfile);

            // The unstorable tooltip text is set on every call, whatever Unstorable holds.
            labelCur.ToolTipUnstorability = LangLibrary.Language.GetText(LangLibrary.LangKey.KeyUnstorabilityTips);

            //FN层禁用，普通层被禁用按键做相应处理
            if (0 == this._currentDevice.sel_fn_layer)
            {
                // VendorKey with first data byte 0x40 on a normal key disables the Fn key at the
                // same position. The Fn label and the device's Fn key button are marked disabled,
                // and both take the normal key's text.
                if ((param.FunctionId == (int)FunctionIndex.VendorKey) && (param.Data[0] == 0x40))
                {
                    //禁用FN键
                    CheckBox kb = (cvFnButtons.Children[param.ID] as CheckBox);
                    if (null != kb)
                    {
                        kb.Style = (Style)this.FindResource("KeyButtonDiableStyle");
                    }

                    labelFn.IsEnabled = false;
                    labelFn.DisableTip = LangLibrary.Language.GetText(LangLibrary.LangKey.KeyDisable);

                    labelFn.Content = labelNormal.Content;
                    labelFn.Description = labelNormal.Description;
                    labelFn.Context = labelNormal.Context;

                    this._currentDevice.ObscFnKeyButtons[param.ID].IsEnabled = false;
                    this._currentDevice.ObscFnKeyButtons[param.ID].Name = labelNormal.Content;
                }
                else
                {
                    //启用FN键
                    var canEnableFnKey = (this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.SHIFT
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.CTRL
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.ALT
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.FN
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.LLOCKENABLE
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.GAMEENABLE
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.TRACKENABLE
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.TOUCHENABLE
                                    && this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId != (int)KeyFunctionID.RTTSWITCH
                                    );
                    // canEnableFnKey is false when the Fn key's FunctionId is one of the nine
                    // listed functions, so such a key stays disabled.
                    CheckBox kbFn = (cvFnButtons.Children[param.ID] as CheckBox);
                    // The style is switched only when the checkbox currently holds exactly the
                    // KeyButtonDiableStyle resource, compared by reference. Any other style,
                    // including the shaped disable style, is left as it is.
                    if (canEnableFnKey && (null != kbFn) && (kbFn.Style == (Style)this.FindResource("KeyButtonDiableStyle")))
                    {
                        //启用FN键
                        kbFn.Style = (Style)this.FindResource("FnKeyButtonStyle");
                        kbFn.Click -= Btn_Click;
                        kbFn.MouseEnter -= Chkb_MouseEnter;
                        kbFn.MouseLeave -= Chkb_MouseLeave;
                        kbFn.Click += Btn_Click;
                        kbFn.MouseEnter += Chkb_MouseEnter;
                        kbFn.MouseLeave += Chkb_MouseLeave;
                    }
                    this._currentDevice.ObscFnKeyButtons[param.ID].IsEnabled = canEnableFnKey;
                    this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId = this._currentDevice.ObscFnKeyButtons[param.ID].FunctionId;

                    labelFn.IsEnabled = canEnableFnKey;
                    // The Fn label takes the Fn key button's TrueName. GetContextDescription then
                    // fills its context and description from that key button.
                    labelFn.Content = this._currentDevice.ObscFnKeyButtons[param.ID].TrueName;
                    labelFn.GetContextDescription(this._currentDevice.ObscFnKeyButtons[param.ID], this._currentDevice);
                }
            }
        }
        #endregion
    }
}
