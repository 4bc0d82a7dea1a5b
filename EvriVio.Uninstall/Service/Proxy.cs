/*
 * Sends the uninstall event to the endpoint setup uses, as JSON with a fixed type, the package
 * channel and the machine GUID. GetValue must run before UninstallLog; otherwise channel and guid
 * go out as empty strings.
 */
using EvriVio.Uninstall.Utils;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace EvriVio.Uninstall.Service
{
    /// <summary>
    /// 卸载上报，与安装程序的 Proxy.InstallLog 使用同一日志服务
    /// </summary>
    public static class Proxy
    {
        private const int UninstallType = 7;
        /// <summary>
        /// Filled by GetValue. It stays empty when the config file is missing or has no channel
        /// key.
        /// </summary>
        private static string channel = "";
        private static string machineGuid = "";

        /// <summary>
        /// 服务地址：appSettings 中的 ServiceHost，没有时为字加服务
        /// </summary>
        private static string ServiceHost => ConfigurationManager.AppSettings["ServiceHost"] ?? "https://api.fontapp.example";

        /// <summary>
        /// 初始化上报所带的渠道和机器码
        /// </summary>
        public static void GetValue()
        {
            channel = PackageConfig.GetValue("channel");
            machineGuid = Register.GetWindowsMachineGuid();
        }

        /// <summary>
        /// 上报卸载，失败时抛出异常
        /// </summary>
        public static void UninstallLog()
        {
            // The JSON keys are type, channel and guid; unlike setup's body, there is no
            // extend_info.
            var body = JsonConvert.SerializeObject(new { type = UninstallType, channel, guid = machineGuid });
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Network and HTTP failures surface as a WebException, which the caller catches.
                client.UploadString(ServiceHost + "/log/install", body);
            }
        }
    }
}
