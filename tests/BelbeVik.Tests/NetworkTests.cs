/*
 * Tests the network-backed code against real loopback HTTP. It covers the homepage adverts served
 * by a separate ad server process, request merging and concurrency in HttpHelper, response caching
 * in HttpViewModelBase, advert XML parsing, and image download with local caching. The in-process
 * Server answers each path from its Files dictionary after Delay milliseconds and records every
 * path requested along with the peak number of requests held at once; the tests compare these
 * against what the helpers should send. Offline cases set Device.NetworkAvailable to false and
 * expect answers read from files under the device's storage folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelbeVik.Collage;
using BelbeVik.Common;
using Microsoft.Phone.Tasks;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Upper bound for each Device.RunUntil wait in this class.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        [Fact]
        public void C14_Adverts_ShowTheAdServersAdverts_AndTapsLaunchMarketplaceOrBrowser()
        {
            Session.NewDevice();
            int port = FreePort();
            // The ad server runs as its own process on a port that was free a moment ago;
            // StartAdServer returns only once the server reports that it is listening.
            Process adServer = StartAdServer(port);
            // Kept so the finally block can restore the process-wide default proxy for later
            // tests.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            try
            {
                // The http_proxy setting, made in-process, after Session set its own default proxy.
                WebRequest.DefaultWebProxy = new WebProxy(string.Format("http://127.0.0.1:{0}", port));
                // Starting the app makes the homepage view model request its adverts, which go
                // through the proxy set above.
                Session.Start();
                var adverts = HomepageViewModel.Instance.AdvertsViewModel;
                Assert.True(Device.RunUntil(() => adverts.MainAdvert != null && adverts.Adverts != null, Wait));
                // Drains any remaining UI work so the advert list has generated its buttons before
                // they are searched.
                Device.RunUntilIdle();

                var page = Session.Page<MainPage>();
                var mainAdvert = (Button)page.FindName("MainAdvertButton");
                Assert.Equal("Picture Frame", mainAdvert.Content);
                var items = Session.Descendants<Button>((ItemsControl)page.FindName("AdvertsList")).ToList();
                Assert.Equal(new object[] { "Picture Frame", "Slideshow", "Photo Notes" }, items.Select(b => b.Content).ToArray());

                // The main advert carries a marketplace id, so tapping it launches a
                // MarketplaceDetailTask. The second list item is expected to open a WebBrowserTask
                // with its web URL.
                Device.Tap(mainAdvert);
                Device.Tap(items[1]);
                Assert.Equal(2, Device.LaunchedTasks.Count);
                Assert.Equal("8c3a6f02-5d1e-4b7a-9f21-0a4c6e7d1b01", Assert.IsType<MarketplaceDetailTask>(Device.LaunchedTasks[0]).ContentIdentifier);
                Assert.Equal("http://apps.example/slideshow", Assert.IsType<WebBrowserTask>(Device.LaunchedTasks[1]).URL);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Kill(true) ends the whole process tree, which also covers the child process
                // started by "dotnet run".
                adServer.Kill(true);
                adServer.WaitForExit();
                adServer.Dispose();
            }
        }

        [Fact]
        public void L06_HttpHelper_MergesRequestsForOneUri_RunsTwoAtOnce_AndAnswersOnTheDispatcher()
        {
            Session.NewDevice();
            // The test thread is the UI thread, and every callback is later asserted to run on it.
            int uiThread = Environment.CurrentManagedThreadId;
            var answers = new List<string>();
            var threads = new List<int>();
            using (var server = new Server())
            {
                // Each answer takes 500 ms, so later requests for the same uri arrive while the
                // first fetch is still pending.
                server.Delay = 500;
                foreach (string name in new[] { "a", "b", "c" })
                {
                    server.Files["/" + name] = Encoding.UTF8.GetBytes(name);
                }
                // Nothing listens on this port, so the request fails to connect.
                string unreachable = string.Format("http://127.0.0.1:{0}/closed", FreePort());
                // Two that cannot be requested free their slots; the requests for a come while its
                // fetch is in flight; b then takes the second slot.
                foreach (string uri in new[] { "ads/a", "ads/b", server.Url("/a"), server.Url("/a"), server.Url("/a"), server.Url("/b"), server.Url("/c"), unreachable })
                {
                    // A Border created on the test thread supplies that thread's dispatcher, and
                    // the callbacks are expected back on it.
                    HttpHelper.GetHttpResponseString(uri, new GetHttpResponseStringRequest
                    {
                        Uri = uri,
                        Callback = result =>
                        {
                            answers.Add(result.ResponseString);
                            threads.Add(Environment.CurrentManagedThreadId);
                        }
                    }, new Border().Dispatcher, false);
                }

                // Every call answers exactly once, including the ones that fail, so eight answers
                // are awaited.
                Assert.True(Device.RunUntil(() => answers.Count == 8, Wait));
                // Sorted ordinally: three empty answers (the two relative uris and the closed
                // port), three copies of "a", then "b" and "c".
                Assert.Equal(new[] { "", "", "", "a", "a", "a", "b", "c" }, answers.OrderBy(a => a, StringComparer.Ordinal).ToArray());
                // The server saw /a only once, so the three requests for it shared a single fetch.
                Assert.Equal(new[] { "/a", "/b", "/c" }, server.Requests.OrderBy(r => r, StringComparer.Ordinal).ToArray());
                // With every answer held for 500 ms, a peak of two requests on the server shows
                // that no more than two fetches ran at once.
                Assert.Equal(2, server.MostAtOnce);
                Assert.All(threads, thread => Assert.Equal(uiThread, thread));
            }
        }

        [Fact]
        public void L07_HttpViewModelBase_CachesEachFetchedResponse_AndServesItWithTheServerStoppedOrOffline()
        {
            Session.NewDevice();
            // The test subclass makes the protected fetch callable; its answers arrive through the
            // given dispatcher.
            var viewModel = new CachingViewModel(new Border().Dispatcher);
            string uri;
            string first = null;
            string refreshed = null;
            using (var server = new Server())
            {
                server.Files["/feed"] = Encoding.UTF8.GetBytes("feed text");
                uri = server.Url("/feed");
                viewModel.Get(uri, response => first = response, true);
                Assert.True(Device.RunUntil(() => first != null, Wait));
                // Lets the fetched response be written to the cache before the content changes.
                Device.RunUntilIdle();
                server.Files["/feed"] = Encoding.UTF8.GetBytes("new feed");
                // With refresh set, the changed body is fetched again rather than served from the
                // cache.
                viewModel.Get(uri, response => refreshed = response, true);
                Assert.True(Device.RunUntil(() => refreshed != null, Wait));
                Device.RunUntilIdle();
            }

            Assert.Equal("feed text", first);
            Assert.Equal("new feed", refreshed);
            // Exactly one cache file exists, and it holds the newest body, so the refresh
            // overwrote the first entry.
            Assert.Equal("new feed", File.ReadAllText(Assert.Single(Directory.GetFiles(Session.StorePath("Cached")))));
            string second = null;
            // The server is already disposed, so a network fetch would fail; "new feed" here can
            // only come from the cache.
            viewModel.Get(uri, response => second = response, false);
            Assert.True(Device.RunUntil(() => second != null, Wait));
            Assert.Equal("new feed", second);
            Device.NetworkAvailable = false;
            string offline = null;
            // Even with refresh requested, a device without network gets the cached response.
            viewModel.Get(uri, response => offline = response, true);
            Assert.True(Device.RunUntil(() => offline != null, Wait));
            Assert.Equal("new feed", offline);
        }

        [Fact]
        public void L07_HttpViewModelBase_AfterARestart_ServesTheCachedResponseOffline()
        {
            Session.NewDevice();
            // Cached by an earlier run: the file's name for this uri is the same in every run.
            Directory.CreateDirectory(Session.StorePath("Cached"));
            // With the network marked unavailable below, the answer can only come from this file.
            File.WriteAllText(Session.StorePath("Cached\\1648768306.txt"), "cached feed");
            Device.NetworkAvailable = false;
            string offline = null;
            new CachingViewModel(new Border().Dispatcher).Get("http://127.0.0.1:9/feed", response => offline = response, true);
            Assert.True(Device.RunUntil(() => offline != null, Wait));
            Assert.Equal("cached feed", offline);
        }

        [Fact]
        public void L08_ApplicationAdvertsViewModel_ReadsBothDocuments_AndABadOneLeavesNull()
        {
            Session.NewDevice();
            using (var server = new Server())
            {
                server.Files["/main.xml"] = Encoding.UTF8.GetBytes("<Advert Name=\"Sketch\" ImageUrl=\"i1\" WebUrl=\"w1\" MarketplaceId=\"m1\" />");
                server.Files["/list.xml"] = Encoding.UTF8.GetBytes("<Adverts><Advert Name=\"Notes\" ImageUrl=\"\" WebUrl=\"w2\" MarketplaceId=\"\" /><Advert Name=\"Frame\" ImageUrl=\"\" WebUrl=\"\" MarketplaceId=\"m3\" /></Adverts>");
                // Truncated XML that cannot be parsed.
                server.Files["/bad.xml"] = Encoding.UTF8.GetBytes("<Advert Name=\"Broken\"");
                // Well-formed, but the advert lacks ImageUrl and MarketplaceId.
                server.Files["/partial.xml"] = Encoding.UTF8.GetBytes("<Adverts><Advert Name=\"Notes\" WebUrl=\"w2\" /></Adverts>");
                // Two fetches run at once, so the good ones start only after both bad ones were handled.
                var bad = new ApplicationAdvertsViewModel(new Border().Dispatcher, server.Url("/bad.xml"), server.Url("/partial.xml"));
                // Created after the bad view model, so its two fetches queue behind the bad ones.
                var good = new ApplicationAdvertsViewModel(new Border().Dispatcher, server.Url("/main.xml"), server.Url("/list.xml"));
                Assert.True(Device.RunUntil(() => good.MainAdvert != null && good.Adverts != null, Wait));

                var main = good.MainAdvert;
                Assert.Equal(new[] { "Sketch", "i1", "w1", "m1" }, new[] { main.Name, main.ImageUrl, main.WebUrl, main.MarketplaceId });
                // Empty attributes come through as empty strings, shown by the adjacent separators
                // in the expected text.
                Assert.Equal(new[] { "Notes|w2|", "Frame||m3" }, good.Adverts.Select(a => a.Name + "|" + a.WebUrl + "|" + a.MarketplaceId).ToArray());
                // Both a malformed main document and a list with missing attributes leave their
                // properties null rather than partly filled.
                Assert.Null(bad.MainAdvert);
                Assert.Null(bad.Adverts);
            }
        }

        [Fact]
        public void L09_ImageHelper_Online_GivesTheUrisBitmap_AndCachesTheFile_Offline_ReadsIt()
        {
            Session.NewDevice();
            // Image bytes served below; the offline read at the end expects a width of 1 pixel.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            using (var server = new Server())
            {
                server.Files["/photo.png"] = png;
                string uri = server.Url("/photo.png");
                ImageSource image = null;
                // Online, the callback runs before this call returns, with a bitmap loading from
                // the remote uri, while the file is cached in the background.
                ImageHelper.GetImageSource(uri, "photo.png", source => image = source);

                Assert.Equal(new Uri(uri), Assert.IsType<BitmapImage>(image).UriSource);
                string cached = Session.StorePath("Images\\photo.png");
                // Waits for both the file and an empty in-progress list, so the write has finished
                // before the bytes are compared.
                Assert.True(Device.RunUntil(() => File.Exists(cached) && ImageHelper.CachingImagesInProgress.Count == 0, Wait));
                Assert.Equal(png, File.ReadAllBytes(cached));
            }

            Device.NetworkAvailable = false;
            ImageSource offline = null;
            // Same file name with the network off: the bitmap is built from the cached file, so
            // UriSource stays null and the pixel width comes from the stored bytes.
            ImageHelper.GetImageSource("http://127.0.0.1:9/photo.png", "photo.png", source => offline = source);
            Assert.True(Device.RunUntil(() => offline != null, Wait));
            Assert.Null(((BitmapImage)offline).UriSource);
            Assert.Equal(1, ((BitmapImage)offline).PixelWidth);
        }

        /// <summary>
        /// Binding port 0 makes the OS assign an unused loopback port; the listener is stopped so
        /// the caller can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the ad server stand-in on the port (its built dll, else dotnet run) and waits until it listens.
        /// </summary>
        private static Process StartAdServer(int port, [CallerFilePath] string testFile = null)
        {
            // The project folder is two levels above this source file or five above the test
            // output folder, whichever holds AdServer.csproj; First throws if neither does.
            string project = new[] { Path.Combine(Path.GetDirectoryName(testFile), "..", ".."), Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..") }
                .Select(folder => Path.GetFullPath(Path.Combine(folder, "stubs", "AdServer")))
                .First(folder => File.Exists(Path.Combine(folder, "AdServer.csproj")));
            // A built dll from either location is run directly. When neither exists, "dotnet run"
            // builds and runs the project, and "--" passes the remaining arguments to the server.
            string dll = new[] { Path.Combine(AppContext.BaseDirectory, "..", "..", "AdServer", "debug", "AdServer.dll"), Path.Combine(project, "bin", "Debug", "net10.0", "AdServer.dll") }
                .FirstOrDefault(File.Exists);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string argument in dll != null ? new[] { dll } : new[] { "run", "--project", project, "--" })
            {
                start.ArgumentList.Add(argument);
            }
            // The port is always the last argument.
            start.ArgumentList.Add(port.ToString());
            Process process = Process.Start(start);
            string line;
            // Blocks until a stdout line contains "listening", or until the output ends, so the
            // test sends no request before the server is ready.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            return process;
        }

        /// <summary>
        /// Calls the protected GetHttpResponse, without refresh.
        /// </summary>
        private sealed class CachingViewModel : HttpViewModelBase
        {
            public CachingViewModel(Dispatcher dispatcher) : base(dispatcher)
            {
            }

            public void Get(string uri, ProcessResponseDelegate callback, bool refresh)
            {
                // Passes the caller's refresh flag through; the fourth argument is always false.
                this.GetHttpResponse(uri, callback, refresh, false);
            }
        }

        /// <summary>
        /// A loopback HTTP server on 127.0.0.1: answers each path from Files
        /// after Delay ms, recording the paths asked and the most requests held at once.
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// The port is chosen once per server and shared by the listener prefix and Url.
            /// </summary>
            private readonly int port = FreePort();
            /// <summary>
            /// The number of requests currently being answered; it is changed only under the lock
            /// on Requests.
            /// </summary>
            private int atOnce;

            public Server()
            {
                this.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", this.port));
                this.listener.Start();
                // A background thread, so a server that is not disposed does not keep the test
                // process alive.
                new Thread(this.Listen) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Maps a request path to its body; paths that are not present are answered 404 with an
            /// empty body.
            /// </summary>
            public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

            public List<string> Requests = new List<string>();

            public int MostAtOnce;

            public int Delay;

            public string Url(string path)
            {
                return string.Format("http://127.0.0.1:{0}{1}", this.port, path);
            }

            public void Dispose()
            {
                // Closing the listener makes the pending GetContext throw, which ends the Listen
                // loop.
                this.listener.Close();
            }

            private void Listen()
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = this.listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each request gets its own thread, so their delays overlap and MostAtOnce can
                    // exceed one.
                    new Thread(() => this.Answer(context)) { IsBackground = true }.Start();
                }
            }

            private void Answer(HttpListenerContext context)
            {
                // The count and the peak are updated under one lock. A second arrival while the
                // first is sleeping raises atOnce to 2 and MostAtOnce to 2.
                lock (this.Requests)
                {
                    this.Requests.Add(context.Request.Url.AbsolutePath);
                    this.MostAtOnce = Math.Max(this.MostAtOnce, ++this.atOnce);
                }
                Thread.Sleep(this.Delay);
                lock (this.Requests)
                {
                    // The count drops before the body is written, so the peak measures only
                    // requests overlapping within the delay.
                    this.atOnce--;
                }
                byte[] body;
                context.Response.StatusCode = this.Files.TryGetValue(context.Request.Url.AbsolutePath, out body) ? 200 : 404;
                body = body ?? new byte[0];
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
