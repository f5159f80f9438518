/*
 * Sets up application-wide behavior for the WPF app. The constructor wires handlers for startup,
 * for unhandled exceptions on the UI thread, the AppDomain and unobserved tasks, and for session
 * ending and exit. Startup allows only one running instance through a named mutex held in _mutex.
 * It then stores the command-line arguments in Global and stops the process if parameter
 * initialization fails. The exception handlers send each error to Global.SaveLogFile tagged with a
 * Global.ExceptionType value, falling back to debug output or the dispatcher when logging throws.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace OEMDriver
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Keeps the mutex referenced for the application's lifetime, so the ownership taken in
        /// App_Startup stays held while the process runs.
        /// </summary>
        private Mutex _mutex = null;

        public App()
        {
            //主程序UI线程未捕获异常
            this.Startup += App_Startup;
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;

            //AppDomain的未捕获异常事件处理
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //Task任务未捕获异常
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            //计算机关闭后
            this.SessionEnding += App_SessionEnding;

            //程序结束
            this.Exit += App_Exit;
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Writes a debug line for the power mode; any value other than Resume, Suspend or
            // StatusChange falls to the default message.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    Global.DebugString(string.Format("系统挂起到重新唤醒:{0}", e.Mode));
                    break;
                case PowerModes.Suspend:
                    Global.DebugString(string.Format("系统挂起:{0}", e.Mode));
                    break;
                case PowerModes.StatusChange:
                    Global.DebugString(string.Format("电源插拔:{0}", e.Mode));
                    break;
                default:
                    Global.DebugString(string.Format("未知电源状态:{0}", e.Mode));
                    break;
            }
        }

        #region 程序未捕获异常处理

        //主程序UI线程未捕获异常
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled before logging keeps the dispatcher from ending
                // the application, even if the log call below throws.
                e.Handled = true;
                Global.SaveLogFile(e.Exception, Global.ExceptionType.DispatcherUnhandledException);
            }
            catch (Exception ex)
            {
                // If logging itself fails, the logging exception is written to debug output
                // instead of being raised again as a new UI-thread exception.
                Global.DebugString(string.Format("SaveLogFile Error:{0}", ex));
            }
        }

        //AppDomain的未捕获异常事件处理
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Global.SaveLogFile(e.ExceptionObject as Exception, Global.ExceptionType.ThreadUnhandledException);
            }
            catch (Exception ex)
            {
                // When logging fails, the logging exception is posted to the UI dispatcher and
                // rethrown there, where App_DispatcherUnhandledException receives it.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    throw ex;
                }));
            }
        }

        //Task任务未捕获异常
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // Marking the task exception observed stops the runtime from escalating it when
                // the faulted task is finalized.
                e.SetObserved();
                Global.SaveLogFile(e.Exception, Global.ExceptionType.UnobservedTaskException);
            }
            catch (Exception ex)
            {
                Global.DebugString(string.Format("SaveLogFile Error:{0}", ex));
            }
        }

        //当计算机正在关闭时发生。
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // The cancel flag is left unset, so the session end goes ahead after shutdown is
            // requested.
            Application.Current.Shutdown();
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            Application.Current.Shutdown();
        }

        #endregion 程序未捕获异常处理

        /// <summary>
        /// 软件初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            //创建一个新的Mutex并获得初始是始否为独占操作的拥有权-true
            string mutexName = "PriroVik";
            bool ret = false;
            // ret comes back false when a mutex of this name already exists, meaning another
            // instance is running; this instance then exits with code 0.
            _mutex = new Mutex(true, mutexName, out ret);
            if (!ret)
            {
                Global.DebugString(string.Format("App Startup Error!!!"));
                System.Environment.Exit(0);
            }

            //应用程序初始化
            Global.CmdLine = e.Args;
            // CmdLine is assigned first so the arguments are in place when InitParameters runs; a
            // false result ends the process with code 0.
            ret = Global.InitParameters();
            if (!ret)
            {
                Environment.Exit(0);
            }

            List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
            // Copies the merged resource dictionaries of the application into a local list.
            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }
        }
    }
}
