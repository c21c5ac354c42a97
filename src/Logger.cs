using System;
using System.Windows;

namespace bloated_image_finder_np {
    public static class Logger {
        public static bool LoggerOn = true;

        /// <summary>
        /// Shows the message in the main window's action label. Workers call it from their own
        /// threads, so the label is set through the dispatcher.
        /// </summary>
        public static void AddToActivityLog(string message) {
            if (!LoggerOn)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                ((MainWindow)Application.Current.MainWindow).CurrentActionLabel.Content = message;
            }));
        }
    }
}
