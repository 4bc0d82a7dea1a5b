/*
 * Runs the uninstaller's startup checks and holds shared helpers for other code.
 * Application_Startup first stops if another copy of itself is running. It then finds running
 * Update, Client and 字加 processes, asks through SelfMessageBox whether to end them, and kills them
 * if the user agrees. Finally it either hands over to uninst.exe in its own folder or goes on to
 * Proxy.GetValue. Libraries embedded as resources are loaded by an AssemblyResolve handler, and
 * HandleRunningInstance brings a process's window to the front by walking top-level windows with a
 * matching title.
 */
using EvriVio.Uninstall.Service;
using EvriVio.Uninstall.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace EvriVio.Uninstall
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set at the start of Application_Startup from PackageConfig, and exposed as static
        /// properties so other code can read them later.
        /// </summary>
        private static bool hasElectronProgram = false;
        public static bool HasElectronProgram { get => hasElectronProgram; set => hasElectronProgram = value; }

        private static bool hasEvriVioProgram = false;
        public static bool HasEvriVioProgram { get => hasEvriVioProgram; set => hasEvriVioProgram = value; }
        /// <summary>
        /// Win32 show-window command that restores a minimized or maximized window to its normal
        /// size and position; ShowWindowAsync uses it in HandleRunningInstance.
        /// </summary>
        public const int SW_RESTORE = 9;                 //还原窗体

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        public App()
        {
            // The handler is attached while the Application object is built, before Startup fires,
            // so code reached from Application_Startup can already load libraries that exist only
            // as embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// 当前处理活动窗体。用于管理弹出消息提示
        /// </summary>
        public static Window ActiveWindow { get; set; }
        /// <summary>
        /// 处理未知程序集
        /// 如果程序集在当前exe程序集中找不到，就会调用这个方法查找，所以以这种方式，可以调用其它其它dll的内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Embedded libraries are looked up as "EvriVio.Uninstall.<simple name>.dll". The
            // version and culture of the request are dropped. A missing resource returns null, and
            // the runtime then reports the load failure.
            string resourceName = "EvriVio.Uninstall." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                // The resource is read into memory and loaded from the byte array, so no dll file
                // has to exist next to the exe.
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// 全局异常捕获处理
        /// </summary>
        /// <param name="sender">异常捕获对象</param>
        /// <param name="e">异常捕获参数</param>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            WaitCallback callback = (a) =>
            {
                try
                {
                    LoggerHelper.WriteError(e.Exception.Message + "\r\n" + e.Exception.ToString() + "\r\n" + e.Exception.Source + "\r\n", "程序崩溃", "卸载程序", ErrorLevel.Error, "", "");
                }
                catch { }
            };
            // The log write is queued to the thread pool so the error box does not wait on it; a
            // failure while logging is swallowed inside the callback.
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            SelfMessageBox.Show("程序运行出错！");
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.Shutdown();
            // The exception is marked handled, then the process ends with exit code 0.
            e.Handled = true;
            System.Environment.Exit(0);
        }

        public static void HandleRunningInstance(Process instance)
        {
            // Window title to search for; a process whose name contains "Update" is matched
            // against the updater's title instead.
            string titleName = "字加";
            if (instance.ProcessName.Contains("Update"))
            {
                titleName = "字加更新";
            }
            int code = 2;
            IntPtr hWnd = IntPtr.Zero;
            // Result 2 means the found window belongs to another process; hWnd then holds that
            // window, and the next search starts after it. For example, if the first two matches
            // belong to other processes and the third to instance, the loop runs three times and
            // ends with 1; if none match, FindWindowEx finally returns zero and the loop ends with
            // 0.
            while (code == 2)
                code = FindWindow(titleName, instance, ref hWnd);

            if (code == 1)
            {
                // Restore first so a minimized window becomes visible, then bring it to the
                // foreground.
                ShowWindowAsync(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
            }
            else
                Console.WriteLine(code);
        }

        /// <summary>
        /// Returns 0 when no further window with the title exists, 1 when the next one belongs to
        /// instance, and 2 when it belongs to another process. In both non-zero cases hWnd is
        /// updated, so the caller can use it or continue the search after it.
        /// </summary>
        static int FindWindow(string titleName, Process instance, ref IntPtr hWnd)
        {
            //查找窗口是否打开
            IntPtr hwnd = FindWindowEx(IntPtr.Zero, hWnd, null, titleName);
            if (hwnd == IntPtr.Zero)
                return 0;
            else
            {
                int ID = -1;
                GetWindowThreadProcessId(hwnd, out ID);
                if (ID == instance.Id)
                {
                    hWnd = hwnd;
                    return 1; //要激活的窗口已打开，且是我的字加
                }
                else
                {
                    hWnd = hwnd;
                    return 2; // 要激活的窗口已打开，但不是我的字加
                }
            }
        }

        /// <summary>
        /// 返回字加正在运行中的所有进程。
        /// </summary>
        /// <returns></returns>
        private List<Process> GetZiJiaAllProcess()
        {
            // Result order is updater processes first, then EvriVio.Client, then 字加; an empty list
            // means none of the three is running.
            List<Process> processesRunning = Process.GetProcessesByName("EvriVio.Update").ToList();
            List<Process> processesOld = Process.GetProcessesByName("EvriVio.Client").ToList();
            List<Process> processesOld2 = Process.GetProcessesByName("字加").ToList();
            processesOld.ForEach(o =>
            {
                processesRunning.Add(o);
            });
            processesOld2.ForEach(o =>
            {
                processesRunning.Add(o);
            });
            return processesRunning;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            HasElectronProgram = PackageConfig.IsElectronSoftware();
            HasEvriVioProgram = PackageConfig.HasEvriVioProgram();

            //Check whether the app has already been lauched earlier if yes then exit current instance.
            List<Process> runningProcesses = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase)).ToList();

            // The lookup uses this executable's own file name, so the current process is always
            // among the results; a count of two or more therefore means another copy is already
            // running.
            if (runningProcesses.Count >= 2)
            {
                SelfMessageBox.Show("已经有一个卸载程序正在运行！");
                Environment.Exit(0);
                return;
            }
            else
            {
                #region 退出正在运行的程序
                List<Process> processesRunning = GetZiJiaAllProcess();
                if (processesRunning.Count > 0)
                {
                    ShutdownMode sdmode = this.ShutdownMode;
                    // The dialog below is the first window, and explicit shutdown keeps closing it
                    // from ending the application; the saved mode is put back after the processes
                    // are killed.
                    App.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                    LoggerHelper.i(null, "1");
                    var result = SelfMessageBox.Show("检测到字加正在运行，点击“继续”将退出字加", SelfMessageBox.MessageBoxType.YesAndNo, "取消", "继续");
                    LoggerHelper.i(null, "2 result=" + result);
                    // True only when the dialog closed with DialogResult true; cancelling or
                    // closing it gives false, and the program exits.
                    if (result == true)
                    {
                        // 退出
                        foreach (var item in processesRunning)
                        {
                            // Each process gets up to one second to exit; a failure on one, such
                            // as a process that already ended, is ignored so the rest are still
                            // killed.
                            try
                            {
                                LoggerHelper.i(null, "kill:" + item.ProcessName);
                                item.Kill();
                                item.WaitForExit(1000 * 1);
                            }
                            catch { }
                        }
                        // One more second of waiting before the processes are listed again; any
                        // survivor ends the uninstall with a message.
                        System.Threading.Thread.Sleep(1000);
                        LoggerHelper.i(null, "3");
                        App.Current.ShutdownMode = sdmode;
                        var processesRunning2 = GetZiJiaAllProcess();
                        if (processesRunning2.Count > 0)
                        {
                            LoggerHelper.i(null, "4");
                            SelfMessageBox.Show("仍有字加进程未能关闭，请打开任务管理器，手动结束字加进程后再试。");
                            Environment.Exit(0);
                            return;
                        }
                        LoggerHelper.i(null, "5");
                    }
                    else
                    {
                        LoggerHelper.i(null, "6");
                        Environment.Exit(0);
                        return;
                    }
                }

                #endregion

                LoggerHelper.i(null, "7");
                // 如果不在软件路径根目录运行
                string[] paths = System.AppDomain.CurrentDomain.BaseDirectory.Trim('\\').Split('\\');
                // Checks the last folder of the base directory. For "C:\Program Files\字加\" the
                // last part is "字加", so the code continues in place. For "C:\Temp\" with an
                // uninst.exe there, that exe is started and this process exits. Without uninst.exe
                // the code also continues in place.
                if (!paths[paths.Length - 1].Contains("字加") &&
                    File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uninst.exe")))
                {
                    // 转移到新路径下运行（提权）
                    Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uninst.exe"));
                    // Exits right after starting uninst.exe so only the new process goes on.
                    Environment.Exit(0);
                    return;
                }
                else
                {
                    // 在软件路径根目录下运行
                    LoggerHelper.i(null, "8");
                    // 这个类中有初始化方法
                    Proxy.GetValue();
                    LoggerHelper.i(null, "9");
                    // The numbered log entries trace how far startup got, and these two record the
                    // window state at that point.
                    LoggerHelper.i(null, "10 - Application.Current.MainWindow is " + (Application.Current.MainWindow == null ? "null" : "not null"));
                    LoggerHelper.i(null, "11 - Application.Current.Windows.Count = " + Application.Current.Windows.Count);
                    LoggerHelper.i(null, "9");
                }
            }
        }
    }
}
