using System.Windows;

namespace bloated_image_finder_np {
    public partial class App : Application {
    }
}
