using System;
using System.Windows;

namespace bloated_image_finder_np {
    public partial class IntroWindow : Window {
        public IntroWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// The main window hides itself while the intro shows, so closing the intro shows it.
        /// </summary>
        private void IntroWindow_Closed(object sender, EventArgs e) {
            Application.Current.MainWindow.Show();
        }
    }
}
