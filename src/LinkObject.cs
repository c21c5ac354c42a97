/*
 * Holds one same-host link found on a page, without its fragment.
 */
namespace bloated_image_finder_np {
    public class LinkObject {
        public string destinationURL { get; set; }
    }
}
