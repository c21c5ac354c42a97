/*
 * One failed check for one image on one page, with a run-wide id.
 */
namespace bloated_image_finder_np {
    public class ImageProblem {
        public int ImageProblemId { get; set; }
        public string URLAddress { get; set; }
        public string URLForImage { get; set; }
        public string Issue { get; set; }
    }
}
