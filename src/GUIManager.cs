/*
 * Turns a fixed set of main-window inputs off when a run starts and back on afterwards, both
 * through one shared routine.
 */
using System;
using System.Windows;

namespace bloated_image_finder_np {
    /// <summary>
    /// Locks the inputs that must not change during a run. The Stop button stays enabled.
    /// </summary>
    public static class GUIManager {
        public static void DisableUnusedGUIForRun() {
            SetGUIEnabled(false);
        }

        public static void EnableGUIForRun() {
            SetGUIEnabled(true);
        }

        private static void SetGUIEnabled(bool enabled) {
            // Invoke runs on the UI thread and blocks the caller until it finishes, so worker
            // threads can call these methods. The main window is looked up fresh on each call.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                MainWindow window = (MainWindow)Application.Current.MainWindow;
                UIElement[] elements = {
                    window.StartButton, window.WebsiteURLTextBox, window.CheckForLargeFormats,
                    window.CheckForImagesAboveSize, window.CheckForImagesWithMoreThanPixels,
                    window.KBSizeToCheckfor, window.ImagesOverWidthTextbox, window.ImagesOverHeightTextbox,
                    window.OnlyShowEachImageOnceEvenIfItsOnMultiplePagesRadioButton,
                    window.ShowSameImageMulipleTimesIfItsOnMultiplePagesRadioButton, window.MainMenu
                };
                foreach (UIElement element in elements)
                    element.IsEnabled = enabled;
            }));
        }
    }
}
