/*
 * Runs the uninstall from a window. The Uninstall button disables both buttons, runs Uninstall on
 * a worker thread, then becomes a Done button that closes the window. Uninstall reports to the
 * service, removes shortcuts and registry entries, and deletes everything in its own folder except
 * the running exe. OnClosed then starts a delayed cmd that removes the folder once this process
 * has exited. _isUninstalled ties the button's two roles together and gates that final deletion.
 */
using EvriVio.Uninstall.Service;
using EvriVio.Uninstall.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace EvriVio.Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only after Uninstall has finished. When true, the button closes the window and
        /// OnClosed deletes the folder.
        /// </summary>
        private bool _isUninstalled = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.ActiveWindow = this;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            if (_isUninstalled)
            {
                Close();
                return;
            }
            // Disabling both buttons stops a second click, or closing the window, while the work
            // is still running.
            uninstallButton.IsEnabled = false;
            closeButton.IsEnabled = false;
            textBlock.Text = "正在卸载字加……";
            // Runs off the UI thread so the window keeps repainting. The await resumes on the UI
            // thread, which is needed to update the controls below.
            await Task.Run(() => Uninstall());
            _isUninstalled = true;
            textBlock.Text = "字加已卸载完成。";
            uninstallButton.Content = "完成";
            uninstallButton.IsEnabled = true;
            closeButton.IsEnabled = true;
        }

        /// <summary>
        /// 删除安装程序装下的快捷方式、注册表项和文件
        /// </summary>
        private void Uninstall()
        {
            try
            {
                // A failed report is logged as a warning and does not stop the uninstall.
                Proxy.UninstallLog();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "卸载上报错误", "卸载程序", ErrorLevel.Warn, "", "");
            }

            ShortcutLnk.DeleteShortcutOnDesktop("字加.lnk");
            ShortcutLnk.DeleteShortcutOnStartMenu("字加.lnk");

            Register.RemoveSoftwareInstallerFromSystem();
            Register.RemoveFromBootup();
            if (App.HasEvriVioProgram)
                Register.RemoveProcessFromClassRoot();

            // 卸载程序自身和目录在退出后删除
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The running exe cannot be deleted while it runs, so it is skipped and left to
            // OnClosed.
            var self = Assembly.GetExecutingAssembly().Location;
            foreach (var path in Directory.GetFileSystemEntries(folder))
            {
                try
                {
                    // Each entry has its own try, so one locked file is logged and the remaining
                    // entries are still deleted.
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                    else if (!string.Equals(path, self, StringComparison.OrdinalIgnoreCase))
                        File.Delete(path);
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "删除文件错误", "卸载程序", ErrorLevel.Warn, "", path);
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Nothing is deleted when the window closes without an uninstall.
            if (!_isUninstalled)
                return;
            // 等卸载程序退出后删除它和安装目录
            var folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // choice with default Y and a 3-second timeout acts as a sleep, giving this process
            // time to exit before rd removes the folder recursively. The working directory is the
            // temp folder, so cmd itself does not hold the install folder open.
            Process.Start(new ProcessStartInfo("cmd.exe", "/c choice /C Y /N /D Y /T 3 & rd /s /q \"" + folder + "\"")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            });
        }
    }
}
