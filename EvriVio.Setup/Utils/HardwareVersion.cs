/*
 * Reads hardware facts for the installer. CPU name, memory size and product UUID come from WMI
 * through one helper that turns any failure into an empty string. Disk totals come from DriveInfo
 * and are not guarded.
 */
using System.IO;
using System.Linq;
using System.Management;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 电脑硬件信息
    /// </summary>
    public static class HardwareVersion
    {
        public static string GetCpu()
        {
            return QueryWmi("Win32_Processor", "Name");
        }

        public static string GetTotalPhysicalMemory()
        {
            return QueryWmi("Win32_ComputerSystem", "TotalPhysicalMemory");
        }

        public static string GetUUID()
        {
            return QueryWmi("Win32_ComputerSystemProduct", "UUID");
        }

        /// <summary>
        /// 所有本地磁盘的总大小（字节）
        /// </summary>
        public static long GetDiskSize()
        {
            // Only fixed drives that are ready are summed, so removable or unready drives add
            // nothing; with no matching drive, Sum gives 0.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Sum(d => d.TotalSize);
        }

        /// <summary>
        /// 路径所在磁盘的可用空间（MB）
        /// </summary>
        public static long GetDiskFreeSpace(string path)
        {
            // Integer division floors at each step, so 5368709119 bytes / 1024 / 1024 gives 5119
            // MB. Unlike the WMI getters, errors here are thrown.
            return new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace / 1024 / 1024;
        }

        /// <summary>
        /// WMI 查询第一条结果的属性，失败时返回空字符串
        /// </summary>
        private static string QueryWmi(string className, string property)
        {
            try
            {
                // Returns the property from the first row only. A null value and an empty result
                // set both yield an empty string.
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
                    foreach (ManagementObject item in searcher.Get())
                        return item[property]?.ToString() ?? "";
            }
            catch { }
            return "";
        }
    }
}
