/*
 * Reads packageConfig.json beside the uninstaller; the file's presence alone marks an Electron
 * installation. Also checks whether EvriVio.FontWeb.exe is present. Both paths are built from the
 * application base directory, which is the install folder.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 安装目录（即卸载程序所在目录）中的安装包配置
    /// </summary>
    public static class PackageConfig
    {
        /// <summary>
        /// 安装程序 PackageConfig.SetValues 写入的配置文件，只有 Electron 版有
        /// </summary>
        private const string ConfigFileName = "packageConfig.json";

        /// <summary>
        /// Recomputed on every access from the folder the uninstaller runs from.
        /// </summary>
        private static string ConfigFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);

        public static bool IsElectronSoftware()
        {
            return File.Exists(ConfigFile);
        }

        /// <summary>
        /// 旧版字加主程序，安装程序为它在 HKEY_CLASSES_ROOT 下注册了协议
        /// </summary>
        public static bool HasEvriVioProgram()
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.FontWeb.exe"));
        }

        /// <summary>
        /// 读取配置中的值，没有时返回空字符串
        /// </summary>
        public static string GetValue(string key)
        {
            // A missing file gives an empty string instead of an exception.
            if (!IsElectronSoftware())
                return "";
            // A missing key or null token gives an empty string, while invalid JSON throws. The
            // file is read again on every call.
            return JObject.Parse(File.ReadAllText(ConfigFile))[key]?.ToString() ?? "";
        }
    }
}
