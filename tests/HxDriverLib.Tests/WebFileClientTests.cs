/*
 * Checks WebFileClient.DownloadFile against a local HttpListener. Served files must land on disk
 * with their content, and a 404 must raise WebException. A call made from a thread whose
 * synchronization context never runs posted work must still finish.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalvaVio.Automation.Library.HxDriverLib.Files;
using Xunit;

namespace HxDriverLib.Tests
{
    public class WebFileClientTests
    {
        /// <summary>
        /// Like a blocked UI thread, runs nothing that is posted to it.
        /// </summary>
        private class HeldContext : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks are dropped. A download that resumed on the captured context would
            /// therefore never complete.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        [Fact]
        public void DownloadsServedFilesAndThrowsOnNotFound()
        {
            string dir = Directory.CreateTempSubdirectory("hxdriverlib").FullName;
            // Borrows the free-port helper from the Modbus tests.
            string url = $"http://127.0.0.1:{ModbusDevice.FreePort()}/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Serves the files below by name and answers anything else with 404.
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    byte[] body = Encoding.UTF8.GetBytes(name == "one.txt" ? "first file" : name == "two.csv" ? "a,b\n1,2\n" : "not found");
                    // Only missing.txt gets 404. Any other unknown name would get 200 with the
                    // "not found" body.
                    context.Response.StatusCode = name == "missing.txt" ? 404 : 200;
                    // Stop in the finally block ends the listener and with it this loop.
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            try
            {
                WebFileClient.DownloadFile(url + "one.txt", Path.Combine(dir, "one.txt"));
                WebFileClient.DownloadFile(url + "two.csv", Path.Combine(dir, "two.csv"));
                Assert.Throws<WebException>(() => WebFileClient.DownloadFile(url + "missing.txt", Path.Combine(dir, "missing.txt")));

                Assert.Equal("first file", File.ReadAllText(Path.Combine(dir, "one.txt")));
                Assert.Equal("a,b\n1,2\n", File.ReadAllText(Path.Combine(dir, "two.csv")));

                // The thread is a background thread so a hung download cannot keep the test
                // process alive. The 10 second Join turns a deadlock into a failed assertion
                // instead of a hang.
                Thread caller = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new HeldContext());
                    WebFileClient.DownloadFile(url + "one.txt", Path.Combine(dir, "again.txt"));
                }) { IsBackground = true };
                caller.Start();
                Assert.True(caller.Join(10000));
                Assert.Equal("first file", File.ReadAllText(Path.Combine(dir, "again.txt")));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
