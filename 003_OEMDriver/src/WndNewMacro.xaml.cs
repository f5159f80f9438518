/*
 * Asks the user for a macro name in a small dialog centered on its owner, pre-filled with a given
 * name and an optional prompt. Info carries the name in and out: it starts as the passed name and
 * is replaced by the edited text only when the user confirms. OK and Enter both refuse an empty
 * box. OK closes after a scale-out animation with DialogResult true, Enter closes at once, and
 * Cancel animates out with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OEMDriver
{
    /// <summary>
    /// 宏:输入宏名称
    /// </summary>
    public partial class WndNewMacro : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns true; after a cancel it still holds the
        /// initial name.
        /// </summary>
        public string Info;

        public WndNewMacro(string info, string tips = "")
        {
            InitializeComponent();

            this.SourceInitialized += new EventHandler(NewMacroDlg_SourceInitialized);
            this.Loaded += new RoutedEventHandler(NewMacroDlg_Loaded);
            this.Unloaded += new RoutedEventHandler(NewMacroDlg_Unloaded);

            InitWindow(info, tips);
        }

        #region function
        private void NewMacroDlg_SourceInitialized(object sender, EventArgs e)
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 150), null);
        }

        private void NewMacroDlg_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void NewMacroDlg_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 初始化宏项名称
        /// </summary>
        /// <param name="_info">宏名称</param>
        /// <param name="_tips">宏名称前的提示</param>
        private void InitWindow(string _info, string _tips)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // A null or empty tips keeps the prompt the label already has.
            if (_tips != null && _tips.Length > 0)
            {
                this.lbTip.Content = _tips;
            }

            this.tbInfo.Focus();

            this.Info = _info;

            this.tbInfo.Text = Info;
            // Selecting all the text means typing replaces the whole preset name.
            this.tbInfo.SelectAll();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty box is refused; focus goes back to it and the dialog stays
            // open, while whitespace-only text is accepted.
            if (this.tbInfo.Text == "")
            {
                this.tbInfo.Focus();
                return;
            }

            this.Info = tbInfo.Text;

            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1.0, 0.0, 5, new TimeSpan(0, 0, 0, 0, 150), QuitWindowScaleAnimation_Completed);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 1.0, 0.0, 5, new TimeSpan(0, 0, 0, 0, 150), CloseWindowScaleAnimation_Completed);
        }

        private void QuitWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            // DialogResult requires the dialog to have been opened with ShowDialog.
            this.DialogResult = true;
        }

        private void CloseWindowScaleAnimation_Completed(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }


        /// <summary>
        /// Enter confirms without the closing animation. An empty box is ignored and the dialog
        /// stays open.
        /// </summary>
        private void tbInfo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;

                if (tb.Text != "")
                {
                    this.Info = tb.Text;
                    this.DialogResult = true;
                }
            }
        }
        #endregion
    }
}
