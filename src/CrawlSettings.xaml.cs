/*
 * A modal dialog edits the concurrent request count. Its constructor fills the box from settings,
 * then blocks in ShowDialog until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace bloated_image_finder_np {
    public partial class CrawlSettings : Window {
        private MainWindow mainWindow;

        public CrawlSettings(MainWindow mainWindow) {
            InitializeComponent();
            this.mainWindow = mainWindow;
            Owner = mainWindow;
            ConcurrentRequestTaskCountTextBox.Text = Properties.Settings.Default.ConcurrentRequestTaskCount.ToString();
            ShowDialog();
        }

        private void Save_Click(object sender, RoutedEventArgs e) {
            try {
                // Text that is not a whole number shows the error dialog and keeps this window
                // open; zero or negative numbers are stored as entered.
                Properties.Settings.Default.ConcurrentRequestTaskCount = Int32.Parse(ConcurrentRequestTaskCountTextBox.Text);
            } catch (Exception) {
                new ShowErrors(mainWindow, new List<String>() { "Concurrent requests does not look correct", "For example enter 4" });
                return;
            }
            Properties.Settings.Default.Save();
            Close();
        }
    }
}
