/*
 * Runs a WPF window that crawls a website from a start URL and lists image problems found on its
 * pages. Start_Click checks the form and saves it to application settings. It then starts a
 * coordinator task that launches worker tasks sharing one locked queue of pages and a set of known
 * URLs. Each worker hands a page to Checker and puts its image problems at the top of the results
 * grid through the dispatcher. A second task refreshes the counters and duration label every half
 * second, and each run's tasks watch that run's own token source, which the stop handlers cancel
 * through the tokenSource field.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace bloated_image_finder_np {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow {
        /// <summary>
        /// Replaced at the start of each run, so the stop handlers cancel the source of the latest
        /// run.
        /// </summary>
        public CancellationTokenSource tokenSource = new CancellationTokenSource();
        public CancellationToken ct;
        /// <summary>
        /// Polled once a second by CheckForInternetConnection before it tests the connection; it
        /// starts true, so that wait ends after the first one-second sleep.
        /// </summary>
        public bool LoadedMainWindow = true;
        /// <summary>
        /// Set by the coordinator task when every worker has finished or the run was cancelled, and
        /// read by the label task to stop refreshing; Start_Click resets it.
        /// </summary>
        public bool EndOfCheck = false;
        public bool EndOfSecondaryCheck = false;
        /// <summary>
        /// Incremented with Interlocked by the workers, one step per checked page, and read by the
        /// label task for the "Pages crawled" label.
        /// </summary>
        public int PagesCrawledCounter = 0;

        /// <summary>
        /// Fills the form from saved settings and starts the background connection test, then shows
        /// the intro window and hides the application's main window.
        /// </summary>
        public MainWindow() {
            InitializeComponent();
            LoadRemembers();
            CheckForInternetConnection();
            IntroWindow introWind = new IntroWindow();
            introWind.IntroBrowser.Navigate("https://intro.example/free-software/intro-page?software=sitemap-maker");
            introWind.Show();
            Application.Current.MainWindow.Hide();
        }

        /// <summary>
        /// Copies persisted settings into the controls; numbers go in as text, so Start_Click's
        /// parse checks apply to them like typed input.
        /// </summary>
        private void LoadRemembers() {
            CheckForImagesWithMoreThanPixels.IsChecked = Properties.Settings.Default.CheckForImagesWithMoreThanPixels;
            CheckForImagesAboveSize.IsChecked = Properties.Settings.Default.CheckForImagesAboveSize;
            CheckForLargeFormats.IsChecked = Properties.Settings.Default.CheckForLargeFormats;
            OnlyShowEachImageOnceEvenIfItsOnMultiplePagesRadioButton.IsChecked = Properties.Settings.Default.OnlyShowEachImageOnceEvenIfItsOnMultiplePages;
            ShowSameImageMulipleTimesIfItsOnMultiplePagesRadioButton.IsChecked = Properties.Settings.Default.ShowSameImageMulipleTimesIfItsOnMultiplePages;
            KBSizeToCheckfor.Text = Properties.Settings.Default.KBSizeToCheckfor.ToString();
            ImagesOverHeightTextbox.Text = Properties.Settings.Default.ImagesOverHeight.ToString();
            ImagesOverWidthTextbox.Text = Properties.Settings.Default.ImagesOverWidth.ToString();
            WebsiteURLTextBox.Text = Properties.Settings.Default.LastWebsiteEntered;
        }

        /// <summary>
        /// Runs off the UI thread: it sleeps at least one second, then downloads a public page. A
        /// non-empty reply ends it silently, any exception shows the same error dialog, and an
        /// empty reply shows nothing.
        /// </summary>
        public void CheckForInternetConnection() {
            Task.Run(() => {
                do {
                    System.Threading.Thread.Sleep(1000);
                } while (!LoadedMainWindow);

                try {
                    using (var client = new WebClient()) {
                        if (client.DownloadString("http://www.bing.com").Length > 0)
                            return;
                    }
                } catch (WebException) {
                    // The dialog has to be created on the UI thread. ShowMessageAsync is not
                    // awaited, so the background task does not wait for the user to dismiss it.
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        var MahAppsMetroWindow = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;
                        MahAppsMetroWindow.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(MahAppsMetroWindow, "error", "Internet connection must be present");
                        return;
                    }));
                } catch (Exception) {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        var MahAppsMetroWindow = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;
                        MahAppsMetroWindow.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
                        MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(MahAppsMetroWindow, "error", "Internet connection must be present");
                        return;
                    }));
                }
            });
        }

        /// <summary>
        /// Logs the stop, turns the logger off, cancels the current run's source and re-enables the
        /// GUI at once. Workers test the token only between pages, so a page already being checked
        /// still completes.
        /// </summary>
        private void StopCheck(object sender, RoutedEventArgs e) {
            Logger.AddToActivityLog("Tasks stopped by user");
            Logger.LoggerOn = false;
            tokenSource.Cancel();
            GUIManager.EnableGUIForRun();
        }

        private void exitThis(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Saves the address on every key release, so it persists even when no run is started.
        /// </summary>
        private void WebsiteURLTextBox_KeyUp(object sender, KeyEventArgs e) {
            Properties.Settings.Default.LastWebsiteEntered = WebsiteURLTextBox.Text;
            Properties.Settings.Default.Save();
        }

        private void showCrawlSettings(object sender, RoutedEventArgs e) {
            new CrawlSettings(this);
        }

        private void IdUnselect(object sender, RoutedEventArgs e) {
            ResultsGrid.UnselectAllCells();
            ResultsGrid.Items.Refresh();
        }

        /// <summary>
        /// Opens the clicked link's target through the shell, which passes it to the system's
        /// default handler. Any failure, including a click source that is not a Hyperlink and so
        /// fails the cast, shows an error window instead.
        /// </summary>
        private void DG_Hyperlink_Click(object sender, RoutedEventArgs e) {
            try {
                var processInfo = new ProcessStartInfo(((Hyperlink)e.OriginalSource).NavigateUri.ToString()) {
                    UseShellExecute = true
                };
                Process.Start(processInfo);
                ResultsGrid.UnselectAllCells();
                ResultsGrid.Items.Refresh();
            } catch (Exception) {
                new ShowErrors(this, new List<String>() { "The link could not be opened" });
            }
        }

        /// <summary>
        /// Clears the grid and counters first, then validates the URL, DNS name, size and
        /// dimensions in that order. Each failure shows an error and returns before the settings
        /// are saved or any task starts, but the grid and counters stay cleared.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e) {
            // ConcurrentBag allows duplicates and Contains scans it item by item; uniqueness comes
            // from the lock around the test and add in the worker loop.
            ConcurrentBag<string> URlsWeKnownAbout = new ConcurrentBag<string>();
            EndOfCheck = false;
            ResultsGrid.Items.Clear();
            PagesCrawledCounter = 0;
            DataHolder.ImagesFound = 0;
            DataHolder.ImageProblemsFound = 0;
            DataHolder.ImageDownloadCache.Clear();
            Logger.LoggerOn = true;
            // A cancelled token source stays cancelled, so each run needs a fresh one before any
            // task checks it. The run's tasks keep their own, so a worker still finishing a page
            // of a stopped run does not take the next run's source for its own.
            tokenSource = new CancellationTokenSource();
            CancellationTokenSource runTokenSource = tokenSource;
            String host = "";
            if (!WebsiteURLTextBox.Text.ToLower().StartsWith("http")) {
                WebsiteURLTextBox.Text = "http://" + WebsiteURLTextBox.Text;
            }

            try {
                // The Uri constructor throws on relative or malformed text. The host is kept for
                // the DNS check and stored on every queued URL.
                Uri myUri = new Uri(WebsiteURLTextBox.Text);
                host = myUri.Host;

            } catch {
                new ShowErrors(this, new List<String>() { "This does not look like a full valid URL", "For example http://www.test.com" });
                return;
            }

            try {
                // An unknown name or a resolver failure throws, ending the start before anything
                // is saved.
                Dns.GetHostEntry(host);
            } catch (Exception) {
                new ShowErrors(this, new List<String>() { "DNS error - this does not appear to be a valid domain name", "For example http://www.test.com" });
                return;
            }

            try {
                // Parsed only as a test; the value is parsed again when saving below. Int32.Parse
                // rejects empty text, non-digits and numbers outside the int range.
                int sizeToCompare = Int32.Parse(KBSizeToCheckfor.Text);
            } catch (Exception) {
                new ShowErrors(this, new List<String>() { "File size to check does not look correct", "For example enter 200 for a 200kb check" });
                return;
            }

            try {
                int width = Int32.Parse(ImagesOverWidthTextbox.Text);
                int height = Int32.Parse(ImagesOverHeightTextbox.Text);
            } catch (Exception) {
                new ShowErrors(this, new List<String>() { "Please enter a valid height and width", "For example enter 1200 and 800" });
                return;
            }

            //save settings
            Properties.Settings.Default.CheckForLargeFormats = CheckForLargeFormats.IsChecked.Value;
            Properties.Settings.Default.CheckForImagesAboveSize = CheckForImagesAboveSize.IsChecked.Value;
            Properties.Settings.Default.CheckForImagesWithMoreThanPixels = CheckForImagesWithMoreThanPixels.IsChecked.Value;
            Properties.Settings.Default.OnlyShowEachImageOnceEvenIfItsOnMultiplePages = OnlyShowEachImageOnceEvenIfItsOnMultiplePagesRadioButton.IsChecked.Value;
            Properties.Settings.Default.ShowSameImageMulipleTimesIfItsOnMultiplePages = ShowSameImageMulipleTimesIfItsOnMultiplePagesRadioButton.IsChecked.Value;
            // These parses cannot fail here, since the same text passed the checks above.
            Properties.Settings.Default.ImagesOverWidth = Int32.Parse(ImagesOverWidthTextbox.Text);
            Properties.Settings.Default.ImagesOverHeight = Int32.Parse(ImagesOverHeightTextbox.Text);
            Properties.Settings.Default.KBSizeToCheckfor = Int32.Parse(KBSizeToCheckfor.Text);
            Properties.Settings.Default.LastWebsiteEntered = WebsiteURLTextBox.Text;
            Properties.Settings.Default.Save();

            GUIManager.DisableUnusedGUIForRun();

            if (WebsiteURLTextBox.Text.EndsWith("/"))
                WebsiteURLTextBox.Text = WebsiteURLTextBox.Text.Substring(0, WebsiteURLTextBox.Text.Length - 1);

            string WebsiteAddress = WebsiteURLTextBox.Text;
            URlsWeKnownAbout.Add(WebsiteURLTextBox.Text);
            URlsWeKnownAbout.Add(WebsiteURLTextBox.Text + "/");

            // Coordinator task: it seeds the queue with the start page, starts the workers and
            // waits for them. The token passed here only decides whether the task starts at all.
            System.Threading.Tasks.Task.Run(() => {
                List<URLsToCheckObject> UrlsToCrawl = new List<URLsToCheckObject>();
                UrlsToCrawl.Add(new URLsToCheckObject { URLAddress = WebsiteAddress, Host = host });
                List<Task> tasks = new List<Task>();
                // The worker count comes from settings. With zero, no workers run, and the first
                // poll below finds every task complete and logs "Search complete."
                for (int i = 0; i < Properties.Settings.Default.ConcurrentRequestTaskCount; i++) {
                    var task = System.Threading.Tasks.Task.Factory.StartNew(() => {
                        int timesTried = 0;
                        while (true) {
                            // Tested once per loop pass, before a URL is taken, so cancellation
                            // never interrupts a page check.
                            if (runTokenSource.IsCancellationRequested) {
                                // Once a new run has begun, the GUI and the logger are its own.
                                if (runTokenSource == tokenSource) {
                                    Logger.AddToActivityLog("Tasks stopped by user.");
                                    GUIManager.EnableGUIForRun();
                                    Logger.LoggerOn = false;
                                }
                                return;
                            }

                            URLsToCheckObject URlToCheck = null;
                            // A new Checker is made on each pass, so passes share no checker
                            // state.
                            Checker check = new Checker();

                            // Only one thread at a time may take the head of the queue. On an
                            // empty queue, First() throws, and the catch waits 500 ms and polls
                            // again. timesTried is reset when a URL is taken, so a worker exits after
                            // six empty polls in a row, which is at least 3 s of waiting.
                            lock (UrlsToCrawl) {
                                try {
                                    URlToCheck = UrlsToCrawl.First();
                                    UrlsToCrawl.RemoveAt(0);
                                    timesTried = 0;
                                } catch {
                                    if (timesTried < 6) {
                                        timesTried++;
                                        System.Threading.Thread.Sleep(500);
                                        continue;
                                    } else
                                        break;
                                }
                            }

                            // URlToCheck is set here, since only a successful take from the queue
                            // gets past the lock.
                            Logger.AddToActivityLog("Checking " + URlToCheck.URLAddress + "....");

                            // The page check runs outside the lock, so workers check pages in
                            // parallel.
                            var result = check.PerformCheckOnURL(URlToCheck, this);

                            // Interlocked.Increment returns the new value, so the first finished
                            // page gets 1. IDs follow the order in which checks finish, not queue
                            // order.
                            result.URLID = Interlocked.Increment(ref PagesCrawledCounter);

                            if (result.NewListOFURLSToCheck != null) {
                                foreach (LinkObject link in result.NewListOFURLSToCheck) {
                                    String URLToAdd = link.destinationURL;
                                    if (URLToAdd.EndsWith("/"))
                                        URLToAdd = URLToAdd.Substring(0, URLToAdd.Length - 1);

                                    // The known-URL set and the queue are separate, so a link is
                                    // queued only the first time it is seen, even if it has
                                    // already been crawled. The lock makes the test and the add one
                                    // step, so two workers cannot both queue the same link.
                                    lock (UrlsToCrawl) {
                                        if (!URlsWeKnownAbout.Contains(URLToAdd)) {
                                            URlsWeKnownAbout.Add(URLToAdd);
                                            UrlsToCrawl.Add(new URLsToCheckObject() { URLAddress = URLToAdd, Host = host });
                                        }
                                    }
                                }
                            }

                            // Dispatcher.Invoke blocks the worker until each problem is inserted.
                            // Inserting at index 0 keeps the newest problems at the top.
                            foreach (ImageProblem ImageProblem in result.ImageProblems) {
                                Application.Current.Dispatcher.Invoke(new Action(() => {
                                    ResultsGrid.Items.Insert(0, ImageProblem);
                                    ResultsGrid.Items.Refresh();
                                    return;
                                }));
                            }
                        }
                        return;
                    }, TaskCreationOptions.LongRunning);
                    tasks.Add(task);
                    // Starts are spaced 100 ms apart. Only the start page is queued at first, so a
                    // worker that finds the queue empty six times in a row exits, even while the
                    // first page is still being checked.
                    System.Threading.Thread.Sleep(100);
                }

                // Polls every 100 ms. The run ends when every worker task has completed, or at
                // once on cancellation, without waiting for workers still inside a page check.
                while (!EndOfCheck) {
                    System.Threading.Thread.Sleep(100);
                    bool allComplete = true;
                    foreach (Task task in tasks) {
                        if (task.IsCompleted == false) {
                            allComplete = false;
                            break;
                        }
                    }
                    if (runTokenSource.IsCancellationRequested)
                        allComplete = true;

                    EndOfCheck = allComplete;
                }

                // The log line tells a cancelled run apart from one that ran out of pages.
                if (runTokenSource.IsCancellationRequested)
                    Logger.AddToActivityLog("Task stopped by user.");
                else
                    Logger.AddToActivityLog("Search complete.");

                //done
                GUIManager.EnableGUIForRun();

                return;
            }, tokenSource.Token);

            // Label task: twice a second it copies the shared counters and the elapsed time into
            // the labels, until the run is cancelled or EndOfCheck is set.
            System.Threading.Tasks.Task.Run(() => {
                DateTime WhenStarted = DateTime.UtcNow;
                while (true) {
                    System.Threading.Thread.Sleep(500);
                    if (runTokenSource.IsCancellationRequested) {
                        Logger.AddToActivityLog("Tasks stopped by user.");
                        break;
                    }

                    if (EndOfCheck) {
                        Logger.AddToActivityLog("Crawl complete.");
                        break;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        // Hours come from TotalHours, so a 26-hour run shows "26". Minutes and
                        // seconds are the 0–59 components.
                        TimeSpan t = DateTime.UtcNow - WhenStarted;

                        string hours = ((int)t.TotalHours).ToString();
                        string minutes = t.Minutes.ToString();
                        string seconds = t.Seconds.ToString();

                        // Each part is padded to two digits, so 1 h 5 min 9 s shows as "01:05:09".
                        if (hours.Length == 1)
                            hours = "0" + hours;
                        if (minutes.Length == 1)
                            minutes = "0" + minutes;
                        if (seconds.Length == 1)
                            seconds = "0" + seconds;

                        // PagesCrawledCounter is read as it stands, so the label may trail a page
                        // that is finishing at that moment.
                        PagesCrawled.Content = "Pages crawled: " + PagesCrawledCounter.ToString();
                        ImagesFoundCounterLabel.Content = "Images found: " + DataHolder.ImagesFound.ToString();
                        RunDuration.Content = String.Format("Run duration: {0}:{1}:{2}", hours, minutes, seconds);
                    }));
                }
            }, tokenSource.Token);
        }

        /// <summary>
        /// Does the same as StopCheck: logs, turns the logger off, cancels the current run and
        /// re-enables the GUI.
        /// </summary>
        private void StopCheckButton_Click(object sender, RoutedEventArgs e) {
            Logger.AddToActivityLog("Tasks stopped by user");
            Logger.LoggerOn = false;
            tokenSource.Cancel();
            GUIManager.EnableGUIForRun();
        }

        /// <summary>
        /// Exports the grid's rows as CSV; an empty grid shows an error and writes nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            if (ResultsGrid.Items.Count == 0) {
                new ShowErrors(this, new List<String>() { "There are no results to export" });
                return;
            }
            // The header row names the four grid columns, in the same order the rows are written
            // below. Text fields are quoted like the header, with inner quotes doubled, so a comma
            // in a URL or an issue stays in its column.
            string fileString = "\"ID\",\"Page URL\",\"Image URL\",\"Issue\"\r\n";
            // The ID is written unquoted as a number. Rows follow grid order, so the newest
            // problems come first, and the whole file is built in memory before the dialog opens.
            foreach (ImageProblem ImageProblem in ResultsGrid.Items)
                fileString = fileString + ImageProblem.ImageProblemId.ToString() + ",\"" + ImageProblem.URLAddress.Replace("\"", "\"\"") + "\",\"" + ImageProblem.URLForImage.Replace("\"", "\"\"") + "\",\"" + ImageProblem.Issue.Replace("\"", "\"\"") + "\"\r\n";

            // The suggested name is "Results" with ".csv" as the default extension.
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Results";
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "Comma Separated Values (.csv)|*csv";

            // ShowDialog returns a nullable bool, and only true writes the file. WriteAllText
            // replaces any existing file at that path.
            if (saveFileDialog.ShowDialog() == true)
                File.WriteAllText(saveFileDialog.FileName, fileString);
        }
    }
}
