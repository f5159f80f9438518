/*
 * Holds a button whose click runs main.cpl through a hidden cmd.exe, which opens the system mouse
 * properties dialog, and discards the captured console output.
 */
using System.Windows;
using System.Diagnostics;

namespace OEMDriver.Pages
{
    /// <summary>
    /// MousePropertyModule.xaml 的交互逻辑
    /// </summary>
    public partial class MousePropertyModule : ParamModule
    {
        public MousePropertyModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 通过命令行打开鼠标属性对话框
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="output"></param>
        protected void RunCmd(string cmd, out string output)
        {
            // Trailing ampersands are removed before "&exit" is appended so cmd.exe quits after
            // the command; for example "main.cpl&" becomes "main.cpl&exit".
            cmd = cmd.Trim().TrimEnd('&') + "&exit";

            using (Process p = new Process())
            {
                p.StartInfo.FileName = "C:\\Windows\\System32\\cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();

                p.StandardInput.WriteLine(cmd);
                p.StandardInput.AutoFlush = true;
                // ReadToEnd blocks until cmd.exe closes its output, which the appended exit brings
                // about, so the call returns once the shell has finished.
                output = p.StandardOutput.ReadToEnd();

                p.WaitForExit();
                p.Close();
            }
        }

        /// <summary>
        /// 弹出鼠标属性对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPropertyPage_Click(object sender, RoutedEventArgs e)
        {
            string message;
            this.RunCmd("main.cpl", out message);
        }
    }
}
