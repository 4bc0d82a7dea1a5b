/*
 * Downloads a URL to a file with WebClient, overwriting any file at path and throwing on network
 * or write errors.
 */
using System.Net;

namespace EvriVio.Setup.Utils
{
    public static class HttpUtils
    {
        /// <summary>
        /// 下载文件到 path，失败时抛出异常
        /// </summary>
        public static void HttpDownloadFile(string url, string path)
        {
            using (var client = new WebClient())
                client.DownloadFile(url, path);
        }
    }
}
