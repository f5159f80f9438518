/*
 * Holds the driver's process-wide state as static members: folder paths and settings from
 * config.ini, the device lists, the current device and the shared macro lists. InitParameters must
 * run first, because it sets the paths, Ini and the battery worker's handlers that later calls
 * use; CheckDevice then scans the devices and picks the current one. WaitForDeviceArrival and
 * WaitForDeviceRemove queue hot-plug events under s_lock. A background worker polls that queue
 * every 100 ms, and its progress handler drains it on a separate thread that hands each change to
 * the main window on the UI thread. A second worker polls the current device's battery for
 * BatteryCallback, while saving on exit, profile resets and device changes block on a modal
 * WndWait until a worker thread closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Threading;
using ToolLibrary;
using UiLibrary;
using LangLibrary;
using BelteTor;
using System.Collections.ObjectModel;

namespace OEMDriver
{
    public class Global
    {
        /// <summary>
        /// Name of the assembly this code runs in, read once and used to build pack URIs for its
        /// own resources.
        /// </summary>
        static private String ASSEMBLY_NAME = Assembly.GetExecutingAssembly().GetName().Name;
        static private String ASSEMBLY_PACK = "pack://application:,,,/";
        
        static public String ASSEMBLY_RESOURCE(String res)
        {
            return String.Format("{0}{1};component{2}", ASSEMBLY_PACK, ASSEMBLY_NAME, res);
        }

        public static readonly String DRIVER_NAME = "OEMDriver";
        /// <summary>
        /// Set by InitParameters; every method here that reads or writes settings depends on it, so
        /// none of them may run before it.
        /// </summary>
        public static IniOperator Ini = null;
        public static String AppDirectory;
        public static String AppPath;
        public static String ConfigFilePath;

        public static String DataDirectory;
        public static String TempDirectory;
        public static String SysTempDirectory;
        public static String UserDirectory;
        public static String SysUserDirectory;

        public static String LogDirectory;
        public static String MacroDirectory;

        public static String TextsDirectory;

        public static String FwUpdateDirectory;
        public static String FwProductDirectory;

        public static int SwVersion;
        public static int SwExtraVersion;

        public static bool IsFirstRun;
        /// <summary>
        /// Every *.dll in the Products folder, or empty when that folder is missing; handed to
        /// DeviceBase.SetDllPath.
        /// </summary>
        private static List<string> s_productsDllPaths;
        public static string[] CmdLine;

        //通知屏蔽
        public static ushort NotificationFlag;

        public delegate IntPtr RawInputDataArrivedEvent(RAWINPUT raw);
        public delegate void LanguageSelectChangedEvent();

        public static void DebugString(string value)
        {
            DebugEx.DebugString("TgOEM", value);
        }

        /// <summary>
        /// Creates the program's directories in the user's application data (temporary files in the
        /// system temp folder), reads the settings back from ConfigFilePath and collects the product
        /// plug-ins from the Products folder beside the exe. Returns false when a stored language or
        /// notification flag can't be used.
        /// </summary>
        public static bool InitParameters()
        {
            AppPath = Assembly.GetExecutingAssembly().Location;
            // AppDirectory is where the Products folder is looked for here and where SetFileAccess
            // finds FileAccess.exe.
            AppDirectory = Path.GetDirectoryName(AppPath);
            SysUserDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            SysTempDirectory = Path.GetTempPath();
            UserDirectory = Path.Combine(SysUserDirectory, DRIVER_NAME);
            TempDirectory = Path.Combine(SysTempDirectory, DRIVER_NAME);
            DataDirectory = Path.Combine(UserDirectory, "Data");
            LogDirectory = Path.Combine(UserDirectory, "Log");
            // The devices keep their shared macros in <DataDirectory>\Macro (CreateDataDirectory).
            MacroDirectory = Path.Combine(DataDirectory, "Macro");
            TextsDirectory = Path.Combine(DataDirectory, "Texts");
            FwUpdateDirectory = Path.Combine(UserDirectory, "Update");
            FwProductDirectory = Path.Combine(FwUpdateDirectory, "Product");
            // CreateDirectory creates any missing parents and does nothing for a folder that
            // already exists, so running this on every start leaves existing folders and files
            // alone.
            foreach (string dir in new string[] { UserDirectory, TempDirectory, DataDirectory, LogDirectory, MacroDirectory, TextsDirectory, FwUpdateDirectory, FwProductDirectory })
            {
                Directory.CreateDirectory(dir);
            }
            ConfigFilePath = Path.Combine(UserDirectory, "config.ini");
            Ini = new IniOperator(ConfigFilePath);

            LanguageIndex lang;
            // The current language is the default, so a missing key keeps it. Enum.TryParse also
            // accepts any number, so the AllLanguages check is what rejects a value with no
            // language; a NotificationFlag outside 0 to 65535 also ends start-up with false before
            // anything below runs.
            if (!Enum.TryParse(Ini.GetValue("System", "Language", Language.LangId.ToString()), out lang) || !Language.AllLanguages.Contains(lang)
                || !UInt16.TryParse(Ini.GetValue("System", "NotificationFlag", "0"), out NotificationFlag))
            {
                return false;
            }
            Language.SetLanguage(lang);
            // Any value other than "0", including a missing key, counts as a first run; only
            // "Exit" selects exiting on close, and anything else minimises.
            IsFirstRun = Ini.GetValue("System", "FirstRun", "1") != "0";
            exitMode.Mode = Ini.GetValue("System", "WhileClosing", "Minimised") == "Exit" ? ExitModeIndex.Exit : ExitModeIndex.Minimised;

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            SwVersion = (version.Major << 24) | (version.Minor << 16) | (version.Build << 8) | version.Revision;

            // Only attaches the worker's handlers, so calling InitParameters twice would attach
            // them twice.
            InitGetBatteryBackgroundWorker();
            // Needs theme, which is created during static initialisation, and the Macro folder
            // made above.
            GetHarddiskMacros(MacroDirectory);

            string productsDirectory = Path.Combine(AppDirectory, "Products");
            s_productsDllPaths = Directory.Exists(productsDirectory) ? new List<string>(Directory.GetFiles(productsDirectory, "*.dll")) : new List<string>();
            DeviceBase.SetDllPath(s_productsDllPaths);
            return true;
        }

        public static void ExitModeChanged(ExitModeIndex mode)
        {
            // Only the stored setting changes; exitMode.Mode is left as it is, and the strings
            // match what InitParameters reads back.
            if(mode == ExitModeIndex.Exit)
            {
                Ini.SetValue("System", "WhileClosing", "Exit"); //退出
            }
            else
            {
                Ini.SetValue("System", "WhileClosing", "Minimised");
            }
        }

        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal princiapl = new WindowsPrincipal(identity);
            // Under UAC, a process that isn't elevated reports false here even for an
            // administrator account.
            return princiapl.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static Boolean CheckFileAccess(String dirPath)
        {
            Boolean bFoundEveryone = false;
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            try
            {
                // Both inherited and explicit rules are read, with identities translated to
                // account names.
                AuthorizationRuleCollection rules = dirInfo.GetAccessControl(AccessControlSections.All).GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
                foreach (FileSystemAccessRule fileAccessRule in rules)
                {
                    // Only an Allow rule whose rights equal FullControl and whose account name,
                    // compared in upper case, is EVERYONE counts.
                    if (fileAccessRule.FileSystemRights == FileSystemRights.FullControl
                        && fileAccessRule.IdentityReference.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture).CompareTo("EVERYONE") == 0
                        && fileAccessRule.AccessControlType == AccessControlType.Allow)
                    {
                        bFoundEveryone = true;
                        break;
                    }
                }
            }
            catch
            {
                // Any failure reading the access list, such as a missing folder or denied access,
                // yields false.
                return bFoundEveryone;
            }
            return bFoundEveryone;
        }

        public static Boolean SetFileAccess(String appDirectory)
        {
            Process proc = new Process();
            proc.StartInfo.WorkingDirectory = appDirectory;
            // FileAccess.exe runs from appDirectory with that directory quoted as its only
            // argument; the method returns once the process has started and does not wait for it.
            proc.StartInfo.FileName = String.Format("{0}\\FileAccess.exe", appDirectory);
            proc.StartInfo.Arguments = String.Format("\"{0}\"", appDirectory);
            try
            {
                return proc.Start();
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        public enum ExceptionType
        {
            DispatcherUnhandledException = 0,
            ThreadUnhandledException = 1,
            UnobservedTaskException = 2,
        }
        /// <summary>
        /// Writes one UTF-8 file per call, named after the local time to the second. It returns
        /// without writing while LogDirectory is unset, as before InitParameters, or when that
        /// folder is missing.
        /// </summary>
        public static void SaveLogFile(Exception e, ExceptionType type)
        {
            DebugString(String.Format("logging : ExceptionType= {0} , error={1}", type, e.Message));
            if (LogDirectory == null || !Directory.Exists(LogDirectory))
            {
                return;
            }
            DateTime dateTime = DateTime.Now;
            //以日志时间为文件名
            string LogFileName = String.Format(@"{0}\{1}.txt", LogDirectory, dateTime.ToString("yyyyMMdd_HHmmss"));
            //创建日志文件
            FileStream fs1 = new FileStream(LogFileName, FileMode.Create);//创建写入文件 
            // new UTF8Encoding() writes no byte order mark; each piece is followed by CRLF.
            UTF8Encoding utf8Enc = new UTF8Encoding();
            Action<string, bool> WriteLogStr = (src, indent) =>
            {
                if (indent)
                {
                    // Without RegexOptions.Multiline, "^" matches only the start of the whole
                    // string, so only the first line of a multi-line text gets the four-space
                    // indent.
                    src = System.Text.RegularExpressions.Regex.Replace(src, "^", "    ");
                }
                Byte[] info = utf8Enc.GetBytes(src);
                string end = "\r\n";
                fs1.Write(info, 0, info.Length);
                info = utf8Enc.GetBytes(end);
                fs1.Write(info, 0, info.Length);
            };
            WriteLogStr("错误信息:", false);
            WriteLogStr(e.Message, true);
            WriteLogStr("调用堆栈:", false);
            WriteLogStr(e.StackTrace, true);
            // Only the first inner exception is written; deeper ones are not followed.
            if (e.InnerException != null)
            {
                WriteLogStr("内部错误信息:", false);
                WriteLogStr(e.InnerException.Message, true);
                WriteLogStr("内部错误调用堆栈:", false);
                WriteLogStr(e.InnerException.StackTrace, true);
            }
            fs1.Close();
        }
        /// <summary>
        /// Builds the same text as SaveLogFile, but in a string, with the pieces joined and no line
        /// breaks between them.
        /// </summary>
        public static String AnalysisException(Exception e)
        {
            DebugString(String.Format("logging : error={0}", e.Message));
            String sMsg = String.Empty;
            Action<string, bool> WriteLogStr = (src, indent) =>
            {
                if (indent)
                {
                    src = System.Text.RegularExpressions.Regex.Replace(src, "^", "    ");
                }
                sMsg += src;
            };
            WriteLogStr("错误信息:", false);
            WriteLogStr(e.Message, true);
            WriteLogStr("调用堆栈:", false);
            WriteLogStr(e.StackTrace, true);
            if (e.InnerException != null)
            {
                WriteLogStr("内部错误信息:", false);
                WriteLogStr(e.InnerException.Message, true);
                WriteLogStr("内部错误调用堆栈:", false);
                WriteLogStr(e.InnerException.StackTrace, true);
            }
            return sMsg;
        }

        /// <summary>
        /// View-model for the update badges; the overall tip also drives HasUpdateWidth, the space
        /// the badge takes.
        /// </summary>
        public class UpdateInfo : NotificationBase
        {
            //显示tip
            public Visibility UpdateTipVisibility
            { 
                get { return _updateTipVisibility; }
                set 
                { 
                    _updateTipVisibility = value;
                    // 12 when the tip is visible, 0 otherwise; HasUpdateWidth raises its own
                    // change notification.
                    HasUpdateWidth = value == Visibility.Visible ? 12 : 0;
                    NotifyPropertyChanged("UpdateTipVisibility");
                }
            }
            public Visibility SwUpdateTipVisibility
            { 
                get { return _swUpdateTipVisibility; }
                set 
                {
                    _swUpdateTipVisibility = value;
                    // The overall tip is recomputed as an OR that includes its own current value,
                    // so once it is shown, hiding the software or firmware tip does not hide it;
                    // only setting UpdateTipVisibility directly does. Off is Hidden, not
                    // Collapsed.
                    UpdateTipVisibility = _updateTipVisibility == Visibility.Visible || value == Visibility.Visible || _fwUpdateTipVisibility == Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
                    NotifyPropertyChanged("SwUpdateTipVisibility"); 
                }
            }
            public Visibility FwUpdateTipVisibility
            { 
                get { return _fwUpdateTipVisibility; }
                set
                {
                    _fwUpdateTipVisibility = value;
                    UpdateTipVisibility = _updateTipVisibility == Visibility.Visible || _swUpdateTipVisibility == Visibility.Visible || value == Visibility.Visible ? Visibility.Visible : Visibility.Hidden;
                    NotifyPropertyChanged("FwUpdateTipVisibility"); 
                }
            }
            /// <summary>
            /// Derived from the tip visibility, so there is no separate flag to keep in step.
            /// </summary>
            public bool HasSwUpdate
            {
                get { return _swUpdateTipVisibility == Visibility.Visible; }
            }
            public bool HasFwUpdate
            {
                get { return _fwUpdateTipVisibility == Visibility.Visible; }
            }
            public List<UpdateParam> ListHasFwUpdate = new List<UpdateParam>();
            public List<int> ListOnlineFWProduct = new List<int>();
            /// <summary>
            /// Firmware update state of one device, identified by vendor id, product id and serial.
            /// </summary>
            public struct UpdateParam
            {
                public UpdateParam(UInt32 vid, UInt32 pid, String sn, bool hasOfflineUpdate, bool hasOnlineUpdate)
                {
                    Vid = vid;
                    Pid = pid;
                    SN = sn;
                    HasOfflineUpdate = hasOfflineUpdate;
                    HasOnlineUpdate = hasOnlineUpdate;
                }
                public String SN;
                public UInt32 Vid;
                public UInt32 Pid;
                public bool HasOfflineUpdate;
                public bool HasOnlineUpdate;
                public bool HasUpdate
                {
                    get { return HasOfflineUpdate | HasOnlineUpdate; }
                }
            }

            private Visibility _updateTipVisibility = Visibility.Hidden;
            private Visibility _swUpdateTipVisibility = Visibility.Hidden;
            private Visibility _fwUpdateTipVisibility = Visibility.Hidden;
            private int _hasUpdateWidth;
            public int HasUpdateWidth
            {
                set
                {
                    SetValue(ref _hasUpdateWidth, value);
                }
                get { return _hasUpdateWidth; }
            }
        }

        public class UpdateFileInfo
        {
            public int FileType;
            public int VidPid;
            public int TotalLength;
            public int Length;
            public String FileName;
            public UpdateFileInfo()
            {
            }
            public UpdateFileInfo(int fileType, int vidPid, String name)
            {
                FileType = fileType;
                VidPid = vidPid;
                FileName = name;
            }
            public enum UpdateFileType
            {
                Unknow = 0,
                DriverPackage = 1,
                ProductFile = 2,
                FirmwareFile = 3,
            }
        }
        
        /// <summary>
        /// Static initialisers run in textual order when Global is first touched; theme is passed
        /// to the macro parser in GetHarddiskMacros.
        /// </summary>
        public static Theme theme = new Theme();
        public static ExitMode exitMode = new ExitMode();
        public static UpdateInfo updateInfo = new UpdateInfo();
        private static List<UpdateFileInfo> s_listUpdateFiles = new List<UpdateFileInfo>();
        public static MainWindow MainWnd = null;
        public static RawInputDataArrivedEvent RawInputDataArrived;
        public static bool IsHighPrecisionPointer; //是否高精度
        public static LanguageSelectChangedEvent LanguageChanged;

        public static readonly System.Windows.Media.Color COLOR_BLACK = Color.FromRgb(0, 0, 0);
        public static readonly System.Windows.Media.Color COLOR_WHITE = Color.FromRgb(255, 255, 255);
        public static readonly System.Windows.Media.Color COLOR_GRAY = Color.FromRgb(128, 128, 128);
        /// <summary>
        /// Read from the application resource "Theme.Color.Main" when Global is first used.
        /// Application.Current must exist and hold that resource by then, or the type initialiser
        /// throws and Global can't be used. A SolidColorBrush's ToString gives its "#AARRGGBB"
        /// text, which ColorConverter parses back.
        /// </summary>
        public static readonly System.Windows.Media.Color COLOR_THEME = (Color)System.Windows.Media.ColorConverter
                                                                 .ConvertFromString(((Brush)Application.Current.FindResource("Theme.Color.Main")).ToString());
        public static readonly System.Windows.Media.Color COLOR_SECONDARY = Color.FromRgb(0x55, 0x1F, 0x7F);

        public static List<UInt32> AllVidPid = new List<UInt32>();
        private static List<int> s_unsupportedVidPid = new List<int>();

        public static List<DeviceBriefInfo> ActiveDeviceInfo = new List<DeviceBriefInfo>();
        public static List<Type> DeviceTypes = new List<Type>();
        public static List<Type> WlDeviceTypes = new List<Type>();
        /// <summary>
        /// Wired devices and the wireless devices reported by receivers, while receivers go to
        /// WirelessDongles; after SetCurrentDevice, index 0 is the current device.
        /// </summary>
        public static ObservableCollection<DeviceBase> AllDevices = new ObservableCollection<DeviceBase>();
        public static ObservableCollection<DeviceBase> WirelessDongles = new ObservableCollection<DeviceBase>();

        public delegate void BatteryCallbackFunc(DeviceBase device, byte status, byte level);
        public static BatteryCallbackFunc BatteryCallback = null;
        /// <summary>
        /// Copy of AllDevices taken just before a batch of queued device changes is applied.
        /// </summary>
        public static ObservableCollection<DeviceBase> PreviousDevices = new ObservableCollection<DeviceBase>();
        private static ObservableCollection<DeviceBase> s_historyDevices = new ObservableCollection<DeviceBase>();
        /// <summary>
        /// Index of CurrDevice in AllDevices; SetCurrentDevice always leaves it 0, while
        /// SwitchDevice can set any valid index.
        /// </summary>
        public static Int32 SelectedDeviceId;
        private static DeviceBase s_device;  
        /// <summary>
        /// Only a different device is stored. The empty handler is attached only when the device
        /// has no ProfileSelectedChanged handler yet, so it is never attached twice, and a device
        /// that already has handlers is left as it is.
        /// </summary>
        public static DeviceBase CurrDevice
        {
            get { return s_device; }
            set
            {
                if(value != s_device)
                {
                    s_device = value;
                    if(s_device != null && s_device.ProfileSelectedChanged == null)
                    {
                        s_device.ProfileSelectedChanged += ProfileSelectedChanged;
                    }
                }
            }
        }
        /// <summary>
        /// Set by WaitForSave and never cleared; it ends both worker loops.
        /// </summary>
        private static bool s_exit = false;

        private static void ProfileSelectedChanged(byte profileID, int selectedId, int oldId)
        {
        }

        /// <summary>
        /// Scans every plugged-in device, prepares each for the pages, points each receiver's
        /// notification at WirelessDeviceChangedNotifycation and selects the device saved last time.
        /// Returns the number of devices found.
        /// </summary>
        public static int CheckDevice()
        {
            // ScanDevice fills all six lists in place; the type lists it returns are used later
            // for arrivals and removals.
            DeviceBase.ScanDevice(ref AllDevices, ref WirelessDongles, ref AllVidPid, ref DeviceTypes, ref WlDeviceTypes, ref s_unsupportedVidPid);
            foreach (DeviceBase device in AllDevices.Concat(WirelessDongles))
            {
                PrepareDevice(device);
            }
            string serialNumber = Ini.GetValue("System", "Device", "");
            // Matches the serial saved by SetCurrentDevice or SwitchDevice; null when none
            // matches, and SetCurrentDevice then falls back to the first device.
            CurrDevice = AllDevices.FirstOrDefault(d => serialNumber.CompareTo(d.SerialNumber) == 0);
            SetCurrentDevice();
            // Receivers are not counted.
            return AllDevices.Count;
        }

        /// <summary>
        /// Adds the device that arrived (type 0 wired or receiver, 1 wireless) and prepares it.
        /// </summary>
        public static int CheckDeviceArrival(UInt32 vid, UInt32 pid, int type)
        {
            DeviceBase newDevice = null;
            // newDevice stays null when DeviceArrival hands back no device, and then nothing is
            // prepared.
            DeviceBase.DeviceArrival(ref AllDevices, ref WirelessDongles, DeviceTypes, WlDeviceTypes, ref newDevice, vid, pid, type);
            if (newDevice is IDongle)
            {
                // A receiver plugged in joins the receivers, as in CheckDevice, with the devices
                // paired to it.
                AllDevices.Remove(newDevice);
                WirelessDongles.Add(newDevice);
                PrepareDevice(newDevice);
                List<DeviceBase> paired = new List<DeviceBase>();
                ((IDongle)newDevice).ScanDevice(ref paired, WlDeviceTypes, true);
                foreach (DeviceBase device in paired)
                {
                    AllDevices.Add(device);
                    PrepareDevice(device);
                }
            }
            else if (newDevice != null)
            {
                // A device that a receiver reports comes back unlisted: it takes the place of its
                // inactive entry, or is added.
                if (!AllDevices.Contains(newDevice))
                {
                    // IndexOf of a null result is -1, so without an inactive twin the device is
                    // added. Replacing the twin in place keeps the device's position in the list.
                    int index = AllDevices.IndexOf(AllDevices.FirstOrDefault(d => !d.IsActive && d.SerialNumber == newDevice.SerialNumber));
                    if (index >= 0)
                    {
                        AllDevices[index] = newDevice;
                    }
                    else
                    {
                        AllDevices.Add(newDevice);
                    }
                }
                PrepareDevice(newDevice);
            }
            // Fail (0) when no device is listed, else Ready (1); receivers alone still give Fail.
            return AllDevices.Count > 0 ? (int)DeviceCheckIndex.Ready : (int)DeviceCheckIndex.Fail;
        }

        /// <summary>
        /// A receiver reports its wireless devices to WirelessDeviceChangedNotifycation; an active
        /// device gets its data directory under DataDirectory, then its hardware and profiles.
        /// </summary>
        private static void PrepareDevice(DeviceBase device)
        {
            // Only JmDongle and QfDongle get the callback. Any other IDongle is left untouched,
            // and inactive devices are skipped.
            if (device is JmDongle)
            {
                ((JmDongle)device).WirelessDeviceChangedNotifycation = WirelessDeviceChangedNotifycation;
            }
            else if (device is QfDongle)
            {
                ((QfDongle)device).WirelessDeviceChangedNotifycation = WirelessDeviceChangedNotifycation;
            }
            else if (!(device is IDongle) && device.IsActive && device.CreateDataDirectory(DataDirectory))
            {
                // Runs only when CreateDataDirectory succeeds; hardware information is read before
                // the profiles.
                device.GetHardWare();
                device.GetProfiles();
            }
        }

        /// <summary>
        /// Calls DeviceRemove again and again, 50 ms apart, until either list changes size or
        /// TimerEx reports a positive cost since timeStart. It then re-applies the LED effects of
        /// the devices still active.
        /// </summary>
        public static int CheckDeviceRemove(UInt32 vid, UInt32 pid, int type)
        {
            Int64 timeStart;
            TimerEx.GetCurrentTime(out timeStart);
            int count = AllDevices.Count;
            int countWl = WirelessDongles.Count;
            while ((count == AllDevices.Count) && (countWl == WirelessDongles.Count))
            {
                DeviceBase.DeviceRemove(ref AllDevices, ref WirelessDongles, DeviceTypes, WlDeviceTypes, vid, pid, type);
                int timeCost;
                TimerEx.GetTimeCost(timeStart, out timeCost);
                // Leaves on the first positive cost, whatever the lists look like.
                if (timeCost > 0)
                {
                    break;
                }
                TimerEx.Delay(50);
            }
            if (AllDevices.Count <= 0) //检测不到设备  
            {
                // With no device left, the current device is cleared and Fail is returned.
                CurrDevice = null;
                return (int)DeviceCheckIndex.Fail;
            }
            //处理USB不拔出，但无线被拔掉的情况
            foreach (DeviceBase device in AllDevices)
            {
                if (device.IsActive)
                {
                    if (device is ILed)
                    {
                        ILed led = device as ILed;
                        // Re-applies the selected profile's LED effect to each remaining active
                        // LED device.
                        led.SetLedEffectByProfile(device.sel_profile_id);
                    }
                }
            }

            return (int)DeviceCheckIndex.Ready;
        }

        /// <summary>
        /// The receiver's report is only queued, with type 1 for wireless; the device-change worker
        /// applies it later on the UI thread.
        /// </summary>
        private static void WirelessDeviceChangedNotifycation(ushort vid, ushort pid, bool isArrived)
        {
            if(isArrived)
            {
                WaitForDeviceArrival(MainWnd, vid, pid, 1);
            }
            else
            {
                WaitForDeviceRemove(MainWnd, vid, pid, 1);
            }
        }

        /// <summary>
        /// Shows a modal wait window while a background thread stops battery polling, frees every
        /// device and receiver, and then closes the window, so this call returns only after all
        /// devices are freed.
        /// </summary>
        public static void WaitForSave(MainWindow win)
        {
            // Without a window, the parameterless WndWait is used. Otherwise, the last argument
            // tells whether the main window is shown at least at its minimum size.
            WndWait dlg = 
                win != null ? 
                    new WndWait(win, 
                        Language.GetText(LangKey.WaitSaveSettings), 
                        win.Visibility == Visibility.Visible 
                        && win.Width >= win.MinWidth 
                        && win.Height >= win.MinHeight) :
                    new WndWait();
#pragma warning disable IDE0090 // 使用“新建”
            Thread exitSthread = new Thread(new ThreadStart(() =>
#pragma warning restore IDE0090 // 使用“新建”
            {
                // Set first so the battery and device-change loops end at their next check; the 20
                // ms pause spans one battery loop step.
                s_exit = true;
                MainWnd.SetGetBatteryThread(false);
                System.Threading.Thread.Sleep(20);
                foreach (DeviceBase device in Global.AllDevices)
                {
                    device.Free();
                }
                foreach (DeviceBase device in WirelessDongles)
                {
                    device.Free();
                }
                // The wait window belongs to the UI thread, so it is closed through its
                // dispatcher.
                dlg.Dispatcher.Invoke(new Action(() =>
                {
                    dlg.CloseWindow();
                }));
            }));
            exitSthread.IsBackground = true;
            exitSthread.SetApartmentState(ApartmentState.STA);
            exitSthread.Start();
            dlg.ShowDialog();
        }

        /// <summary>
        /// devId indexes AllDevices; the selected index is taken as CurrDevice, which
        /// SetCurrentDevice keeps at that place.
        /// </summary>
        public static void WaitForResetProfile(int devId, MainWindow win, bool showDialog = true, bool isNotificate = true)
        {
            WndWait dlg = new WndWait(win, Language.GetText(LangKey.WaitResetProfile), showDialog);
#pragma warning disable IDE0090 // 使用“新建”
            Thread exitSthread = new Thread(new ThreadStart(() =>
#pragma warning restore IDE0090 // 使用“新建”
            {
                DeviceBase device;
                MainWnd.SetGetBatteryThread(false);
                if(devId == SelectedDeviceId)
                {
                    device = CurrDevice;
                }
                else
                {
                    device = AllDevices[devId];
                }
                // Invoke runs the reset on the UI thread and blocks this thread until it finishes,
                // so battery polling restarts only afterwards.
                MainWnd.Dispatcher.Invoke(new Action(() => 
                {
                    if (!isNotificate)
                    {
                        device.ResetProfile(device.sel_profile);
                    }
                    else
                    {
                        device.NoticeResetProfile(device.sel_profile);
                    }

                    //手动触发Profile变更回调
                    if (device.ProfileSelectedChanged != null)
                    {
                        int id = device.sel_profile_id;
                        device.ProfileSelectedChanged(device.sel_profile, id, id);
                    }
                }));
                MainWnd.SetGetBatteryThread(true);
                dlg.Dispatcher.Invoke(new Action(() =>
                {
                    dlg.CloseWindow();
                }));
            }));
            // A background thread does not keep the process alive; it is STA like the UI thread.
            exitSthread.IsBackground = true;
            exitSthread.SetApartmentState(ApartmentState.STA);
            exitSthread.Start();
            dlg.ShowDialog();
        }

        public static BackgroundWorker bkgwGetBatteryStatus = new BackgroundWorker();
        /// <summary>
        /// These are counts of 20 ms loop steps between battery reads, not milliseconds.
        /// </summary>
        private static readonly int INTERVAL_TG = 250;
        private static readonly int INTERVAL_JM = 3000;
        public static void InitGetBatteryBackgroundWorker()
        {
            bkgwGetBatteryStatus.WorkerSupportsCancellation = true;
            bkgwGetBatteryStatus.WorkerReportsProgress = true;
            bkgwGetBatteryStatus.DoWork += new DoWorkEventHandler(worker_GetBatteryDoWork);
            bkgwGetBatteryStatus.ProgressChanged += new ProgressChangedEventHandler(worker_GetBatteryProgressChanged);
            bkgwGetBatteryStatus.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetBatteryRunWorkerCompleted);
        }
        /// <summary>
        /// Runs only if the current device supports IBattery and is active when the worker starts,
        /// and that device stays the one read for the whole run.
        /// </summary>
        private static void worker_GetBatteryDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            IBattery driver = CurrDevice as IBattery;
            if (driver != null && CurrDevice.IsActive)
            {
                int i, j;
                if(CurrDevice is JmDeviceBase)
                {
                    i = j = INTERVAL_JM;
                }
                else
                {
                    i = j = INTERVAL_TG;
                }
                do
                {
                    // i starts equal to j, so the first read comes on the second step. After each
                    // read i restarts at 0, so reads come j + 2 steps apart, e.g. 252 × 20 ms ≈ 5
                    // s for 250, plus the time of the read itself.
                    if (i > j)
                    {
                        Byte status = 0;
                        Byte level = 0;
                        Byte timemode = 0;
                        Byte remain = 0;
                        bool flg = BatteryInterface.GetBattery(driver, ref status, ref level, ref timemode, ref remain);
                        // Readings with a level or remaining value above 100 are dropped; only
                        // level and status are passed on.
                        if(level > 100 || remain > 100)
                        {
                            flg = false;
                        }
                        if(flg)
                        {
                            // The level travels as the progress percentage and the status as the
                            // user state; ProgressChanged unpacks them on the context the worker
                            // was started from.
                            worker.ReportProgress(level, status);
                        }
                        i = 0;
                    }
                    else
                    {
                        i++;
                    }
                    System.Threading.Thread.Sleep(20);
                } while (!worker.CancellationPending && !s_exit);
            }
        }
        private static void worker_GetBatteryProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Byte status = (Byte)e.UserState;
            Byte remain = (Byte)e.ProgressPercentage;
            if (BatteryCallback != null)
            {
                // The current device is read when the report arrives.
                BatteryCallback(CurrDevice, status, remain);
            }
        }
        private static void worker_GetBatteryRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender is BackgroundWorker)
            {
                bool cancelled = e.Cancelled;
            }
        }

        /// <summary>
        /// Keeps a second ProgressChanged from starting a batch while one runs, since ShowDialog
        /// keeps handling messages and more reports arrive during the wait.
        /// </summary>
        private static bool s_deviceChanging = false;
        /// <summary>
        /// Filled under s_lock by WaitForDeviceArrival and WaitForDeviceRemove, and drained by the
        /// thread started in DeviceChangeWorker_ProgressChanged.
        /// </summary>
        public static Queue<DeviceChangeParam> _queueDevChangedParam = new Queue<DeviceChangeParam>();
        private static BackgroundWorker bkgwDeviceChange = new BackgroundWorker();
        public struct DeviceChangeParam
        {
            public int ChangeType;
            public UInt32 Vid;
            public UInt32 Pid;
            public int DevType;
            public DeviceChangeParam(int changeType, UInt32 vid, UInt32 pid, int type)
            {
                ChangeType = changeType;
                Vid = vid;
                Pid = pid;
                DevType = type;
            }
            public bool Compare(DeviceChangeParam param)
            {
                // DevType is ignored, so changes of the same kind and ids count as one even when
                // their types differ.
                return ChangeType == param.ChangeType && Vid == param.Vid && Pid == param.Pid;
            }
        }
        /// <summary>
        /// Attaches the handlers and starts the worker; RunWorkerAsync throws if the worker is
        /// already running, so this is meant to be called once.
        /// </summary>
        public static void StartMonitorDevice()
        {
            bkgwDeviceChange.WorkerSupportsCancellation = true;
            bkgwDeviceChange.WorkerReportsProgress = true;
            bkgwDeviceChange.DoWork += new DoWorkEventHandler(DeviceChangeWorker_DoWork);
            bkgwDeviceChange.ProgressChanged += new ProgressChangedEventHandler(DeviceChangeWorker_ProgressChanged);
            bkgwDeviceChange.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DeviceChangeWorker_RunWorkerCompleted);
            bkgwDeviceChange.RunWorkerAsync();
        }
        /// <summary>
        /// Asks the worker to cancel, then waits in 100 ms steps until it is no longer busy.
        /// </summary>
        public static void StopMonitorDevice()
        {
            if (bkgwDeviceChange != null)
            {
                if (bkgwDeviceChange.IsBusy)
                {
                    if (bkgwDeviceChange.WorkerSupportsCancellation)
                    {
                        bkgwDeviceChange.CancelAsync();
                    }
                    while (bkgwDeviceChange.IsBusy)
                        TimerEx.Delay(100);
                }
            }
        }
        private static void DeviceChangeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Reports only while not recording, sending the queue length, read under s_lock, as
            // the progress percentage.
            while (!worker.CancellationPending && !s_exit)
            {
                if(RecordState == RecordStateIndex.Stop)
                {
                    int count = 0;
                    lock (s_lock)
                    {
                        count = _queueDevChangedParam.Count;
                    }
                    worker.ReportProgress(count, 0);
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        private static object s_lock = new object();
        private static void DeviceChangeWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // With nothing queued, or a batch still running, the report is ignored.
            if (e.ProgressPercentage == 0 || s_deviceChanging)
                return;
            s_deviceChanging = true;
            MainWnd.SetGetBatteryThread(false);

            bool sizeOk = true;
            if (MainWnd.Visibility != Visibility.Visible ||
                MainWnd.Width < MainWnd.MinWidth ||
                MainWnd.Height < MainWnd.MinHeight)
            {
                sizeOk = false;
            }
            WndWait dlg = null;
            // The wait window appears only while the main window is visible, and not when the only
            // queued change has type 2.
            bool showWaitDialog = MainWnd.Visibility == Visibility.Visible;
            if (showWaitDialog)
            {
                if (_queueDevChangedParam.Count == 1)
                {
                    foreach (DeviceChangeParam param in _queueDevChangedParam)
                    {
                        showWaitDialog = !(param.DevType == 2);
                    }
                }
            }
            if(showWaitDialog)
            {
                dlg = new WndWait(MainWnd, Language.GetText(LangKey.WaitNewDeviceReady), sizeOk);
            }
            PreviousDevices = new ObservableCollection<DeviceBase>(AllDevices);
#pragma warning disable IDE0090 // 使用“新建”
            Thread t = new Thread(new ThreadStart(() =>
#pragma warning restore IDE0090 // 使用“新建”
            {
                // Each pass rebuilds the queue without duplicates, keeping first occurrences in
                // order, then applies one change; e.g. [arrive A, arrive A, remove B] becomes
                // [arrive A, remove B], and arrive A is applied. Changes queued in the meantime
                // are picked up by the next pass.
                while (_queueDevChangedParam.Count > 0)
                {
                    //合并两次相同的
                    List<DeviceChangeParam> listParam = new List<DeviceChangeParam>();
                    foreach (DeviceChangeParam param in _queueDevChangedParam)
                    {
                        bool found = false;
                        foreach (DeviceChangeParam p1 in listParam)
                        {
                            if (param.Compare(p1))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            listParam.Add(param);
                        }
                    }
                    _queueDevChangedParam = new Queue<DeviceChangeParam>(listParam);
                    DeviceChangeParam param2 = _queueDevChangedParam.Dequeue();
                    // Invoke waits until the UI thread has handled the change before the next
                    // pass.
                    MainWnd.Dispatcher.Invoke(new Action(() =>
                    {
                        MainWnd.TogranDeviceChanged(param2.ChangeType, param2.Vid, param2.Pid, param2.DevType);
                    }));
                }
                // When a wait window is shown, it stays one more second if any device is active
                // before being closed.
                if (dlg != null)
                {
                    //等蓝牙连接好，不然写法工作会失败
                    if (AllDevices.FirstOrDefault(d => d.IsActive == true) != null)
                    {
                        Thread.Sleep(1000);
                    }
                    dlg.Dispatcher.Invoke(new Action(() =>
                    {
                        dlg.CloseWindow();
                    }));
                }
                // After the whole queue, the current device is reselected, the status refreshed
                // and battery polling restarted, all on the UI thread.
                MainWnd.Dispatcher.Invoke(new Action(() =>
                {
                    MainWnd.SetCurrentDevice();

                    MainWnd.UpdateDeviceStatus();
                    MainWnd.SetGetBatteryThread(true);
                }));
            }));
            t.IsBackground = true;
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // ShowDialog runs a nested message loop until the thread closes the window; without a
            // window, s_deviceChanging is cleared at once while the thread may still be working.
            if (dlg != null)
            {
                dlg.ShowDialog();
            }
            s_deviceChanging = false;
        }
        private static void DeviceChangeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sender is BackgroundWorker)
            {
                bool cancelled = e.Cancelled;
            }
        }

        /// <summary>
        /// While recording, the change is dropped; otherwise it is queued under s_lock with its
        /// type for the device-change worker.
        /// </summary>
        public static void WaitForDeviceArrival(MainWindow win, UInt32 vid, UInt32 pid, int type)
        {
            if (RecordState == RecordStateIndex.Stop)
            {
                lock (s_lock)
                {
                    _queueDevChangedParam.Enqueue(new DeviceChangeParam((int)DEVICE_CHANGED.ARRIVAL, vid, pid, type));
                }
            }
        }
        public static void WaitForDeviceRemove(MainWindow win, UInt32 vid, UInt32 pid, int type)
        {
            if (RecordState == RecordStateIndex.Stop)
            {
                lock (s_lock)
                {
                    _queueDevChangedParam.Enqueue(new DeviceChangeParam((int)DEVICE_CHANGED.REMOVOAL, vid, pid, type));
                }
            }
        }

        /// <summary>
        /// Finds the current device by serial, moves it to index 0, makes AllDevices[0] current and
        /// saves its serial; e.g. [X, Y, Z] with Y current becomes [Y, X, Z]. An unlisted current
        /// device gives way to the first one. It returns Ready (1) when there are devices; with an
        /// empty list it returns Fail (0) and changes nothing.
        /// </summary>
        public static int SetCurrentDevice()
        {
            int flag = (int)DeviceCheckIndex.Fail;
            if (AllDevices.Count > 0)
            {
                SelectedDeviceId = 0;
                if (CurrDevice != null)
                {
                    //有之前选中设备时，按之前记录选择
                    int id = 0;
                    foreach (DeviceBase device in AllDevices)
                    {
                        if (CurrDevice.SerialNumber.CompareTo(device.SerialNumber) == 0)
                        {
                            SelectedDeviceId = id;
                            break;
                        }
                        id++;
                    }
                }
                //若新的设备列表含当前选中设备，将选中设备加到第一位
                if (SelectedDeviceId != 0)
                {
                    AllDevices.Move(SelectedDeviceId, 0);
                    SelectedDeviceId = 0;
                }
                CurrDevice = AllDevices[0];
                Ini.SetValue("System", "Device", CurrDevice.SerialNumber);
                if (MainWnd != null)
                {
                    MainWnd.RefreshDeviceInfo(CurrDevice);
                }
                flag |= (int)DeviceCheckIndex.Ready;
            }
            return flag;
        }
        /// <summary>
        /// Returns Exsit when id is already selected and a device is current, and Fail when id is
        /// past the end. Otherwise battery polling pauses while the device changes, and its serial
        /// is saved for the next start; unlike SetCurrentDevice, the list order stays.
        /// </summary>
        public static int SwitchDevice(int id)
        {
            if (CurrDevice != null)
            {
                if (SelectedDeviceId == id)
                {
                    return (int)DeviceCheckIndex.Exsit;
                }
            }
            if (id >= AllDevices.Count)
            {
                return (int)DeviceCheckIndex.Fail;
            }
            MainWnd.SetGetBatteryThread(false);
            SelectedDeviceId = id;
            CurrDevice = AllDevices[id];
            MainWnd.SetGetBatteryThread(true);
            Ini.SetValue("System", "Device", CurrDevice.SerialNumber);
            return (int)DeviceCheckIndex.Ready;
        }
        /// <summary>
        /// Returns the lowest id from 1 to 254 that isn't in listId, or 0 when all are taken; e.g.
        /// {1, 2, 4} gives 3. Slot 0 is never free, so 0 in listId changes nothing, and an id below
        /// 0 or above 254 throws IndexOutOfRangeException.
        /// </summary>
        public static int AutoAssignId(List<int> listId)
        {
            int id = 0;
            const int MaxCount = 255;
            int[] arrIds = new int[MaxCount];
            for (int i = 1; i < arrIds.Length; i++)
            {
                arrIds[i] = -1;
            }
            for (int i = 0; i < listId.Count; i++)
            {
                arrIds[listId[i]] = 0;
            }
            for (int i = 1; i < arrIds.Length; i++)
            {
                if (arrIds[i] == -1)
                {
                    id = i;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// Reloads every macro file from disk into the shared lists. Index and ID count only the
        /// files that parse, so ID stays the macro's list position.
        /// </summary>
        public static void GetHarddiskMacros(string macroDir)
        {
            List<string> files;
            FileOperator.FindFiles(out files, macroDir, MacroBase.FILE_EXT, true, true, false);
            // Both shared lists are cleared first, so a reload replaces them rather than adding to
            // them.
            DeviceBase.ObscMacroPkg.Clear();
            DeviceBase.ObscMacroInfo.Clear();
            int index = 0;
            foreach (string file in files)
            {
                FileOperator.GetFileBaseName(file);
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    byte[] data = new byte[(int)fs.Length];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                    MacroPackage pkg = new MacroPackage();
                    uint ret = MacroPackage.ByteToMacroPackage(data, ref pkg, theme);
                    // A result of 0 means the file parsed, and other files are skipped; e.g. files
                    // a, b (bad) and c give a Index "1" and ID 0, and c Index "2" and ID 1.
                    if (ret == 0)
                    {
                        DeviceBase.ObscMacroPkg.Add(pkg);
                        pkg.macroInfo.Index = String.Format("{0}", index + 1);
                        pkg.macroInfo.ID = index;
                        pkg.macroInfo.ItemCount = pkg.macroData.Count;
                        DeviceBase.ObscMacroInfo.Add(pkg.macroInfo);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Kind of a queued device change; the values are the WM_DEVICECHANGE codes.
        /// </summary>
        public enum DEVICE_CHANGED
        {
            ARRIVAL = HidControl.UsbControl.DEVICE_ARRIVAL,
            REMOVOAL = HidControl.UsbControl.DEVICE_REMOVECOMPLETE,
        }

        public enum RecordStateIndex
        {
            Stop = 0,
            Ready,
            Start,
        }
        /// <summary>
        /// Any state other than Stop suspends device-change handling: new changes are not queued
        /// and the worker stops reporting.
        /// </summary>
        public static RecordStateIndex RecordState = RecordStateIndex.Stop;

        public enum DeviceCheckIndex
        {
            /// <summary>
            /// SetCurrentDevice ORs Ready into Fail, and Fail is 0, so its result is simply 1.
            /// </summary>
            Fail = 0,
            Ready = 1,
            Exsit = 2,
        }

        //通知屏蔽逻辑
        public static void SetNotificationFlag(NotificationIndex id, bool flag)
        {
            // Each NotificationIndex is one bit of the 16-bit flag, e.g. Sleep (2) is 0x04, so
            // setting it on 0x01 gives 0x05, stored as "5". The new value is written to the
            // settings at once.
            if(flag)
            {
                NotificationFlag |= (ushort)(0x01 << (int)id);
            }
            else
            {
                NotificationFlag &= (ushort)(~(0x01 << (int)id));
            }
            Ini.SetValue("System", "NotificationFlag", String.Format("{0}", NotificationFlag));
        }
        public static bool CheckNotificationFlag(NotificationIndex id)
        {
            // For None (-1), C# shifts by 31, a bit outside the ushort, so it is never reported as
            // set, and SetNotificationFlag leaves the flag unchanged for it.
            return (NotificationFlag & (0x01 << (int)id)) != 0;
        }
        /// <summary>
        /// The flag has room for 16 entries besides None; nine are used.
        /// </summary>
        public enum NotificationIndex
        {
            None = -1,
            Dpi,
            HighEnergy,
            Sleep,
            HighReportRate,
            LowEnergy,
            LongDistanceMode,
            UpdateNotice,
            WaitForSave,
            DirverNotSupport
        }
    }
}
