/*
 * Tests the setup's and uninstaller's HTTP calls by pointing them at an HttpListener bound to the
 * ServiceHost setting. Each test inspects the single request the call sends. ServeOnce runs the
 * call on a worker task, answers its first request with a chosen status and body, and then waits
 * for the call to finish, so any exception from the call surfaces in the test. The report tests
 * assert on the request path and JSON fields. The download test checks that an error status throws
 * and that a good response writes the file.
 */
using EvriVio.Setup.Utils;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using SetupProxy = EvriVio.Setup.Service.Proxy;
using UninstallProxy = EvriVio.Uninstall.Service.Proxy;

namespace EvriVio.Tests
{
    /// <summary>
    /// The programs' service calls, against a listener at the ServiceHost of App.config.
    /// </summary>
    public class ServiceTests
    {
        private static readonly string ServiceHost = ConfigurationManager.AppSettings["ServiceHost"];

        /// <summary>
        /// Runs call, answers its one request with status and response, and returns the request's path and body.
        /// </summary>
        private static string ServeOnce(Action call, int status = 200, string response = "")
        {
            var listener = new HttpListener();
            // HttpListener prefixes must end with a slash; the address must match the host the
            // programs call.
            listener.Prefixes.Add(ServiceHost + "/");
            listener.Start();
            try
            {
                // The call runs on a worker task so that this thread is free to serve the request
                // it sends.
                var client = Task.Run(call);
                var request = listener.GetContextAsync();
                // Waiting on both tasks means a call that fails before sending a request rethrows
                // its exception here, instead of the test hanging on GetContextAsync.
                Task.WaitAny(request, client);
                if (!request.IsCompleted)
                    client.GetAwaiter().GetResult();
                var context = request.Result;
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                // Status and body are set before Close, which sends the response and unblocks the
                // waiting client.
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(response);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // Waiting for the call after responding rethrows any exception it raised, such as
                // the WebException that a 404 produces.
                client.GetAwaiter().GetResult();
                // The result is the path, a space, then the body, so tests can check the endpoint
                // with StartsWith.
                return context.Request.Url.AbsolutePath + " " + body;
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void InstallLogPostsTheReport()
        {
            var request = ServeOnce(() => SetupProxy.InstallLog(11, extend_info: "{\"cpu\":\"x\"}"));

            Assert.StartsWith("/log/install ", request);
            Assert.Contains("\"type\":11", request);
            // extend_info is sent as a JSON string, so its inner quotes arrive escaped.
            Assert.Contains("\"extend_info\":\"{\\\"cpu\\\":\\\"x\\\"}\"", request);
        }

        [Fact]
        public void ServiceUrlIsTheServicesAnswer()
        {
            string urls = null;
            ServeOnce(() => urls = SetupProxy.GetServiceURL(), response: "{\"ZijiaHTML\":\"page\"}");

            Assert.Equal("{\"ZijiaHTML\":\"page\"}", urls);
        }

        [Fact]
        public void DownloadFailsOnAnErrorAndWritesTheFile()
        {
            var path = Path.GetTempFileName();
            var url = ServiceHost + "/package_ia32.7z";

            // A 404 must make HttpDownloadFile throw; the next call to the same path checks that a
            // successful download writes the body into the file.
            Assert.Throws<WebException>(() => ServeOnce(() => HttpUtils.HttpDownloadFile(url, path), 404));
            ServeOnce(() => HttpUtils.HttpDownloadFile(url, path), response: "7z");

            Assert.Equal("7z", File.ReadAllText(path));
        }

        [Fact]
        public void UninstallReportCarriesTheChannelOfThePackageConfig()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            // The two SetValues calls write to packageConfig.json in the test folder; the later
            // report carrying channel abc shows the second call keeps the first key.
            PackageConfig.SetValues(new Dictionary<string, string> { { "channel", "abc" } }, folder);
            PackageConfig.SetValues(new Dictionary<string, string> { { "version", "2" } }, folder);
            try
            {
                // With a version set in the file, the uninstaller treats the install as the
                // Electron one.
                Assert.True(EvriVio.Uninstall.Utils.PackageConfig.IsElectronSoftware());
                // GetValue runs before the report is sent, and the report must then carry the
                // channel from the file.
                UninstallProxy.GetValue();
                var request = ServeOnce(UninstallProxy.UninstallLog);

                Assert.StartsWith("/log/install ", request);
                Assert.Contains("\"type\":7", request);
                Assert.Contains("\"channel\":\"abc\"", request);
            }
            finally
            {
                File.Delete(Path.Combine(folder, "packageConfig.json"));
            }
            // Once the file is deleted the same check returns false, so IsElectronSoftware depends
            // on the file being present when it is called.
            Assert.False(EvriVio.Uninstall.Utils.PackageConfig.IsElectronSoftware());
        }
    }
}
