using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LorvoTia.Core.Helpers;
using LorvoTia.helpers;
using Xunit;

namespace LorvoTia.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public async Task UpdateCheckAndDownloadGoToTheUpdateUrl()
        {
            // Binding port 0 picks a free port, which is released so HttpListener can take it.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string server = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            byte[] setup = Encoding.ASCII.GetBytes("new setup");
            NameValueCollection query = null;
            // Exactly two requests are answered, the check and then the download.
            Task serve = Task.Run(async () =>
            {
                // the check, then the download
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    byte[] answer = setup;
                    if (context.Request.Url.AbsolutePath == "/check")
                    {
                        query = context.Request.QueryString;
                        // The reply's Uri points back to this server, so the download comes here
                        // too.
                        answer = Encoding.UTF8.GetBytes("{\"Version\":\"9.9.9\",\"Uri\":\"" + server + "setup.exe\"}");
                    }
                    await context.Response.OutputStream.WriteAsync(answer);
                    context.Response.Close();
                }
            });
            string oldUrl = AppSettings.UpdateURL;
            AppSettings.SetSetting("UpdateURL", server + "check");
            // This is where StartDownload is expected to write, built from PatchID and
            // MainExeVersion.
            string downloadPath = Path.GetTempPath() + AppSettings.PatchID + Globals.MainExeVersion + ".exe";
            try
            {
                Assert.True(await Updater.Instance.IsUpdateAvailableCheckAsync());

                Assert.True(Updater.Instance.IsUpdateAvailable);
                Assert.Equal(AppSettings.PatchID, query["program"]);
                // A null version must be sent as an empty parameter.
                Assert.Equal(Globals.MainExeVersion ?? "", query["program_version"]);

                await Updater.Instance.StartDownload();
                // Awaiting this makes any server error fail the test.
                await serve;
                Assert.Equal(setup, File.ReadAllBytes(downloadPath));
            }
            finally
            {
                AppSettings.SetSetting("UpdateURL", oldUrl);
                File.Delete(downloadPath);
            }
        }
    }
}
