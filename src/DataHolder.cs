using System.Collections.Concurrent;

namespace bloated_image_finder_np {
    /// <summary>
    /// Counters and the image cache shared by the workers of a run. The counters are changed with
    /// Interlocked, so they are fields.
    /// </summary>
    public static class DataHolder {
        public static int ImagesFound = 0;
        public static int ImageProblemsFound = 0;
        public static ConcurrentDictionary<string, byte[]> ImageDownloadCache = new ConcurrentDictionary<string, byte[]>();
    }
}
