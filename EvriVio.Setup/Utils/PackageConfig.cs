/*
 * Merges string values into packageConfig.json in the install folder by reading it, setting keys
 * and writing the whole object back.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 安装目录中的安装包配置（JSON），卸载程序据此判断 Electron 版
    /// </summary>
    public static class PackageConfig
    {
        private const string ConfigFileName = "packageConfig.json";

        /// <summary>
        /// 写入各值，配置中已有的其它值保留
        /// </summary>
        public static void SetValues(Dictionary<string, string> values, string installPath)
        {
            var file = Path.Combine(installPath, ConfigFileName);
            // A missing file starts from an empty object. An existing file that is not valid JSON
            // makes Parse throw before anything is written.
            var config = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            foreach (var pair in values)
                config[pair.Key] = pair.Value;
            File.WriteAllText(file, config.ToString());
        }
    }
}
