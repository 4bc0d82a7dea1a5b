/*
 * Deletes what setup's Register wrote: the uninstall entry, the Run value and the URL protocol.
 * Also reads the machine GUID for the uninstall report. Every deletion passes false for the
 * throw-on-missing flag, so running uninstall twice, or after a partial setup, does not fail on
 * absent keys.
 */
using Microsoft.Win32;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 删除安装程序写入的注册表项，键名与安装程序的 Register 相同
    /// </summary>
    public static class Register
    {
        private const string SoftwareName = "字加";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SoftwareName;
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string ProtocolName = "zijia";

        public static void RemoveSoftwareInstallerFromSystem()
        {
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
        }

        public static void RemoveFromBootup()
        {
            // The key is opened writable because DeleteValue needs write access. A missing Run key
            // is skipped by the ?. operator.
            using (var key = Registry.LocalMachine.OpenSubKey(RunKey, true))
                key?.DeleteValue(SoftwareName, false);
        }

        public static void RemoveProcessFromClassRoot()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(ProtocolName, false);
        }

        public static string GetWindowsMachineGuid()
        {
            try
            {
                // Any failure gives an empty GUID, which the report then sends as it is.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    return key?.GetValue("MachineGuid") as string ?? "";
            }
            catch
            {
                return "";
            }
        }
    }
}
