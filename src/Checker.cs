/*
 * Downloads one page, collects its distinct same-host http and https links with fragments removed,
 * and runs each distinct image through the enabled checks. Failures are recorded on the page
 * object, which is then returned. Image bytes go into the shared DataHolder cache, so later pages
 * reuse them instead of downloading again. The cache's counters number images and problems across
 * concurrent workers. A page that cannot be downloaded comes back with its link list untouched and
 * an empty problem list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using HtmlAgilityPack;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Tiff;

namespace bloated_image_finder_np {
    /// <summary>
    /// Checks one page: finds the links to crawl next and the images that fail the checks set in
    /// the settings.
    /// </summary>
    public class Checker {
        public URLsToCheckObject PerformCheckOnURL(URLsToCheckObject URlToCheck, MainWindow mainWindow) {
            return PerformCheckOnURL(URlToCheck);
        }

        public URLsToCheckObject PerformCheckOnURL(URLsToCheckObject URlToCheck) {
            // Resetting first means a failed download still returns an empty problem list, and a
            // reused object loses its earlier problems.
            URlToCheck.ImageProblems = new List<ImageProblem>();
            string html;
            try {
                using (var client = new WebClient()) {
                    html = client.DownloadString(URlToCheck.URLAddress);
                }
            } catch (Exception) {
                // Returning here skips the link list, so on a fresh object NewListOFURLSToCheck
                // stays null.
                return URlToCheck;
            }

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            Uri page = new Uri(URlToCheck.URLAddress);

            URlToCheck.NewListOFURLSToCheck = new List<LinkObject>();
            foreach (Uri link in ResolveAttributes(document, page, "a", "href")) {
                // Host is compared as an exact string and excludes the port, so mailto links and
                // other hosts are dropped.
                if ((link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps) || link.Host != URlToCheck.Host)
                    continue;
                // GetLeftPart(Query) keeps scheme through query and drops the fragment, so
                // 'about#x' and 'about' become one entry.
                string destinationURL = link.GetLeftPart(UriPartial.Query);
                // The linear search removes duplicates while keeping first-seen order; its cost
                // grows with the square of the link count.
                if (!URlToCheck.NewListOFURLSToCheck.Any(l => l.destinationURL == destinationURL))
                    URlToCheck.NewListOFURLSToCheck.Add(new LinkObject() { destinationURL = destinationURL });
            }

            // Images are deduplicated by absolute URL within this page, so an image used twice
            // yields one set of problems.
            HashSet<string> images = new HashSet<string>();
            foreach (Uri image in ResolveAttributes(document, page, "img", "src")) {
                if (images.Add(image.AbsoluteUri))
                    CheckImage(URlToCheck, image.AbsoluteUri);
            }
            return URlToCheck;
        }

        /// <summary>
        /// Yields each element's attribute lazily, resolved against the page, and drops blank
        /// values and values Uri.TryCreate rejects. Entities are decoded first, so '&amp;amp;' in a
        /// query becomes '&amp;'.
        /// </summary>
        private static IEnumerable<Uri> ResolveAttributes(HtmlDocument document, Uri page, string element, string attribute) {
            foreach (HtmlNode node in document.DocumentNode.Descendants(element)) {
                string value = HtmlEntity.DeEntitize(node.GetAttributeValue(attribute, ""));
                Uri address;
                if (!String.IsNullOrWhiteSpace(value) && Uri.TryCreate(page, value.Trim(), out address))
                    yield return address;
            }
        }

        /// <summary>
        /// The first sighting of an image is the call that adds it to the download cache. Later
        /// sightings report problems again only when each image is shown once a page.
        /// </summary>
        private void CheckImage(URLsToCheckObject URlToCheck, string imageURL) {
            Properties.Settings settings = Properties.Settings.Default;
            bool firstSighting = false;
            byte[] imageBytes;
            if (!DataHolder.ImageDownloadCache.TryGetValue(imageURL, out imageBytes)) {
                try {
                    using (var client = new WebClient()) {
                        imageBytes = client.DownloadData(imageURL);
                    }
                } catch (Exception) {
                    return;
                }
                // TryAdd settles the first sighting. If another worker added the same URL
                // meanwhile, this call counts nothing and is treated as a later sighting.
                firstSighting = DataHolder.ImageDownloadCache.TryAdd(imageURL, imageBytes);
                if (firstSighting)
                    Interlocked.Increment(ref DataHolder.ImagesFound);
            }
            // With the once-only setting on, only the first sighting reports. Otherwise every page
            // reports again from the cached bytes.
            if (!firstSighting && settings.OnlyShowEachImageOnceEvenIfItsOnMultiplePages)
                return;

            // Bytes that ImageSharp cannot read leave both null, which skips the format and pixel
            // checks.
            IImageInfo info = null;
            IImageFormat format = null;
            try {
                info = Image.Identify(imageBytes, out format);
            } catch (Exception) {
            }

            // For unreadable bytes format is null, so both is-tests fail and format.Name is never
            // read.
            if (settings.CheckForLargeFormats && (format is BmpFormat || format is TiffFormat))
                AddProblem(URlToCheck, imageURL, "Large image format " + format.Name);
            // The limit in bytes is KB × 1024, so at 10 KB, 10240 bytes passes and 10241 fails.
            // The shown KB rounds up: 20480 bytes gives 20, and 20481 gives 21.
            if (settings.CheckForImagesAboveSize && imageBytes.Length > settings.KBSizeToCheckfor * 1024)
                AddProblem(URlToCheck, imageURL, "File size " + ((imageBytes.Length + 1023) / 1024) + " KB over " + settings.KBSizeToCheckfor + " KB");
            // Either side over its limit fails: against 100x80, both 120x90 and 90x81 fail.
            if (settings.CheckForImagesWithMoreThanPixels && info != null && (info.Width > settings.ImagesOverWidth || info.Height > settings.ImagesOverHeight))
                AddProblem(URlToCheck, imageURL, "Dimensions " + info.Width + "x" + info.Height + " px over " + settings.ImagesOverWidth + "x" + settings.ImagesOverHeight + " px");
        }

        /// <summary>
        /// Ids come from the shared counter, so they stay distinct across pages and workers within
        /// a run.
        /// </summary>
        private void AddProblem(URLsToCheckObject URlToCheck, string imageURL, string issue) {
            URlToCheck.ImageProblems.Add(new ImageProblem() {
                ImageProblemId = Interlocked.Increment(ref DataHolder.ImageProblemsFound),
                URLAddress = URlToCheck.URLAddress,
                URLForImage = imageURL,
                Issue = issue
            });
        }
    }
}
