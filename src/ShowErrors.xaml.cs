/*
 * A modal error list owned by the main window; the constructor blocks in ShowDialog until OK
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace bloated_image_finder_np {
    public partial class ShowErrors : Window {
        public ShowErrors(MainWindow mainWindow, List<String> errors) {
            InitializeComponent();
            Owner = mainWindow;
            ErrorLines.ItemsSource = errors;
            ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
