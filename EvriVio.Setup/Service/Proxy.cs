/*
 * Talks to the service over HTTP with WebClient: InstallLog posts a JSON body of the event type,
 * the optional extra info and the machine GUID, and GetServiceURL returns the raw response text.
 * The host comes from appSettings, with a built-in fallback. Network and HTTP errors are not
 * caught here, so they reach the caller.
 */
using EvriVio.Setup.Utils;
using Newtonsoft.Json;
using System.Configuration;
using System.Net;
using System.Text;

namespace EvriVio.Setup.Service
{
    /// <summary>
    /// 与字加服务端通信，失败时抛出异常
    /// </summary>
    public static class Proxy
    {
        /// <summary>
        /// 服务地址：appSettings 中的 ServiceHost，没有时为字加服务
        /// </summary>
        private static string ServiceHost => ConfigurationManager.AppSettings["ServiceHost"] ?? "https://api.fontapp.example";

        /// <summary>
        /// 上报安装日志
        /// </summary>
        public static void InstallLog(int type, string extend_info = null)
        {
            // The anonymous type's property names become the JSON keys type, extend_info and guid.
            // A null extend_info is serialized as null, and a failed GUID read sends an empty
            // string.
            var body = JsonConvert.SerializeObject(new { type, extend_info, guid = Register.GetWindowsMachineGuid() });
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString(ServiceHost + "/log/install", body);
            }
        }

        /// <summary>
        /// 返回服务端下发的地址（JSON）
        /// </summary>
        public static string GetServiceURL()
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(ServiceHost + "/service/url");
        }
    }
}
