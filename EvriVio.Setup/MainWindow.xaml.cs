/*
 * Drives a borderless WPF installer window from start-up checks through to launching the installed
 * program. Window_Loaded exits if another installer or the client is already running, picks a
 * default folder and starts the ripple animations, while PathText_TextChanged and the agreement
 * checkbox gate the start button through StartBtEnabledJust. Setup_Click switches to the progress
 * panel and runs SoftwareInstalling on a background task, which extracts the package, calls
 * ValnoNix on the folder, creates shortcuts and writes registrations, posting progress-bar updates
 * to the UI thread. The 1.5-second scroll timer rotates the slideshow and, once _isInstallComplete
 * is set, calls InstallOver to show the finish panel. CloseButton_Click shares tokenSource and
 * resetEvent with that task to hold it or cancel it.
 */
using EvriVio.Setup.Service;
using EvriVio.Setup.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvriVio.Setup
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Native SendMessage import; Window_MouseMove uses it to pass a WM_SYSCOMMAND request for
        /// this window to the system while the left button is held.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        private const int WM_SYSCOMMAND = 0x112;
        private const int WM_COPYDATA = 0x004A;

        public MainWindow()
        {
            InitializeComponent();
            // Each tick advances the slideshow by one image, so the three images cycle every 4.5
            // seconds. The same tick polls for completion, so the finish panel can appear up to
            // 1.5 seconds after the install ends.
            _scrolltimer.Interval = new TimeSpan(0, 0, 0, 0, 1500);
            _scrolltimer.Tick += Scrolltimer_Tick;
        }


        /// <summary>
        /// One folder dialog is kept for the window's lifetime, and each browse starts it from the
        /// current _installPath.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
        /// <summary>
        /// Shared with the install task. Once cancelled, by CloseButton_Click or InstallOver, it
        /// stays cancelled, so a task that checks its token afterwards will not install.
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Gate the install task waits on once before it begins. Setup_Click sets it just before
        /// starting the task, and CloseButton_Click resets it while the cancel prompt is open. The
        /// reset holds the task only if it has not yet reached WaitOne.
        /// </summary>
        ManualResetEvent resetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Counts scroll-timer ticks. Its value modulo 3 picks the visible slide, and values of 2
        /// or more allow InstallOver.
        /// </summary>
        int _scrollIndex = 0;
        bool _isInstalling = false;
        bool _needBootup = true;
        /// <summary>
        /// Window_Loaded replaces this with a path on the second drive, or on the only drive, and
        /// Setup_Click replaces it with the text-box value. It stays as it is when drive
        /// enumeration returns no drives.
        /// </summary>
        string _installPath = @"D:\zijia";
        /// <summary>
        /// Written on the install task at the end of SoftwareInstalling and read by the timer on
        /// the UI thread. When set, it also makes CloseButton_Click exit without asking.
        /// </summary>
        bool _isInstallComplete = false;
        private DispatcherTimer _scrolltimer = new DispatcherTimer();

        /// <summary>
        /// 关闭按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Resetting the gate first keeps an install that has not started from running while
            // the prompt is open. Answering no sets the gate again, so the task proceeds.
            if (_isInstalling)
            {
                resetEvent.Reset();
                var dlgRst = SelfMessageBox.Show("正在运行是否取消安装？", SelfMessageBox.MessageBoxType.YesAndNo);
                if (dlgRst == true)
                {
                    // Cancelling stops a task that has not begun. Stopping the timer keeps it from
                    // calling InstallOver before the process exits. Code 5 is the same code that
                    // is sent when leaving before installing.
                    tokenSource.Cancel();
                    _scrolltimer.Stop();
                    CallHttpInterface(5);
                    WindowClose();
                }
                else
                {
                    resetEvent.Set();
                }
            }
            else
            {
                // Not installing and not complete means the user is still on the options panel, so
                // leaving needs confirmation.
                if (_isInstallComplete == false)
                {
                    var dlgRst = SelfMessageBox.Show("是否退出安装程序？", SelfMessageBox.MessageBoxType.YesAndNo);
                    if (dlgRst == true)
                    {
                        CallHttpInterface(5);
                        WindowClose();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // After completion, log code 10 is sent only when the current user name is
                    // exactly Administrator; the window closes either way.
                    if (Environment.UserName == "Administrator")
                    {
                        CallHttpInterface(10);
                    }
                    WindowClose();
                }
            }

        }

        /// <summary>
        /// Forwards an event code to Proxy.InstallLog. This window sends 1 on load, 2 on an early
        /// exit, 3 when setup starts, 4 when boot start is chosen, 5 on cancel or exit, 6 after
        /// registration, 10 on finish and 11 with machine details. With needTask, the call runs on
        /// the thread pool and the try only guards scheduling, so an exception inside InstallLog is
        /// not caught here. Without it, the call blocks the caller and any exception is swallowed.
        /// </summary>
        private void CallHttpInterface(int type, bool needTask = true)
        {

            try
            {
                if (needTask)
                {
                    Task.Factory.StartNew(() =>
                    {
                        Proxy.InstallLog(type);
                    });
                }
                else
                {
                    Proxy.InstallLog(type);
                }
            }
            catch
            {

            }


        }


        /// <summary>
        /// Gathers hardware and system details into one JSON string and sends it as log code 11 on
        /// the thread pool. Any failure while gathering the values drops the whole report silently.
        /// </summary>
        private void SendComputerInfoToService()
        {
            try
            {
                // The system key is the string 0 on a 64-bit OS and 1 otherwise. The screen key
                // comes from GetScreenSize, for example 2560*1440, or an empty string if reading
                // the screens failed.
                var extend_info = JsonConvert.SerializeObject(new
                {
                    cpu = HardwareVersion.GetCpu(),
                    ram = HardwareVersion.GetTotalPhysicalMemory(),
                    diskSize = HardwareVersion.GetDiskSize(),
                    screen = GetScreenSize(),
                    dotNet = Register.Get45PlusFromRegistry(),
                    system = Environment.Is64BitOperatingSystem ? "0" : "1",
                    uuid = HardwareVersion.GetUUID(),
                    guid = Register.GetWindowsMachineGuid()
                });


                Task.Factory.StartNew(() =>
                {
                    Proxy.InstallLog(11, extend_info: extend_info);
                });
            }
            catch
            {

            }


        }

        /// <summary>
        /// 字加安装流程
        /// </summary>
        private void SoftwareInstalling()
        {
            // Runs on the install task, so every progress change goes through the dispatcher
            // helpers. The start values differ because only the 32-bit path adds two steps inside
            // FileExtract. On 64-bit the bar goes to 50, then five +10 steps reach 100. On 32-bit
            // it starts at 20, the download and extraction steps take it to 40, and five +10 steps
            // reach 90. The final call sets 100 in both cases.
            if (Environment.Is64BitOperatingSystem)
            {
                ProgressGoToForward(50);
            }
            else
            {
                ProgressGoToForward(20);
            }
            // A failed extraction has already queued ErrorOff, which shows the error box and
            // exits, so the remaining steps are skipped.
            if (!FileExtract()) return;
            ProgressGoForward();
            // These steps run in a fixed order. An exception escaping any of them ends the task
            // before _isInstallComplete is set, so the timer keeps cycling slides instead of
            // calling InstallOver.
            ValnoNix.AddSecurityControlToFolder(_installPath);
            ProgressGoForward();
            CreateShortCut();
            ProgressGoForward();
            SoftwareRegister();
            ProgressGoForward();
            // This log call runs synchronously on the install task, so code 6 is sent before
            // completion is flagged.
            CallHttpInterface(6, false);
            ProgressGoForward();
            SendComputerInfoToService();
            // Completion is flagged only after the old version file has been handled; the timer
            // picks it up on its next tick.
            DeleteOldData();
            ProgressGoToForward(100);
            _isInstallComplete = true;
        }

        /// <summary>
        /// Switches to the finish panel from a thread-pool item that posts to the dispatcher, so
        /// the panel change runs on the UI thread after this method returns. Clearing _isInstalling
        /// lets the close button skip the cancel prompt.
        /// </summary>
        private void InstallOver()
        {
            WaitCallback fun = (obj) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(App.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    StepCheck(3);
                    _scrolltimer.Stop();
                    _isInstalling = false;
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            // Marks the shared token, so an install task that checks it later returns without
            // installing.
            tokenSource.Cancel();
        }

        /// <summary>
        /// 解压缩文件，失败时报错退出并返回 false
        /// </summary>
        private bool FileExtract()
        {
            // Uses one of three sources. When App.IsElectronVersion is true, a 64-bit OS gets the
            // embedded 7z and a 32-bit OS gets a download; otherwise an embedded zip is used. Any
            // exception reaching the outer catch is logged, triggers ErrorOff and yields false.
            try
            {
                if (App.IsElectronVersion)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // A relative pack URI that resolves to a resource compiled into this
                        // application; GetResourceStream returns its stream for the extractor.
                        var uri = new Uri("/EvriVio.7z", UriKind.Relative);
                        var resourceInfo = Application.GetResourceStream(uri);

                        ValnoNix.ExtractFileWith7z(resourceInfo.Stream, _installPath);
                    }
                    else
                    {
                        // CreateDirectory also creates any missing parent folders and returns the
                        // existing folder if present, so the download target folder exists before
                        // the loop.
                        var updateDir = Directory.CreateDirectory(Path.Combine(_installPath, "Update"));

                        var updateFilePath = Path.Combine(updateDir.FullName, "EvriVio.7z");

                        // Makes two attempts. A failure on attempt 0 deletes the partial file and
                        // retries, and a failure on attempt 1 is rethrown to the outer catch. For
                        // example, if the download succeeds but extraction fails, the file is
                        // deleted, downloaded again and extracted, and the loop breaks.
                        for (int retryTime = 0; retryTime < 2; retryTime++)
                        {
                            try
                            {
                                // App.DownLoadURLs is filled asynchronously in Window_Loaded. An
                                // empty Win32ZipUrl falls back to the fixed package address.
                                if (string.IsNullOrEmpty(App.DownLoadURLs.Win32ZipUrl))
                                    HttpUtils.HttpDownloadFile("https://cdn.fontapp.example/browser/test/windows/package_ia32.7z", updateFilePath);
                                else
                                    HttpUtils.HttpDownloadFile(App.DownLoadURLs.Win32ZipUrl, updateFilePath);

                                // Each successful stage adds 10, taking the 32-bit bar from 20 to
                                // 40 before SoftwareInstalling continues.
                                ProgressGoForward();

                                ValnoNix.ExtractFileWith7z(updateFilePath, _installPath);

                                ProgressGoForward();
                                break;

                            }
                            catch (Exception ex)
                            {
                                if (retryTime < 1)
                                {
                                    try
                                    {
                                        // Errors while deleting the partial file are ignored, so
                                        // the second attempt still runs.
                                        GC.Collect();
                                        System.IO.File.Delete(updateFilePath);
                                    }
                                    catch
                                    {

                                    }
                                    continue;
                                }
                                else
                                {
                                    throw ex;
                                }
                            }

                        }



                    }
                }
                else
                {
                    // When App.IsElectronVersion is false, the whole package is an embedded zip,
                    // so no architecture check or download is needed.
                    var uri = new Uri("/EvriVio.zip", UriKind.Relative);
                    var resourceInfo = Application.GetResourceStream(uri);

                    ValnoNix.UnZipFile(resourceInfo.Stream, _installPath);
                }
                return true;
            }
            catch (Exception e)
            {
                // ErrorOff queues the error dialog and the process exit; returning false makes
                // SoftwareInstalling stop right after.
                LoggerHelper.WriteError(e.ToString(), "文件解压缩出错", "安装包程序", ErrorLevel.Error);
                ErrorOff(0);
                return false;
            }
        }

        private void CreateShortCut()
        {
            try
            {
                if (App.IsElectronVersion)
                {
                    var updateDir = Directory.CreateDirectory(Path.Combine(_installPath, "resources", "static", "update"));

                    // File.Delete does nothing when the file is absent, so only an existing copy
                    // is removed before the move.
                    File.Delete(Path.Combine(_installPath, "EvriVio.Update.exe"));
                    File.Move(Path.Combine(updateDir.FullName, "EvriVio.Update.exe"), Path.Combine(_installPath, "EvriVio.Update.exe"));
                    File.Delete(Path.Combine(_installPath, "Uninstall.exe"));
                    File.Move(Path.Combine(updateDir.FullName, "Uninstall.exe"), Path.Combine(_installPath, "Uninstall.exe"));
                }



                try
                {
                    // The icon argument uses the path,index form; index 0 takes the first icon of
                    // the same executable.
                    ShortcutLnk.CreateShortcutOnDesktop("字加", Path.Combine(_installPath, "EvriVio.Update.exe"), null, Path.Combine(_installPath, "EvriVio.Update.exe") + @",0");
                }
                catch (Exception ex)
                {

                    LoggerHelper.WriteError(ex.ToString(), "创建桌面快捷方式错误", "安装包程序", ErrorLevel.Error);
                }



                try
                {
                    ShortcutLnk.CreateShortCutOnStartMenu("字加", Path.Combine(_installPath, "EvriVio.Update.exe"), null, Path.Combine(_installPath, "EvriVio.Update.exe") + @",0");
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "创建开始菜单快捷方式错误", "安装包程序", ErrorLevel.Error);
                }
            }
            catch
            {
                // Reached only when the directory or move steps threw, because the shortcut calls
                // above catch their own errors. When App.IsElectronVersion is false, no shortcut
                // is created on this path.
                if (App.IsElectronVersion)
                {
                    try
                    {
                        ShortcutLnk.CreateShortcutOnDesktop("字加", Path.Combine(_installPath, "字加.exe"), null, Path.Combine(_installPath, "字加.exe") + @",0");
                    }
                    catch (Exception ex)
                    {

                        LoggerHelper.WriteError(ex.ToString(), "创建桌面快捷方式错误", "安装包程序", ErrorLevel.Error);
                    }



                    try
                    {
                        ShortcutLnk.CreateShortCutOnStartMenu("字加", Path.Combine(_installPath, "字加.exe"), null, Path.Combine(_installPath, "字加.exe") + @",0");
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "创建开始菜单快捷方式错误", "安装包程序", ErrorLevel.Error);
                    }
                }


            }


        }

        private void DeleteShortCut()
        {
            ShortcutLnk.DeleteShortcutOnDesktop("字加.lnk");
            ShortcutLnk.DeleteShortcutOnStartMenu("字加.lnk");
        }

        /// <summary>
        /// Register.RegisterSoftwareInstallerToSystem sits outside any try, so its exception ends
        /// the install task. In the App.IsElectronVersion branch, boot start and the channel
        /// setting share one try. A failed boot-start registration therefore also skips writing
        /// App.SourceType as channel into the package config.
        /// </summary>
        private void SoftwareRegister()
        {
            Register.RegisterSoftwareInstallerToSystem(_installPath);

            if (App.IsElectronVersion)
            {
                try
                {
                    Dictionary<string, string> kvs = new Dictionary<string, string>();

                    if (_needBootup)
                        Register.RegisterToBootup(Path.Combine(_installPath, "EvriVio.Update.exe"));

                    kvs.Add("channel", App.SourceType);
                    PackageConfig.SetValues(kvs, _installPath);
                }
                catch (Exception e)
                {
                    LoggerHelper.WriteError(e.ToString(), "开机启动或渠道配置错误", "安装包程序", ErrorLevel.Error);
                }
            }
            else
            {
                // The other layout registers the executable named here with
                // Register.RegisterProcessToClassRoot and optionally adds boot start, without
                // catching errors in this method.
                Register.RegisterProcessToClassRoot(Path.Combine(_installPath, "EvriVio.FontWeb.exe"));
                if (_needBootup)
                    Register.RegisterToBootup(Path.Combine(_installPath, "EvriVio.Update.exe"));
            }
        }




        /// <summary>
        /// 安装按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Setup_Click(object sender, RoutedEventArgs e)
        {
            // The runtime message is only a warning; setup continues once it is dismissed.
            if (!IsVcRedistInstalled())
            {
                SelfMessageBox.Show("系统缺少 Microsoft Visual C++ 组件，\n如果程序安装后无法启动，请下载安装微软官方vc_redist运行库并重启电脑。");
            }

            try
            {
                // Stops when HardwareVersion.GetDiskFreeSpace reports less than 500 for the typed
                // path. If the call throws, for example on a malformed path, the check is skipped
                // and setup continues.
                if (HardwareVersion.GetDiskFreeSpace(pathText.Text) < 500)
                {
                    SelfMessageBox.Show("磁盘空间不足");
                    return;
                }
            }
            catch
            {

            }

            // Appends zijia unless the last path segment already contains it. E:\Apps becomes
            // E:\Apps\zijia, and E:\ becomes E:\zijia because its last segment is empty. A folder
            // named zijia2 is kept here, but the browse button, which uses EndsWith, would append
            // \zijia to it.
            var pathParts = pathText.Text.Split('\\');
            if (!pathParts[pathParts.Length - 1].Contains("zijia"))
            {
                pathText.Text = Path.Combine(pathText.Text, "zijia");
            }

            expandRd.IsChecked = false;
            _scrolltimer.Start();
            CallHttpInterface(3);
            StepCheck(2);
            // Read after the zijia suffix is applied, so the task installs into exactly the folder
            // shown.
            _installPath = pathText.Text;
            _isInstalling = true;
            // The boot-start choice is captured once here; later checkbox changes do not affect
            // the running install.
            _needBootup = bootupCheck.IsChecked == true;
            if (_needBootup) CallHttpInterface(4);
            // The lambda returns without installing if the token is already cancelled. Otherwise
            // it waits on resetEvent once and then runs SoftwareInstalling on a pool thread.
            var token = tokenSource.Token;
            Action fun = () =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                else
                {
                    resetEvent.WaitOne();
                    SoftwareInstalling();
                }
            };
            var task = new Task(fun, token);
            // Signalled before Start, so the wait normally passes at once. Only a close prompt
            // opened before the task reaches WaitOne holds it.
            resetEvent.Set();
            task.Start();





        }

        /// <summary>
        /// Fallback launcher used when the scheduler-based start fails. It sets the process working
        /// directory to the install folder, then tries the Update executable up to four times,
        /// alternating a combined path and a quoted path. The numbered log markers record which
        /// attempt was reached. When that file is missing, the same four attempts target the
        /// fallback executable, without logging.
        /// </summary>
        private void StartEvriVio()
        {

            LoggerHelper.i(_installPath, "StartEvriVio   1");
            CallHttpInterface(10);

            Directory.SetCurrentDirectory(_installPath);
            if (File.Exists(Path.Combine(_installPath, "EvriVio.Update.exe")))
            {
                LoggerHelper.i(_installPath, "StartEvriVio   2");

                try
                {
                    System.Diagnostics.Process.Start(Path.Combine(_installPath, "EvriVio.Update.exe"));
                }
                catch
                {
                    LoggerHelper.i(_installPath, "StartEvriVio   3");
                    try
                    {
                        // The quoted form passes the whole path wrapped in double quotes as the
                        // file name.
                        System.Diagnostics.Process.Start("\"" + _installPath + "\\EvriVio.Update.exe\"");
                    }
                    catch
                    {
                        LoggerHelper.i(_installPath, "StartEvriVio   4");

                        try
                        {
                            System.Diagnostics.Process.Start(Path.Combine(_installPath, "EvriVio.Update.exe"));
                        }
                        catch
                        {
                            LoggerHelper.i(_installPath, "StartEvriVio   5");
                            try
                            {
                                System.Diagnostics.Process.Start("\"" + _installPath + "\\EvriVio.Update.exe\"");
                            }
                            catch
                            {
                                LoggerHelper.i(_installPath, "StartEvriVio   6");
                            }
                        }
                    }
                }

                LoggerHelper.i(_installPath, "StartEvriVio   7");
            }
            else
            {
                try
                {
                    System.Diagnostics.Process.Start(Path.Combine(_installPath, "字加.exe"));
                }
                catch
                {
                    try
                    {
                        System.Diagnostics.Process.Start("\"" + _installPath + "\\字加.exe\"");
                    }
                    catch
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(Path.Combine(_installPath, "字加.exe"));
                        }
                        catch
                        {
                            try
                            {
                                System.Diagnostics.Process.Start("\"" + _installPath + "\\字加.exe\"");
                            }
                            catch
                            {

                            }
                        }

                    }

                }
            }
        }

        /// <summary>
        ///  安装完成确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstallOverButton_Click(object sender, RoutedEventArgs e)
        {
            // Prefers the Update executable and falls back to the other executable when it is
            // missing.
            LoggerHelper.i(_installPath, "InstallOverButton_Click------------------");
            Directory.SetCurrentDirectory(_installPath);
            var exePath = Path.Combine(_installPath, "EvriVio.Update.exe");
            if (!File.Exists(exePath))
            {
                exePath = Path.Combine(_installPath, "字加.exe");
            }

            // TaskSchedulerHelper.StartProcessAsStandardUser is tried first with the chosen
            // executable. Only a false result falls back to the direct launches in StartEvriVio,
            // and the installer closes either way.
            TaskSchedulerHelper schedulerHelper = new TaskSchedulerHelper(_installPath);
            var started = schedulerHelper.StartProcessAsStandardUser(exePath);

            LoggerHelper.i(_installPath, "InstallOverButton_Click result=" + started.ToString());
            if (!started) StartEvriVio();

            LoggerHelper.i(_installPath, "InstallOverButton_Click closing");
            WindowClose();
        }

        /// <summary>
        /// Always ends the process. The posted callback shows SelfErrorBox, closes the window,
        /// exits the WinForms application loop and then exits the process with code 0.
        /// </summary>
        private void ErrorOff(int errorid)
        {
            WaitCallback errofunc = (obj) =>
            {

                // Setting a DispatcherSynchronizationContext on the pool thread and posting
                // through it sends the lambda to the UI dispatcher. InstallOver and the progress
                // helpers use the same pattern, so worker threads never touch controls directly.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(App.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    SelfErrorBox.ShowDlg();
                    Close();
                    System.Windows.Forms.Application.Exit();
                    Environment.Exit(0);
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(errofunc, null);
        }

        /// <summary>
        /// Order matters. The duplicate-installer check, the running-client check and the reinstall
        /// prompt all run before Visibility is set, and each early exit sends log code 2 first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.ActiveWindow = this;
            CallHttpInterface(1);
            var machineGuid = Register.GetWindowsMachineGuid();
            Console.WriteLine(machineGuid);
            // Counts processes named after this assembly's file. The current process is included,
            // so two or more means another installer is running.
            var runningProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase)).ToList();
            if (runningProcesses.Count >= 2)
            {
                SelfMessageBox.Show("已经有一个安装程序正在运行！");
                CallHttpInterface(2);
                Environment.Exit(0);
                return;
            }
            else
            {
                try
                {
                    // The Update and Client processes are merged so that one count covers both.
                    // The first match is handed to App.HandleRunningInstance before the process
                    // exits.
                    var processesRunning = Process.GetProcessesByName("EvriVio.Update").ToList();
                    var processesClient = Process.GetProcessesByName("EvriVio.Client").ToList();
                    processesClient.ForEach((o) =>
                    {
                        processesRunning.Add(o);
                    });

                    if (processesRunning.Count > 0)
                    {
                        SelfMessageBox.Show("已有字加正在运行！");
                        CallHttpInterface(2);
                        App.HandleRunningInstance(processesRunning[0]);
                        Environment.Exit(0);
                        return;
                    }


                    // 判断是否已经安装过，返回安装路径
                    var installPath = Register.IsSoftwareInstalled();
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        // The button labels are passed in the order 否, 是. Only a true result
                        // continues; anything else sends log code 2 and exits.
                        var dlgRst = SelfMessageBox.Show("您已安装过该软件，是否继续安装？", SelfMessageBox.MessageBoxType.YesAndNo, "否", "是");
                        if (dlgRst != true)
                        {
                            CallHttpInterface(2);
                            Environment.Exit(0);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "安装程序启动错误", "安装包程序", ErrorLevel.Error);
                }

                try
                {
                    // When App.IsElectronVersion is true, the service URLs are fetched in the
                    // background, so App.DownLoadURLs may still hold earlier values when it is
                    // read below. A fetch or parse failure is ignored.
                    if (App.IsElectronVersion)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                var urlResult = Proxy.GetServiceURL();
                                App.DownLoadURLs = JsonConvert.DeserializeObject<App.ServiceURL>(urlResult);
                            }
                            catch
                            {

                            }
                        });

                        // Any result containing the text detected counts as a missing runtime. The
                        // notice dialog is shown, then the fetched download page opens, or a fixed
                        // page when that URL is empty, and the process exits.
                        var dotnetVer = Register.Get45PlusFromRegistry();
                        if (dotnetVer.Contains("detected"))
                        {
                            DoNetCheckingWindow dlg = new DoNetCheckingWindow();
                            dlg.ShowDialog();

                            if (string.IsNullOrEmpty(App.DownLoadURLs.ZijiaHTML))
                                OpenBrowser("https://www.fontapp.example/download.html");
                            else
                                OpenBrowser(App.DownLoadURLs.ZijiaHTML);

                            Close();
                            Environment.Exit(0);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "安装程序DoNet错误", "安装包程序", ErrorLevel.Error);
                }



                Visibility = Visibility.Visible;
                try
                {
                    // Prefers the second logical drive: C:\ and D:\ give D:\zijia, and C:\ alone
                    // gives C:\zijia. If enumeration throws, the path is reset to the fixed
                    // default.
                    var driverList = Directory.GetLogicalDrives();
                    if (driverList.Count() > 1)
                        _installPath = Path.Combine(driverList[1], "zijia");
                    else if (driverList.Count() == 1)
                        _installPath = Path.Combine(driverList[0], "zijia");

                }
                catch
                {
                    _installPath = @"D:\zijia";
                }

                pathText.Text = _installPath;
                // The first ripple starts now. The second starts 2200 ms later, from a pool thread
                // through the dispatcher, which offsets the two 4-second loops.
                WaterDropFlash(waterdropEllipse);

                try
                {
                    Task.Factory.StartNew(() =>
                    {
                        System.Threading.Thread.Sleep(2200);
                        WaitCallback func = (obj) =>
                        {

                            System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(App.Current.Dispatcher));
                            System.Threading.SynchronizationContext.Current.Post(pl =>
                            {
                                WaterDropFlash(waterdropEllipse2);
                            }, null);
                        };
                        ThreadPool.UnsafeQueueUserWorkItem(func, null);
                    });
                }
                catch
                {

                }

                // Pre-checks the agreement box. If the start button is still disabled afterwards,
                // expandRd is checked so that moreGd opens.
                userCheck.IsChecked = true;
                if (startBt.IsEnabled == false)
                {
                    expandRd.IsChecked = true;
                }
            }
        }


        /// <summary>
        /// Acts only while the left button is down. The handle from WindowInteropHelper identifies
        /// this window to the native call.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                SendMessage(new WindowInteropHelper(this).Handle, WM_SYSCOMMAND, (IntPtr)0xF012, IntPtr.Zero);
            }
        }



        /// <summary>
        /// Builds a storyboard that scales the element from 1 to 4 on both axes and fades its
        /// opacity from 0.5 to 0 over 4 s, repeating forever. Each call replaces the window's
        /// NameScope with a fresh one, so the names scale and opacityflash can be registered again
        /// for the second element. Errors are swallowed.
        /// </summary>
        private void WaterDropFlash(System.Windows.FrameworkElement element)
        {
            try
            {
                TransformGroup group = new TransformGroup();
                ScaleTransform scaleTransform = new ScaleTransform();
                group.Children.Add(scaleTransform);
                // Replaces RenderTransform with a group holding only the new ScaleTransform,
                // discarding any transform the element had.
                element.RenderTransform = group;

                NameScope.SetNameScope(this, new NameScope());
                RegisterName("scale", scaleTransform);

                DoubleAnimation scaleXAnimation1 = new DoubleAnimation();
                scaleXAnimation1.From = 1;
                scaleXAnimation1.To = 4;
                scaleXAnimation1.Duration = new Duration(TimeSpan.FromMilliseconds(4000));
                DoubleAnimation scaleYAnimation1 = new DoubleAnimation();
                scaleYAnimation1.From = 1;
                scaleYAnimation1.To = 4;
                scaleYAnimation1.Duration = scaleXAnimation1.Duration;
                DoubleAnimation opacityAnimation1 = new DoubleAnimation();
                opacityAnimation1.From = 0.5;
                opacityAnimation1.To = 0;
                opacityAnimation1.Duration = scaleXAnimation1.Duration;

                RegisterName("opacityflash", element);
                Storyboard storyboard = new Storyboard();
                storyboard.RepeatBehavior = RepeatBehavior.Forever;
                storyboard.AutoReverse = false;
                storyboard.Children.Add(scaleXAnimation1);
                storyboard.Children.Add(scaleYAnimation1);

                storyboard.Children.Add(opacityAnimation1);

                Storyboard.SetTargetName(scaleXAnimation1, "scale");
                Storyboard.SetTargetName(scaleYAnimation1, "scale");
                Storyboard.SetTargetName(opacityAnimation1, "opacityflash");
                Storyboard.SetTargetProperty(opacityAnimation1, new PropertyPath(OpacityProperty));

                Storyboard.SetTargetProperty(scaleXAnimation1, new PropertyPath(ScaleTransform.ScaleXProperty));
                Storyboard.SetTargetProperty(scaleYAnimation1, new PropertyPath(ScaleTransform.ScaleYProperty));
                element.BeginStoryboard(storyboard);
            }
            catch
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Starts the dialog at _installPath, which holds the detected default until
            // Setup_Click copies the box value, rather than the last text typed.
            dlg.SelectedPath = _installPath;
            // 显示对话框并等待用户输入
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 用户选择了文件夹
                pathText.Text = dlg.SelectedPath;
                // Appends zijia when the chosen path does not end with it: E:\Apps becomes
                // E:\Apps\zijia, and E:\zijia stays as it is.
                if (!dlg.SelectedPath.EndsWith("zijia"))
                {
                    pathText.Text = Path.Combine(pathText.Text, "zijia");
                }
            }
        }

        /// <summary>
        /// Validates a candidate install path and sets errorText and startBt, checking the drive,
        /// the format, the free space and the agreement in that order. The drive test uses the
        /// first two characters, for example Q: from Q:\zijia. Text shorter than two characters
        /// throws there and that test is skipped. The DirectoryInfo constructor throws on an
        /// invalid path, which produces the format error.
        /// </summary>
        private void StartBtEnabledJust(string text)
        {
            try
            {
                if (!Directory.Exists(text.Substring(0, 2)))
                {
                    errorText.Text = "磁盘不存在！";
                    startBt.IsEnabled = false;
                    return;
                }
            }
            catch
            {

            }

            try
            {
                new DirectoryInfo(text);
            }
            catch
            {
                errorText.Text = "安装路径格式错误！";
                startBt.IsEnabled = false;
                return;
            }


            // This call is outside any try, so an exception from GetDiskFreeSpace propagates to
            // the calling event handler.
            if (HardwareVersion.GetDiskFreeSpace(text) < 500)
            {

                errorText.Text = "磁盘空间不足！";
                startBt.IsEnabled = false;

            }
            else if (userCheck.IsChecked != true)
            {
                // An unchecked agreement disables the button without touching errorText, so an
                // earlier message stays visible.
                startBt.IsEnabled = false;
            }
            else
            {
                errorText.Text = "";
                startBt.IsEnabled = true;
            }
        }

        private void PathText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = e.Source as TextBox;
            // Every edit of the path box reruns the full validation.
            StartBtEnabledJust(textbox.Text);

        }

        /// <summary>
        /// 安装钱选项流程处理
        /// </summary>
        /// <param name="step"></param>
        private void StepCheck(int step)
        {
            // Maps step numbers to panels: 1 shows the options, 2 shows progress and also
            // collapses moreGd, and 3 shows the finish panel. Any other value changes nothing.
            switch (step)
            {
                case 1:
                    {
                        setGd.Visibility = Visibility.Visible;
                        overGd.Visibility = Visibility.Hidden;
                        installGd.Visibility = Visibility.Hidden;
                    }
                    break;
                case 2:
                    {
                        installGd.Visibility = Visibility.Visible;
                        overGd.Visibility = Visibility.Hidden;
                        setGd.Visibility = Visibility.Hidden;
                        moreGd.Visibility = Visibility.Collapsed;
                    }
                    break;
                case 3:
                    {
                        overGd.Visibility = Visibility.Visible;
                        installGd.Visibility = Visibility.Hidden;
                        setGd.Visibility = Visibility.Hidden;
                    }
                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// 进度条进度增加10
        /// </summary>
        private void ProgressGoForward()
        {
            // Uses a fixed step of 10; the install flow calls it five times after extraction.
            ProgressGoForward(10);
        }


        /// <summary>
        /// Sets the bar to an absolute value, unlike ProgressGoForward(int), which adds to it. Both
        /// post through a pool thread, so they can be called from the install task.
        /// </summary>
        private void ProgressGoToForward(int value)
        {
            try
            {
                WaitCallback fun = (obj) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(App.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        progressBar.Value = value;
                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "安装包UI错误", "安装包程序", ErrorLevel.Warn);
            }
        }

        /// <summary>
        /// 进度条进度增加向前跳跃value
        /// </summary>
        /// <param name="value"></param>
        private void ProgressGoForward(int value)
        {
            try
            {
                WaitCallback fun = (obj) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(App.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // Adds to whatever value the bar holds when the post runs.
                        progressBar.Value += value;
                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "安装包UI错误", "安装包程序", ErrorLevel.Warn);
            }
        }


        private void Scrolltimer_Tick(object sender, EventArgs e)
        {
            // Completion is checked only from the third tick onward (index 2, at 4.5 s), so the
            // progress panel stays at least that long even after a fast install. Otherwise the
            // slides rotate: index 0 shows image 2, 1 shows image 3, 2 shows image 1, and the
            // cycle repeats.
            if (_scrollIndex >= 2)
            {
                if (_isInstallComplete)
                {
                    InstallOver();
                    return;
                }
            }

            switch (_scrollIndex % 3)
            {
                case 0:
                    {
                        installImg1.Visibility = Visibility.Hidden;
                        installImg2.Visibility = Visibility.Visible;
                        installImg3.Visibility = Visibility.Hidden;
                    }
                    break;
                case 1:
                    {
                        installImg1.Visibility = Visibility.Hidden;
                        installImg2.Visibility = Visibility.Hidden;
                        installImg3.Visibility = Visibility.Visible;
                    }
                    break;
                case 2:
                    {
                        installImg1.Visibility = Visibility.Visible;
                        installImg2.Visibility = Visibility.Hidden;
                        installImg3.Visibility = Visibility.Hidden;
                    }
                    break;
                default:
                    break;
            }
            _scrollIndex++;

        }

        #region 窗口的基本操作
        private void WindowClose()
        {
            // Environment.Exit after Close ends the process at once, including any running install
            // task or pending log post.
            Close();
            Environment.Exit(0);
        }

        private void ExpandRd_Checked(object sender, RoutedEventArgs e)
        {

            // Shows moreGd when expandRd is checked and collapses it otherwise; Setup_Click and
            // Window_Loaded also change expandRd in code.
            if (expandRd.IsChecked == true)
            {
                moreGd.Visibility = Visibility.Visible;
            }
            else
            {
                moreGd.Visibility = Visibility.Collapsed;
            }
        }

        private void UserAgree_Check(object sender, RoutedEventArgs e)
        {
            // Revalidates the current path, so the agreement state takes effect on the start
            // button immediately.
            StartBtEnabledJust(pathText.Text);
        }

        private void UserAgree_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenBrowser("https://agreement.fontapp.example/installAgreement");
        }

        public static void OpenBrowser(string url)
        {
            // Makes three launch attempts in turn: shell-opening the URL,
            // Register.OpenBrowserByRegistry, then iexplore.exe with the URL. Only the last
            // failure is logged, and a null or empty URL does nothing.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                }
                catch
                {
                    try
                    {
                        Register.OpenBrowserByRegistry(url);
                    }
                    catch
                    {
                        try
                        {
                            System.Diagnostics.Process.Start("iexplore.exe", url);
                        }
                        catch (Exception ex1)
                        {
                            LoggerHelper.WriteError("IE、注册表、默认都不行 " + ex1.ToString(), "打开外部浏览器错误", "主程序", ErrorLevel.Warn, "", url);

                        }
                    }

                }
            }
        }
        #endregion


        /// <summary>
        /// Reports the widest screen as width*height; for example, 1920x1080 and 2560x1440 give
        /// 2560*1440. A tie keeps the earlier screen, no screens give 0*0, and an exception gives
        /// an empty string.
        /// </summary>
        private static string GetScreenSize()
        {

            try
            {
                int maxScreenWidth = 0;
                int maxScreenHeight = 0;

                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    int tempWidth = System.Windows.Forms.Screen.AllScreens[i].Bounds.Size.Width;
                    int tempHeight = System.Windows.Forms.Screen.AllScreens[i].Bounds.Size.Height;
                    if (tempWidth > maxScreenWidth)
                    {
                        maxScreenWidth = tempWidth;
                        maxScreenHeight = tempHeight;
                    }
                }

                return maxScreenWidth + "*" + maxScreenHeight;
            }
            catch
            {
                return "";
            }
        }





        private void DeleteOldData()
        {
            // Removes version.txt under the appData\infos subfolder in roaming AppData when
            // present. Failures are logged and do not stop the install.
            try
            {
                var directory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

                if (Directory.Exists(directory))
                {
                    var dataFile = Path.Combine(directory, "字加", "appData", "infos", "version.txt");
                    if (File.Exists(dataFile))
                    {
                        File.Delete(dataFile);
                    }
                }

            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "删除文件错误", "安装程序", ErrorLevel.Error);
            }
        }

        private bool IsVcRedistInstalled()
        {
            return true;
        }

        /// <summary>
        /// 检测vc_redist运行库是否安装
        /// </summary>
        /// <param name="view">注册表RegistryView标志</param>
        /// <param name="subKey">注册表subKey</param>
        private bool CheckVcRuntime(RegistryView view, string subKey)
        {
            // Opens HKLM in the given 32- or 64-bit view. Returns true when Installed is DWORD 1
            // or string 1, or failing that, when Version is a non-empty string; for example,
            // Installed 0 with a Version string still returns true. A missing key or any exception
            // returns false, and the exception is logged.
            try
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                {
                    if (localKey == null)
                        return false;

                    using (RegistryKey runtimeKey = localKey.OpenSubKey(subKey))
                    {
                        if (runtimeKey == null)
                            return false;

                        // Installed 值可能是 DWORD(int) 或 String("1")，两种都处理
                        object installedValue = runtimeKey.GetValue("Installed");
                        if (installedValue != null)
                        {
                            if (installedValue is int && (int)installedValue == 1)
                                return true;
                            if (installedValue is string && (string)installedValue == "1")
                                return true;
                        }

                        // 备用：检查 Version 字符串是否存在
                        object version = runtimeKey.GetValue("Version");
                        if (version != null)
                        {
                            // A Version value that is not a string, such as a DWORD, makes verStr
                            // null and is not counted.
                            string verStr = version as string;
                            if (!string.IsNullOrEmpty(verStr))
                                return true;
                        }

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.i(null, " Error reading " + subKey + ": " + ex.Message);
                return false;
            }
        }


    }
}
