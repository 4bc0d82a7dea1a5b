/*
 * Does the registry work for setup. It reads the installed .NET Framework level and the machine
 * GUID, writes the uninstall entry, autostart value and URL protocol under fixed key names, and
 * opens a URL with the default browser's command. The writes go to HKEY_LOCAL_MACHINE and
 * HKEY_CLASSES_ROOT, so they throw without sufficient rights. IsSoftwareInstalled reads back the
 * InstallLocation that RegisterSoftwareInstallerToSystem writes.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 注册表读写。卸载程序的 Register 用相同的键名删除这里写入的项
    /// </summary>
    public static class Register
    {
        private const string SoftwareName = "字加";
        /// <summary>
        /// The subkey is named after the display name, and the uninstaller deletes this same path.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SoftwareName;
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string ProtocolName = "zijia";

        /// <summary>
        /// .NET Framework 4 的 Release 值与版本，从高到低
        /// </summary>
        private static readonly (int Release, string Version)[] DotNetReleases =
        {
            (533320, "4.8.1"), (528040, "4.8"), (461808, "4.7.2"), (461308, "4.7.1"), (460798, "4.7"),
            (394802, "4.6.2"), (394254, "4.6.1"), (393295, "4.6"), (379893, "4.5.2"), (378675, "4.5.1"), (378389, "4.5")
        };

        /// <summary>
        /// 已安装的 .NET Framework 4.5 及以上版本，没有时返回含“detected”的文字
        /// </summary>
        public static string Get45PlusFromRegistry()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing key, or a Release value that is not a DWORD, skips the loop. For
                // example, Release 461814 is below 533320 and 528040 but reaches 461808, giving
                // "4.7.2". A value below 378389 matches nothing.
                if (key?.GetValue("Release") is int release)
                    foreach (var item in DotNetReleases)
                        if (release >= item.Release)
                            return item.Version;
            }
            return "No 4.5 or later version detected";
        }

        public static string GetWindowsMachineGuid()
        {
            try
            {
                // The 64-bit view reads the machine-wide value even from a 32-bit process. A
                // missing key, a missing value or any exception gives an empty string.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    return key?.GetValue("MachineGuid") as string ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 写入 Windows 的卸载项
        /// </summary>
        public static void RegisterSoftwareInstallerToSystem(string installPath)
        {
            // CreateSubKey opens the key if it already exists, so running setup again overwrites
            // these four values in place.
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", SoftwareName);
                key.SetValue("InstallLocation", installPath);
                // The uninstall command and the icon assume that Uninstall.exe and
                // EvriVio.Update.exe sit directly in installPath.
                key.SetValue("UninstallString", Path.Combine(installPath, "Uninstall.exe"));
                key.SetValue("DisplayIcon", Path.Combine(installPath, "EvriVio.Update.exe"));
            }
        }

        /// <summary>
        /// 已安装时返回安装路径，否则返回 null
        /// </summary>
        public static string IsSoftwareInstalled()
        {
            // Returns null when the key or value is absent or when the value is not a string.
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey))
                return key?.GetValue("InstallLocation") as string;
        }

        public static void RegisterToBootup(string exePath)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RunKey))
                key.SetValue(SoftwareName, "\"" + exePath + "\"");
        }

        /// <summary>
        /// 注册 URL 协议，打开链接时启动 exePath
        /// </summary>
        public static void RegisterProcessToClassRoot(string exePath)
        {
            using (var key = Registry.ClassesRoot.CreateSubKey(ProtocolName))
            {
                // The empty "URL Protocol" value marks the key as a URL scheme. The command passes
                // the clicked link in quotes as %1.
                key.SetValue("", "URL:" + SoftwareName);
                key.SetValue("URL Protocol", "");
                using (var command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", "\"" + exePath + "\" \"%1\"");
            }
        }

        /// <summary>
        /// 用注册表中 http 协议的打开命令（默认浏览器）打开 url
        /// </summary>
        public static void OpenBrowserByRegistry(string url)
        {
            using (var key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
            {
                var command = ((string)key.GetValue("")).Trim();
                // For "C:\B\b.exe" -url "%1" the quoted branch takes the text between the first
                // two quotes, C:\B\b.exe. For C:\B\b.exe %1 the first space-separated token is
                // taken.
                var browser = command.StartsWith("\"") ? command.Substring(1, command.IndexOf('"', 1) - 1) : command.Split(' ')[0];
                // The url is passed as the whole argument string; the registry's own %1 template
                // is not used.
                Process.Start(browser, url);
            }
        }
    }
}
