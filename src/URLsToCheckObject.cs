/*
 * One page to crawl: its address and host as input, plus the links and problems the check fills
 * in.
 */
using System.Collections.Generic;

namespace bloated_image_finder_np {
    public class URLsToCheckObject {
        public string URLAddress { get; set; }
        public string Host { get; set; }
        public int URLID { get; set; }
        public List<LinkObject> NewListOFURLSToCheck { get; set; }
        public List<ImageProblem> ImageProblems { get; set; } = new List<ImageProblem>();
    }
}
