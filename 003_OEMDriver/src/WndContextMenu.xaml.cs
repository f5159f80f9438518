/*
 * Shows a popup menu as its own window at a given screen point, with one 25-pixel button per item.
 * Items come either from an id-to-text dictionary or from a list of ContextMenuParam. Callers hook
 * ButtonClick to learn which button was pressed by reading its Tag, and ContextMenuClosed to learn
 * that the menu went away. A button click and a loss of activation end in the same close path. The
 * Deactivated handler is detached, then a worker thread queues a dispatcher callback that raises
 * ContextMenuClosed and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace OEMDriver
{
    /// <summary>
    /// 右键菜单：弹出小窗体
    /// </summary>
    public partial class WndContextMenu : Window
    {
        public delegate void ButtonClickEvent(object sender, RoutedEventArgs e);
        public delegate void ContextMenuClosedEvent(object sender);

        /// <summary>
        /// Raised with the clicked Button as sender, before the menu starts closing.
        /// </summary>
        public ButtonClickEvent ButtonClick;
        /// <summary>
        /// Raised on the UI thread just before Close, with ContextParam as its argument rather than
        /// the window.
        /// </summary>
        public ContextMenuClosedEvent ContextMenuClosed;

        /// <summary>
        /// Set by the caller and only used here as the argument passed to ContextMenuClosed.
        /// </summary>
        public object ContextParam;   //外部传入的参数

        /// <summary>
        /// Each dictionary key becomes a button's int Tag and each value its caption, in the
        /// dictionary's enumeration order.
        /// </summary>
        public WndContextMenu(Point point, Dictionary<int, string> dictMenue, int _width = 130)
        {
            InitializeComponent();

            this.SourceInitialized += new EventHandler(ContextMenuDlg_SourceInitialized);

            InitDialog(point, dictMenue, _width);

            this.Deactivated += new EventHandler(ContextMenuDlg_Deactivated);
        }

        /// <summary>
        /// obj is shared by every item whose Tag is not -1, and it reaches the click handler inside
        /// a MutiParam.
        /// </summary>
        public WndContextMenu(Point point, List<ContextMenuParam> listParam, object obj = null, int width = 130)
        {
            InitializeComponent();

            InitDialog(point, listParam, obj, width);

            this.Loaded += new RoutedEventHandler(ContextMenuDlg_Loaded);
            this.Unloaded += new RoutedEventHandler(ContextMenuDlg_Unloaded);

            this.Deactivated += new EventHandler(ContextMenuDlg_Deactivated);
        }

        #region function
        private void ContextMenuDlg_SourceInitialized(object sender, EventArgs e)
        {
        }

        private void ContextMenuDlg_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ContextMenuDlg_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void ThreadClose()
        {
            // BeginInvoke only queues the work, so the handler that started the close has already
            // returned before the callback and Close run on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ContextMenuClosed != null)
                {
                    ContextMenuClosed(this.ContextParam);
                }

                this.Close();
            }));
        }

        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ContextMenuDlg_Deactivated(object sender, EventArgs e)
        {
            // Detaching first keeps the deactivation that closing the window can cause from
            // starting a second close.
            this.Deactivated -= new EventHandler(ContextMenuDlg_Deactivated);

            Thread thread = new Thread(ThreadClose);
            thread.Start();
        }

        private void InitDialog(Point point, Dictionary<int, string> dictMenue, int width = 130)
        {
            Left = point.X;
            Top = point.Y;

            //参数初始化
            this.Width = width;//默认130            
            int _contextCount = dictMenue.Count; //按键个数
            // The height is 25 per button plus 2, so 4 items give 102 and an empty dictionary
            // gives a 2-pixel window.
            this.Height = _contextCount * 25 + 2;

            //绘制菜单
            int _index = 0;
            foreach (var item in dictMenue)
            {
                Button oneBtn = new Button();

                // Names follow position (btn0, btn1, ...), not the item key.
                oneBtn.Name = string.Format("btn{0}", _index);
                oneBtn.Content = dictMenue[item.Key];
                oneBtn.Height = 25;
                oneBtn.Click += new RoutedEventHandler(Btn_Click);
                oneBtn.Tag = item.Key;
                // The Dark theme gets a dark gray background with white text; every other mode
                // gets light gray with black text.
                if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark)
                {
                    oneBtn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(49, 49, 49));
                }
                else
                {
                    oneBtn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));
                }

                if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark)
                {
                    oneBtn.Foreground = new SolidColorBrush(Global.COLOR_WHITE);
                }
                else
                {
                    oneBtn.Foreground = new SolidColorBrush(Global.COLOR_BLACK);
                }

                // FindResource throws if ContexMenuButtonStyle cannot be found from this window.
                Style oneStyle = (Style)this.FindResource("ContexMenuButtonStyle");
                oneBtn.Style = oneStyle;

                this.spContexMenu.Children.Add(oneBtn);

                _index++;
            }
        }

        private void InitDialog(Point point, List<ContextMenuParam> listParam, object obj = null, int width = 130)
        {
            Left = point.X;
            Top = point.Y;

            //参数初始化
            this.Width = width;//默认130            
            this.Height = listParam.Count * 25 + 2;

            //绘制菜单
            int _index = 0;
            foreach (var item in listParam)
            {
                Button oneBtn = new Button();

                oneBtn.Name = string.Format("btn{0}", _index);
                oneBtn.Content = item.Text;
                oneBtn.Height = 25;
                // Disabled items are still drawn and counted in the height, but they cannot be
                // clicked.
                oneBtn.IsEnabled = item.IsEnabled;
                oneBtn.Click += new RoutedEventHandler(Btn_Click);
                // A Tag of -1, the ContextMenuParam default, gives the button the plain int ID.
                // Any other value wraps ID, Tag and obj into a MutiParam, so a ButtonClick handler
                // must check which type Tag holds. For example, ID 3 with Tag 7 yields
                // MutiParam{ID=3, Context=7, ParamObject=obj}.
                if (item.Tag != -1)
                {
                    MutiParam oneParam = new MutiParam(item.ID, item.Tag, obj);
                    oneBtn.Tag = oneParam;
                }
                else
                {
                    oneBtn.Tag = item.ID;
                }
                if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark)
                {
                    oneBtn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(49, 49, 49));
                }
                else
                {
                    oneBtn.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));
                }

                if (Global.theme.Mode == UiLibrary.ThemeColorIndex.Dark)
                {
                    oneBtn.Foreground = new SolidColorBrush(Global.COLOR_WHITE);
                }
                else
                {
                    oneBtn.Foreground = new SolidColorBrush(Global.COLOR_BLACK);
                }

                Style oneStyle = (Style)this.FindResource("ContexMenuButtonStyle");
                oneBtn.Style = oneStyle;

                this.spContexMenu.Children.Add(oneBtn);

                _index++;
            }
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(sender, e);
            }

            // This is the same close sequence as deactivation, detached first so the focus loss
            // from Close does not start it again.
            this.Deactivated -= new EventHandler(ContextMenuDlg_Deactivated);
            Thread thread = new Thread(ThreadClose);
            thread.Start();
        }
        #endregion
    }

    /// <summary>
    /// 弹出菜单按钮Text
    /// </summary>
    public class ContextMenuParam
    {
        public int ID;
        public string Text;
        public int Tag;
        public bool IsEnabled;

        /// <summary>
        /// The default tag of -1 means "no context value" to the list-based InitDialog.
        /// </summary>
        public ContextMenuParam(int id, string text, int tag = -1, bool isEnabled = true)
        {
            this.ID = id;
            this.Text = text;
            this.Tag = tag;
            this.IsEnabled = isEnabled;
        }
    }
}
