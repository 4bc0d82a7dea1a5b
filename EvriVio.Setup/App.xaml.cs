using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace EvriVio.Setup
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public const int SW_RESTORE = 9;                 //还原窗体

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// 当前处理活动窗体。用于管理弹出消息提示
        /// </summary>
        public static Window ActiveWindow { get; set; }

        /// <summary>
        /// 服务端返回的下载地址
        /// </summary>
        public class ServiceURL
        {
            public string Win32ZipUrl { get; set; }
            public string ZijiaHTML { get; set; }
        }

        private static ServiceURL downLoadURLs = new ServiceURL();
        /// <summary>
        /// 服务端下发的地址，未取到时各地址为空
        /// </summary>
        public static ServiceURL DownLoadURLs { get => downLoadURLs; set => downLoadURLs = value ?? new ServiceURL(); }

        /// <summary>
        /// 安装包带的是 EvriVio.7z（Electron 版）还是 EvriVio.zip
        /// </summary>
#if ELECTRON
        public static bool IsElectronVersion => true;
#else
        public static bool IsElectronVersion => false;
#endif

        /// <summary>
        /// 渠道：安装程序文件名中最后一个“_”之后的部分，如 EvriVioSetup_abc.exe 为 abc
        /// </summary>
        public static string SourceType
        {
            get
            {
                var name = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                var index = name.LastIndexOf('_');
                return index < 0 ? "" : name.Substring(index + 1);
            }
        }

        /// <summary>
        /// 处理未知程序集：从嵌入的 EvriVio.Setup.&lt;名称&gt;.dll 加载。
        /// 已加载过的直接返回，以免同一程序集因引用的版本不同而加载两份
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
                return loaded;
            string resourceName = "EvriVio.Setup." + name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        public static void HandleRunningInstance(Process instance)
        {
            string titleName = "字加";
            if (instance.ProcessName.Contains("Update"))
            {
                titleName = "字加更新";
            }
            int code = 2;
            IntPtr hWnd = IntPtr.Zero;
            // Code 2 means a window with the title was found but belongs to another process. The
            // search restarts from that window's handle and loops until it hits the matching
            // process (1) or runs out of windows (0).
            while (code == 2)
                code = FindWindow(titleName, instance, ref hWnd);

            if (code == 1)
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
            }
            else
                Console.WriteLine(code);
        }

        static int FindWindow(string titleName, Process instance, ref IntPtr hWnd)
        {
            //查找窗口是否打开
            IntPtr hwnd = FindWindowEx(IntPtr.Zero, hWnd, null, titleName);
            if (hwnd == IntPtr.Zero)
                return 0;
            int ID = -1;
            GetWindowThreadProcessId(hwnd, out ID);
            hWnd = hwnd;
            return ID == instance.Id ? 1 : 2; // 1：要激活的窗口已打开，且是我的字加；2：已打开，但不是我的字加
        }
    }
}
