/*
 * Builds a modal message dialog from text, a title and a button kind. It hides the title row when
 * the title is null or empty, and shows either OK or Yes and No. Once the window handle exists it
 * starts the scale-in animation. The buttons set DialogResult, which closes the dialog and becomes
 * ShowDialog's result.
 */
using System;
using System.Windows;

namespace OEMDriver
{
    /// <summary>
    /// Message box in the program's style. ShowDialog returns true for OK or Yes, and false for No.
    /// </summary>
    public partial class DlgMsgBox : Window
    {
        public enum DlgType
        {
            Ok = 0,
            YesNo = 1,
        }

        /// <summary>
        /// kind 0 shows OK, 1 shows Yes and No.
        /// </summary>
        public DlgMsgBox(string text, string title, int kind) : this(text, title, (DlgType)kind)
        {
        }

        public DlgMsgBox(string text, string title, DlgType type)
        {
            InitializeComponent();

            tbText.Text = text;
            tbTitle.Text = title;
            tbTitle.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;

            // Only YesNo switches to Yes and No; Ok, and any other number cast by the int
            // constructor, shows OK.
            bool isYesNo = type == DlgType.YesNo;
            btnOk.Visibility = isYesNo ? Visibility.Collapsed : Visibility.Visible;
            btnYes.Visibility = isYesNo ? Visibility.Visible : Visibility.Collapsed;
            btnNo.Visibility = isYesNo ? Visibility.Visible : Visibility.Collapsed;

            this.SourceInitialized += DlgMsgBox_SourceInitialized;
        }

        private void DlgMsgBox_SourceInitialized(object sender, EventArgs e)
        {
            // Started on SourceInitialized, after the handle exists and before the window first
            // appears.
            UiLibrary.AnimationEffect.ScaleEasingAnimationShow(this, 0.5, 0.5, 0.0, 1.0, 5, new TimeSpan(0, 0, 0, 0, 250), null);
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
