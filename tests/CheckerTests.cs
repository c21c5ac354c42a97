/*
 * Runs Checker against a tiny site that an HttpListener serves from memory on a free loopback
 * port, then asserts on the links, problems and counters it leaves. Each test gets a fresh
 * instance, whose constructor starts the server, sets fixed thresholds and clears the image cache
 * and count. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using bloated_image_finder_np.Properties;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace bloated_image_finder_np.Tests {
    /// <summary>
    /// Checks pages of a small site served on 127.0.0.1. The settings and DataHolder are static,
    /// so these tests stay in one class, which xunit runs one test at a time.
    /// </summary>
    public class CheckerTests : IDisposable {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Maps a path without its leading slash to a response body; tests add their pages here
        /// before checking them.
        /// </summary>
        private readonly Dictionary<string, byte[]> site = new Dictionary<string, byte[]>();
        private readonly string root;

        public CheckerTests() {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // the listener can claim it.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            root = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
            portFinder.Stop();
            listener.Prefixes.Add(root);
            listener.Start();
            Task.Run(Serve);

            // With these thresholds big.bmp, a 120x90 uncompressed BMP of about 32 KB, fails all
            // three checks, while small.png fails none.
            Settings.Default.CheckForLargeFormats = true;
            Settings.Default.CheckForImagesAboveSize = true;
            Settings.Default.CheckForImagesWithMoreThanPixels = true;
            Settings.Default.KBSizeToCheckfor = 10;
            Settings.Default.ImagesOverWidth = 100;
            Settings.Default.ImagesOverHeight = 80;
            Settings.Default.OnlyShowEachImageOnceEvenIfItsOnMultiplePages = true;
            // ImageProblemsFound is not reset, so tests compare ids only with each other.
            DataHolder.ImagesFound = 0;
            DataHolder.ImageDownloadCache.Clear();

            site["big.bmp"] = Encode(120, 90, true);
            site["small.png"] = Encode(10, 10, false);
        }

        public void Dispose() {
            listener.Close();
        }

        /// <summary>
        /// Serves until the listener closes, when GetContextAsync throws and the loop returns.
        /// Unknown paths get a 404 with an empty body, which makes WebClient throw.
        /// </summary>
        private async Task Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync();
                } catch (Exception) {
                    return;
                }
                byte[] body;
                if (!site.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out body)) {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static byte[] Encode(int width, int height, bool bmp) {
            using (var image = new Image<Rgb24>(width, height))
            using (var stream = new MemoryStream()) {
                if (bmp)
                    image.SaveAsBmp(stream);
                else
                    image.SaveAsPng(stream);
                return stream.ToArray();
            }
        }

        private URLsToCheckObject Check(string page, string html) {
            site[page] = Encoding.UTF8.GetBytes(html);
            // Host matches the root's host, so same-host links are kept.
            return new Checker().PerformCheckOnURL(new URLsToCheckObject() { URLAddress = root + page, Host = "127.0.0.1" });
        }

        [Fact]
        public void OnePageYieldsItsSameHostLinksAndTheProblemsOfItsImages() {
            // The expectation is that 'about' and 'about#x' merge, '/contact#top' loses its
            // fragment, and the other host and mailto are dropped. The second big.bmp is checked
            // only once.
            var result = Check("index.html", "<a href='about'>a</a><a href='/contact#top'>c</a><a href='about#x'>a</a>"
                + "<a href='http://other.example/x'>o</a><a href='mailto:a@b.example'>m</a>"
                + "<img src='big.bmp'><img src='small.png'><img src='big.bmp'>");

            Assert.Equal(new[] { root + "about", root + "contact" }, result.NewListOFURLSToCheck.Select(l => l.destinationURL));
            Assert.Equal(2, DataHolder.ImagesFound);
            // Three problems, all from big.bmp, because small.png passes every check.
            Assert.Equal(3, result.ImageProblems.Count);
            Assert.All(result.ImageProblems, p => {
                Assert.Equal(root + "big.bmp", p.URLForImage);
                Assert.Equal(root + "index.html", p.URLAddress);
                Assert.DoesNotContain(",", p.Issue);
            });
            Assert.Equal(3, result.ImageProblems.Select(p => p.ImageProblemId).Distinct().Count());
            Assert.Contains(result.ImageProblems, p => p.Issue.Contains("BMP"));
            Assert.Contains(result.ImageProblems, p => p.Issue.Contains("KB over 10 KB"));
            Assert.Contains(result.ImageProblems, p => p.Issue.Contains("120x90 px over 100x80 px"));
        }

        [Fact]
        public void AnImageOnTwoPagesIsShownOnceOrOnceAPageBySetting() {
            // The first page reports. The second sees the cached image and, with once-only on,
            // reports nothing. With the setting off, the third page reports again without a new
            // download, so ImagesFound stays 1.
            Assert.Equal(3, Check("a.html", "<img src='big.bmp'>").ImageProblems.Count);
            Assert.Empty(Check("b.html", "<img src='big.bmp'>").ImageProblems);

            Settings.Default.OnlyShowEachImageOnceEvenIfItsOnMultiplePages = false;
            Assert.Equal(3, Check("c.html", "<img src='big.bmp'>").ImageProblems.Count);
            Assert.Equal(1, DataHolder.ImagesFound);
        }

        [Fact]
        public void APageThatFailsGivesNoLinksAndNoProblems() {
            // missing.html is not in the site, so its 404 ends the check before any links are
            // collected.
            var result = new Checker().PerformCheckOnURL(new URLsToCheckObject() { URLAddress = root + "missing.html", Host = "127.0.0.1" });

            Assert.Null(result.NewListOFURLSToCheck);
            Assert.Empty(result.ImageProblems);
        }

        [Fact]
        public void MissingImagesAreSkippedAndUnreadableOnesGetOnlyTheSizeCheck() {
            // ImageSharp cannot read 20 KB of zeros, so the format and dimension checks are
            // skipped and only the size check fires. missing.png returns 404, so it is neither
            // checked nor counted.
            site["junk.png"] = new byte[20 * 1024];
            var result = Check("index.html", "<img src='missing.png'><img src='junk.png'>");

            Assert.Equal(1, DataHolder.ImagesFound);
            Assert.Equal("File size 20 KB over 10 KB", Assert.Single(result.ImageProblems).Issue);
        }

        [Fact]
        public void ChecksThatAreOffReportNothing() {
            // With all three checks off, even big.bmp reports nothing.
            Settings.Default.CheckForLargeFormats = false;
            Settings.Default.CheckForImagesAboveSize = false;
            Settings.Default.CheckForImagesWithMoreThanPixels = false;

            Assert.Empty(Check("index.html", "<img src='big.bmp'>").ImageProblems);
        }
    }
}
