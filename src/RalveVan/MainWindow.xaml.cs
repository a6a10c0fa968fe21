/*
 * Runs a game launcher window that downloads a server file list, compares it with the list saved
 * after the last finished update, and moves a single play button through checking, install,
 * update, retry and play states. On load it runs the update check first and then the news fetch,
 * because the news cache path depends on the folder the check selects. The check fills
 * filesToDownload, serverGameInfo and the raw server XML. PerformUpdate then streams those files
 * into the game folder, unpacks archives, and only afterwards saves the raw XML as the new local
 * list. The flags updateAvailable and updateCheckFailed are shared by the check, update, launch
 * and uninstall paths, and they decide what a click on the play button does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Shell32;

namespace RalveVan
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Endpoint for the JSON news feed read by LoadNews. The feed is parsed into
        /// LauncherApiResponse, and only its latest-news list is used.
        /// </summary>
        private const string NEWS_API_URL = "https://game-portal.example/api/launcher";

        /// <summary>
        /// Shared base for the update list and for every file download. PerformUpdate appends only
        /// the entry's Name, so each entry's Path affects where the file is stored locally, not
        /// where it is fetched from.
        /// </summary>
        private const string UPDATE_BASE_URL = "https://cdn.publisher.example/window/";
        private const string UPDATE_LIST_FILENAME = "UpdateList.xml";
        private const string NEWS_CACHE_FILENAME = "news_cache.json";

        private const string TOPUP_URL = "https://pay.publisher.example/Payment?Game=game";
        private const string REGISTER_URL = "https://id.publisher.example/Account/Register";
        private const string NEWS_MORE_URL = "https://publisher.example/news";
        private const string WEBSITE_URL = "https://game-portal.example";
        private const string TIKTOK_URL = "https://www.tiktok.com/@gameportal";
        private const string FACEBOOK_URL = "https://www.facebook.com/gameportal";
        private const string YOUTUBE_URL = "https://www.youtube.com/@gameportal";
        private const string SUPPORT_URL = "https://support.publisher.example/";

        /// <summary>
        /// Ends with an open query parameter so callers can append a changing token.
        /// CheckForUpdates appends DateTime.Now.Ticks, so each request has a distinct query string.
        /// </summary>
        private const string UPDATE_LIST_URL = UPDATE_BASE_URL + UPDATE_LIST_FILENAME + "?v=";

        /// <summary>
        /// Start-up placeholders. CheckForUpdates replaces both with values from the server list
        /// before any download or launch uses them.
        /// </summary>
        private string gameCodename = "game";
        private string serverGameExeName = "game.exe";
        /// <summary>
        /// Equals baseDirectory until a check succeeds, and then becomes baseDirectory plus the
        /// server code name. The uninstall guard depends on this difference.
        /// </summary>
        private string gameDirectory = "";

        private string newsMoreUrl = NEWS_MORE_URL;

        /// <summary>
        /// Together with updateCheckFailed, this decides the play button action. A failed check
        /// wins over a pending update, and if neither flag is set the game is launched.
        /// </summary>
        private bool updateAvailable = false;
        private bool updateCheckFailed = false;
        /// <summary>
        /// Polled by the download loop in PerformUpdate and toggled by PauseResumeButton_Click.
        /// </summary>
        private bool _isDownloadPaused = false;

        private HttpClient httpClient;
        private List<FileEntry> filesToDownload;
        private GameInfo serverGameInfo;
        /// <summary>
        /// Raw text of the last downloaded update list. PerformUpdate writes it unchanged as the
        /// local list, so the saved file matches the server copy exactly.
        /// </summary>
        private string serverXmlContent;

        private string localXmlPath;
        private string gameExePath;
        private string baseDirectory;

        /// <summary>
        /// Used after a shortcut is created so the desktop view picks up the new file.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern void SHChangeNotify(uint wEventId, uint uFlags, string dwItem1, string dwItem2);
        /// <summary>
        /// Shell event code for a created item, used with a flag saying the item arguments are path
        /// strings.
        /// </summary>
        private const uint SHCNE_CREATE = 0x00000002;
        private const uint SHCNF_PATH = 0x00000005;

        public MainWindow()
        {
            InitializeComponent();
            // One HttpClient serves the update list, the background image, the news feed and all
            // file downloads.
            httpClient = new HttpClient();
            filesToDownload = new List<FileEntry>();

            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Every launcher file lives under a folder in the user profile. The folder is created
            // before Logger.Init, which is given this path.
            baseDirectory = Path.Combine(userProfile, "Caldalio");
            Directory.CreateDirectory(baseDirectory);
            Logger.Init(baseDirectory);

            gameDirectory = baseDirectory;
            // Provisional paths based on the placeholder names. CheckForUpdates recomputes them
            // inside the per-game folder.
            localXmlPath = Path.Combine(gameDirectory, UPDATE_LIST_FILENAME);
            gameExePath = Path.Combine(gameDirectory, serverGameExeName);

            // Lets a left-button press anywhere on the window drag it.
            MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
            {
                if (e.ChangedButton == MouseButton.Left) DragMove();
            };

            Loaded += MainWindow_Loaded;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The order matters: the news cache path is built from gameDirectory, which only
            // points into the game folder after this check succeeds.
            await RunUpdateCheck();
            await LoadNews();
        }

        /// <summary>
        /// Resets both flags and disables the button while checking, then picks one of four states.
        /// If an update is pending and the exe exists, the button offers an update; if the exe is
        /// missing, it offers an install. If no update is pending and the exe exists, the button
        /// offers play. If no update is pending but the exe is missing, or if the list could not be
        /// fetched, the button offers a retry.
        /// </summary>
        private async Task RunUpdateCheck()
        {
            updateCheckFailed = false;
            updateAvailable = false;
            UpdatePlayButtonToChecking();

            if (await CheckForUpdates())
            {
                // Only reached when serverGameInfo was just assigned, so the title, shortcut and
                // background come from the fresh list.
                UpdateGameUI(serverGameInfo);

                bool gameFilesExist = File.Exists(gameExePath);

                if (updateAvailable)
                {
                    if (gameFilesExist)
                        UpdatePlayButtonToUpdate();
                    else
                        UpdatePlayButtonToInstall();
                }
                else
                {
                    if (gameFilesExist)
                        UpdatePlayButtonToPlay();
                    else
                    {
                        // The list matched but the exe is absent. Setting the failed flag makes
                        // the next click re-run the check instead of launching.
                        updateCheckFailed = true;
                        UpdatePlayButtonToRetry("Lỗi File Game");
                    }
                }
            }
            else
            {
                updateCheckFailed = true;
                UpdatePlayButtonToRetry("THỬ LẠI");
            }
        }

        /// <summary>
        /// Returns false on any exception or on a list with no code name. The caller then shows
        /// retry; it does not treat this as "no update".
        /// </summary>
        private async Task<bool> CheckForUpdates()
        {
            try
            {
                string urlWithCacheBust = UPDATE_LIST_URL + DateTime.Now.Ticks;
                GameInfo downloadedGameInfo = await DownloadGameInfo(urlWithCacheBust);

                if (downloadedGameInfo == null || string.IsNullOrWhiteSpace(downloadedGameInfo.CodeName))
                    return false;

                serverGameInfo = downloadedGameInfo;
                gameCodename = serverGameInfo.CodeName;
                serverGameExeName = serverGameInfo.Exe;
                // Each game gets its own subfolder named by the server code name. The folder is
                // created now so later file and cache writes have a parent.
                gameDirectory = Path.Combine(baseDirectory, gameCodename);

                if (!Directory.Exists(gameDirectory))
                    Directory.CreateDirectory(gameDirectory);

                localXmlPath = Path.Combine(gameDirectory, UPDATE_LIST_FILENAME);
                gameExePath = Path.Combine(gameDirectory, serverGameExeName);

                // When there is no local list, an empty GameInfo is used, the same fallback
                // LoadGameInfoFromFile uses on read errors, so a missing list and a broken list
                // are handled alike.
                GameInfo localGameInfo = new GameInfo();
                if (File.Exists(localXmlPath))
                    localGameInfo = LoadGameInfoFromFile(localXmlPath);

                // Keys join each entry's GetFullPath value and MD5 with a bar, compared
                // case-insensitively. One lookup then checks both the path and the hash.
                var localFilesMap = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var f in localGameInfo.AllFiles)
                    localFilesMap.Add(f.GetFullPath() + "|" + f.MD5);

                filesToDownload.Clear();
                // A server file is queued if it is missing on disk or if its path and hash pair is
                // not in the saved list. For example, a server entry with hash X is queued when
                // the saved list holds the same path with hash Y, even though the file exists.
                foreach (var serverFile in serverGameInfo.AllFiles)
                {
                    string path = serverFile.GetFullPath();
                    bool existsLocally = File.Exists(Path.Combine(gameDirectory, path));
                    bool matchesMd5 = localFilesMap.Contains(path + "|" + serverFile.MD5);
                    if (!existsLocally || !matchesMd5)
                        filesToDownload.Add(serverFile);
                }

                // Only sets the flag and never clears it. RunUpdateCheck clears the flag before
                // each check.
                if (filesToDownload.Count > 0)
                    updateAvailable = true;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the title and the desktop shortcut inside one catch, so a shortcut failure never
        /// stops the background change.
        /// </summary>
        private void UpdateGameUI(GameInfo game)
        {
            if (game == null) return;

            try
            {
                Title = game.Name + " - v" + game.Version;
                CreateDesktopShortcut(game.Name);
            }
            catch (Exception) { }

            // Starts the background download; failures inside it are swallowed.
            if (game.Info != null && !string.IsNullOrWhiteSpace(game.Info.BackgroundUrl))
                UpdateBackground(game.Info.BackgroundUrl);
        }

        /// <summary>
        /// Writes the image to a cache file in the base folder first, then loads it from that file.
        /// </summary>
        private async Task UpdateBackground(string url)
        {
            try
            {
                byte[] imageBytes = await httpClient.GetByteArrayAsync(url + "?v=" + DateTime.Now.Ticks);
                string localBgPath = Path.Combine(baseDirectory, "background_cache.jpg");

                // FileMode.Create truncates any earlier cached image, so the last successful
                // download replaces the older one.
                using (FileStream fs = new FileStream(localBgPath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                    await fs.WriteAsync(imageBytes, 0, imageBytes.Length);

                // OnLoad reads the whole file during EndInit, so the cache file is not kept open
                // and can be overwritten next time. Freeze makes the bitmap read-only.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(localBgPath, UriKind.Absolute);
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    BackgroundImage.Source = bitmap;
                });
            }
            catch (Exception) { }
        }

        private async Task<GameInfo> DownloadGameInfo(string url)
        {
            try
            {
                // The raw text is kept before parsing so PerformUpdate can save exactly what the
                // server sent.
                serverXmlContent = await httpClient.GetStringAsync(url);
                XmlSerializer serializer = new XmlSerializer(typeof(GameInfo));
                using (StringReader reader = new StringReader(serverXmlContent))
                    return (GameInfo)serializer.Deserialize(reader);
            }
            catch (Exception)
            {
                // Cleared so a failed fetch never leaves an earlier list's text to be saved.
                serverXmlContent = null;
                return null;
            }
        }

        /// <summary>
        /// Any read or parse error returns a fresh GameInfo instead of throwing. A corrupt local
        /// list then leads to every server file being compared against nothing recorded.
        /// </summary>
        private GameInfo LoadGameInfoFromFile(string filePath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameInfo));
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    return (GameInfo)serializer.Deserialize(fileStream);
            }
            catch (Exception)
            {
                return new GameInfo();
            }
        }

        /// <summary>
        /// Looks up the parts of the button's control template by name and null-checks each one, so
        /// a template missing a part still updates the rest. Text states hide the play artwork
        /// behind an empty image and show the icon and label overlay.
        /// </summary>
        private void SetPlayButtonState(string icon, string text, bool isEnabled = true)
        {
            var template = PlayButton.Template;
            var iconBlock = template.FindName("PlayButtonIcon", PlayButton) as System.Windows.Controls.TextBlock;
            var textBlock = template.FindName("PlayButtonText", PlayButton) as System.Windows.Controls.TextBlock;
            var overlay = template.FindName("StateOverlay", PlayButton) as System.Windows.Controls.StackPanel;
            var baseImage = template.FindName("PlayBtnBase", PlayButton) as System.Windows.Controls.Image;

            if (iconBlock != null) iconBlock.Text = icon;
            if (textBlock != null) textBlock.Text = text;
            if (baseImage != null) baseImage.Source = new BitmapImage(new Uri("pack://application:,,,/assets/empty.png"));
            if (overlay != null) overlay.Visibility = Visibility.Visible;

            PlayButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Reverses SetPlayButtonState: it restores the play artwork, hides the text overlay, and
        /// always enables the button.
        /// </summary>
        private void UpdatePlayButtonToPlay()
        {
            var template = PlayButton.Template;
            var baseImage = template.FindName("PlayBtnBase", PlayButton) as System.Windows.Controls.Image;
            var overlay = template.FindName("StateOverlay", PlayButton) as System.Windows.Controls.StackPanel;

            if (baseImage != null) baseImage.Source = new BitmapImage(new Uri("pack://application:,,,/assets/play.png"));
            if (overlay != null) overlay.Visibility = Visibility.Collapsed;

            PlayButton.IsEnabled = true;
        }

        private void UpdatePlayButtonToChecking()
        {
            // The only state passed as disabled, which blocks clicks while a check is running.
            SetPlayButtonState("⌛", "Đang kiểm tra...", false);
        }

        private void UpdatePlayButtonToUpdate()
        {
            SetPlayButtonState("⬇", "Cập Nhật");
        }

        private void UpdatePlayButtonToInstall()
        {
            SetPlayButtonState("⬇", "Cài Đặt");
        }

        private void UpdatePlayButtonToRetry(string text = "THỬ LẠI")
        {
            SetPlayButtonState("🔄", text);
        }

        /// <summary>
        /// Downloads each queued file in order while showing progress, then unpacks archives. The
        /// local list is saved only after every file succeeds, so an interrupted update leaves the
        /// old list in place and the same files are queued again on the next check.
        /// </summary>
        private async Task PerformUpdate()
        {
            try
            {
                _isDownloadPaused = false;
                PlayButton.Visibility = Visibility.Collapsed;
                UpdatePanel.Visibility = Visibility.Visible;
                UpdatePauseResumeIcon();

                // The overall total comes from the sizes listed on the server and is the
                // denominator for percentage, megabyte and time-left values.
                long totalBytesToDownload = filesToDownload.Sum(f => f.FileSize);
                long totalBytesDownloaded = 0;
                int fileCount = filesToDownload.Count;

                UpdateProgressBar.Value = 0;
                DateTime downloadStartTime = DateTime.Now;

                for (int i = 0; i < fileCount; i++)
                {
                    FileEntry fileInfo = filesToDownload[i];
                    // A timestamp query is added to each request so that no two downloads share a
                    // URL.
                    string downloadUrl = UPDATE_BASE_URL + fileInfo.Name + "?v=" + DateTime.Now.Ticks;
                    string targetDirectory = Path.Combine(gameDirectory, fileInfo.Path ?? "");

                    if (!Directory.Exists(targetDirectory))
                        Directory.CreateDirectory(targetDirectory);

                    string localPath = Path.Combine(targetDirectory, fileInfo.Name);

                    // ResponseHeadersRead returns once headers arrive, so the body is streamed in
                    // 8 KB chunks instead of being held in memory.
                    using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        
                        // Uses the server's Content-Length if present, otherwise the listed size.
                        // This per-file figure is what moves the running total forward once the
                        // file is done.
                        long fileTotalBytes = response.Content.Headers.ContentLength ?? fileInfo.FileSize;
                        byte[] buffer = new byte[8192];
                        long fileBytesRead = 0;

                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (var fileStream = File.Create(localPath))
                        {
                            while (true)
                            {
                                int bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                                if (bytesRead <= 0) break;

                                // The pause check sits between reading a chunk and writing it.
                                // While paused, the response stays open and the flag is polled
                                // every 200 ms.
                                while (_isDownloadPaused)
                                    await Task.Delay(200);

                                await fileStream.WriteAsync(buffer, 0, bytesRead);
                                fileBytesRead += bytesRead;
                                long currentTotalDownloaded = totalBytesDownloaded + fileBytesRead;

                                // For example, with three files listed at 50 MB each (150 MB
                                // total) and 75 MB received so far, the bar shows 50. A zero total
                                // shows 0 rather than dividing by zero.
                                double percentage = totalBytesToDownload > 0 ? (double)currentTotalDownloaded / totalBytesToDownload * 100 : 0;
                                UpdateProgressBar.Value = percentage;
                                // Integer division truncates, so 1,572,864 bytes shows as 1 MB.
                                ProgressText.Text = string.Format("Đã tải {0}mb / {1}mb", currentTotalDownloaded / 1024 / 1024, totalBytesToDownload / 1024 / 1024);

                                double elapsedSeconds = (DateTime.Now - downloadStartTime).TotalSeconds;
                                // For the first second, the file counter is shown instead of a
                                // time estimate, so a tiny elapsed time cannot give a wild speed.
                                if (elapsedSeconds > 1.0 && currentTotalDownloaded > 0)
                                {
                                    // Average speed since the update started. For example, 30 MB
                                    // after 10 s is 3 MB/s; with 120 MB left that gives 40 s, and
                                    // with 600 MB left it gives 200 s, shown as 3 minutes 20
                                    // seconds.
                                    long speed = (long)(currentTotalDownloaded / elapsedSeconds);
                                    long bytesRemaining = totalBytesToDownload - currentTotalDownloaded;
                                    long secondsRemaining = speed > 0 ? (bytesRemaining / speed) : 0;
                                    UpdateStatusText.Text = secondsRemaining >= 60 ? string.Format("Còn lại {0}p {1}s", secondsRemaining / 60, secondsRemaining % 60) : string.Format("Còn lại {0}s", secondsRemaining);
                                }
                                else
                                    UpdateStatusText.Text = string.Format("Đang tải ({0}/{1})...", i + 1, fileCount);
                            }
                        }
                        // Moves the base for the next file's progress, independent of how many
                        // bytes were actually read.
                        totalBytesDownloaded += fileTotalBytes;
                    }

                    if (fileInfo.IsZip)
                    {
                        UpdateStatusText.Text = "Đang giải nén: " + fileInfo.Name;
                        try
                        {
                            // After extraction, the archive is replaced by an empty file of the
                            // same name. The next check then finds the path on disk and, with the
                            // hash in the saved list, does not queue it again.
                            ExtractZipFileWithOverwrite(localPath, targetDirectory);
                            File.Delete(localPath);
                            File.Create(localPath).Dispose();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Lỗi khi giải nén " + fileInfo.Name + ": " + ex.Message, "Lỗi Giải Nén", MessageBoxButton.OK, MessageBoxImage.Error);
                            // Returns before the local list is written, so the next check queues
                            // this archive again.
                            updateCheckFailed = true;
                            ShowActionButtons();
                            UpdatePlayButtonToRetry("THỬ LẠI");
                            return;
                        }
                    }
                }

                // The raw server list is saved only now. The one-second delay keeps the completion
                // message visible before the panel is hidden.
                UpdateStatusText.Text = "Hoàn tất! Đang lưu...";
                UpdateProgressBar.Value = 100;
                File.WriteAllText(localXmlPath, serverXmlContent);
                await Task.Delay(1000);

                updateAvailable = false;
                updateCheckFailed = false;
                _isDownloadPaused = false;
                filesToDownload.Clear();

                ShowActionButtons();
                UpdatePlayButtonToPlay();
            }
            catch (Exception ex)
            {
                // Handles download, HTTP status and file errors. As on the archive path, the local
                // list is not saved.
                MessageBox.Show("Lỗi cập nhật: " + ex.Message, "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
                ShowActionButtons();
                updateCheckFailed = true;
                UpdatePlayButtonToRetry("THỬ LẠI");
            }
        }

        /// <summary>
        /// Switches from the progress panel back to the play button, which the update hid when it
        /// started.
        /// </summary>
        private void ShowActionButtons()
        {
            UpdatePanel.Visibility = Visibility.Collapsed;
            PlayButton.Visibility = Visibility.Visible;
        }

        private void UpdatePauseResumeIcon()
        {
            PauseResumeLabel.Text = _isDownloadPaused ? "▶ Tiếp tục" : "⏸ Dừng";
        }

        /// <summary>
        /// Built on each read from the current gameDirectory, so the cache lands in the game folder
        /// once a check has succeeded and in the base folder otherwise.
        /// </summary>
        private string NewsCachePath
        {
            get { return Path.Combine(gameDirectory, NEWS_CACHE_FILENAME); }
        }

        /// <summary>
        /// Keeps at most four entries that have a title and a well-formed absolute link. An empty
        /// category gets a default label. The cache is written only when at least one item
        /// survives; otherwise the fallback path is used.
        /// </summary>
        private async Task LoadNews()
        {
            try
            {
                string json = await httpClient.GetStringAsync(NEWS_API_URL);
                var response = JsonSerializer.Deserialize<LauncherApiResponse>(json);
                var latestNews = response?.Data?.NewsLatest;

                if (response?.Success == true && latestNews != null)
                {
                    var news = latestNews
                        .Where(n => !string.IsNullOrWhiteSpace(n.Title)
                                 && !string.IsNullOrWhiteSpace(n.Link)
                                 && Uri.IsWellFormedUriString(n.Link, UriKind.Absolute))
                        .Take(4)
                        .Select(n => new NewsItem
                        {
                            Category = string.IsNullOrWhiteSpace(n.CategoryName) ? "Tin tức" : n.CategoryName,
                            Title    = n.Title,
                            Date     = n.PublishedDate,
                            Url      = n.Link
                        })
                        .ToList();

                    if (news.Any())
                    {
                        NewsItemsControl.ItemsSource = news;
                        SaveNewsCache(news);
                        return;
                    }
                }

                LoadFallbackNews();
            }
            catch (Exception)
            {
                LoadFallbackNews();
            }
        }

        /// <summary>
        /// Prefers the last cached feed. LoadNewsCache returns null for a missing, unreadable or
        /// empty cache, and then the built-in list is used.
        /// </summary>
        private void LoadFallbackNews()
        {
            NewsItemsControl.ItemsSource = LoadNewsCache() ?? GetFallbackNews();
        }

        private void SaveNewsCache(List<NewsItem> news)
        {
            try { File.WriteAllText(NewsCachePath, JsonSerializer.Serialize(news)); }
            catch (Exception) { }
        }

        private List<NewsItem> LoadNewsCache()
        {
            try
            {
                if (File.Exists(NewsCachePath))
                {
                    var news = JsonSerializer.Deserialize<List<NewsItem>>(File.ReadAllText(NewsCachePath));
                    if (news != null && news.Any()) return news;
                }
            }
            catch (Exception) { }
            return null;
        }

        private List<NewsItem> GetFallbackNews()
        {
            return new List<NewsItem>
            {
                new NewsItem { Category = "Tin tức", Title = "Trang chủ", Date = "26/06", Url = WEBSITE_URL },
                new NewsItem { Category = "Tin tức", Title = "Đăng ký nhanh",   Date = "26/06", Url = REGISTER_URL },
                new NewsItem { Category = "Tin tức", Title = "Facebook",    Date = "26/06", Url = FACEBOOK_URL },
                new NewsItem { Category = "Tin tức", Title = "Hỗ trợ",         Date = "26/06", Url = SUPPORT_URL }
            };
        }

        /// <summary>
        /// Marks the press as handled so it stops at the news item instead of bubbling toward the
        /// window's drag handler.
        /// </summary>
        private void NewsItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void NewsItem_Click(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                // Each news element carries its link in Tag. A non-string Tag is ignored, and
                // OpenUrl checks the string again.
                var url = element.Tag as string;
                if (url != null) OpenUrl(url);
            }
        }

        private void SeeMoreNews_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(newsMoreUrl);
        }

        /// <summary>
        /// One button serves every state. A failed check is retried first, then a pending update is
        /// applied, and only otherwise is the game started.
        /// </summary>
        private async void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            if (updateCheckFailed)
                await RunUpdateCheck();
            else if (updateAvailable)
                await PerformUpdate();
            else
                LaunchGame();
        }

        private void LaunchGame()
        {
            try
            {
                if (File.Exists(gameExePath))
                {
                    // The working directory is set to the game folder so the exe starts next to
                    // its data. The launcher shuts down right after a successful start.
                    Process.Start(new ProcessStartInfo { FileName = gameExePath, WorkingDirectory = gameDirectory });
                    Application.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show("Không tìm thấy file thực thi! Vui lòng thử lại.", "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
                    // A missing exe puts the button into retry, so the next click re-runs the full
                    // check.
                    updateCheckFailed = true;
                    UpdatePlayButtonToRetry("THỬ LẠI");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Lỗi khởi động: " + ex.Message, "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(REGISTER_URL);
        }

        private void TopUp_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(TOPUP_URL);
        }

        private void PauseResumeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only flips the flag. The download loop notices it the next time it checks between
            // chunks.
            _isDownloadPaused = !_isDownloadPaused;
            UpdatePauseResumeIcon();

            if (!_isDownloadPaused)
                UpdateStatusText.Text = "Đang tiếp tục tải...";
        }

        private async void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Refused while the progress panel is showing, so files are not deleted under an
            // active download.
            if (UpdatePanel.Visibility == Visibility.Visible)
            {
                MessageBox.Show("Đang tải dữ liệu, không thể gỡ cài đặt lúc này.", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Before a successful check, gameDirectory is still the base folder, which also holds
            // the log and background cache. Comparing full paths with trailing backslashes removed
            // stops a delete of that shared folder.
            if (string.IsNullOrWhiteSpace(gameDirectory) || string.Equals(Path.GetFullPath(gameDirectory).TrimEnd('\\'), Path.GetFullPath(baseDirectory).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("Chưa xác định được thư mục để gỡ.", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!Directory.Exists(gameDirectory))
            {
                MessageBox.Show("Game chưa được cài đặt.", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MessageBoxResult confirm = MessageBox.Show(
                "Bạn có chắc muốn gỡ cài đặt?\n\nToàn bộ dữ liệu \n" + serverGameInfo.Name + " sẽ bị xoá.",
                "Xác nhận gỡ cài đặt",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (confirm != MessageBoxResult.Yes)
                return;

            try
            {
                // Deletes the game folder recursively, including the saved list and news cache.
                // The message shown on failure asks the player to close the game first.
                Directory.Delete(gameDirectory, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Không thể gỡ cài đặt: " + ex.Message + "\n\nVui lòng đóng game nếu đang chạy rồi thử lại.", "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("Đã gỡ cài đặt thành công.", "Hoàn tất", MessageBoxButton.OK, MessageBoxImage.Information);

            updateAvailable = false;
            updateCheckFailed = false;
            // Re-checks after removal. If the server list is reachable, every file is queued again
            // and the exe is gone, so the button offers an install.
            await RunUpdateCheck();
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void WebsiteButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(WEBSITE_URL);
        }

        private void FacebookButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(FACEBOOK_URL);
        }

        private void YouTubeButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(YOUTUBE_URL);
        }

        private void TikTokButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(TIKTOK_URL);
        }

        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl(SUPPORT_URL);
        }

        /// <summary>
        /// Ignores blank text and anything that is not an absolute URI. UseShellExecute lets the
        /// shell open the address with its registered handler instead of running it as a program
        /// path.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute)) return;
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Không thể mở link: " + ex.Message, "Lỗi", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExtractZipFileWithOverwrite(string sourceArchiveFileName, string destinationDirectoryName)
        {
            // A trailing separator is added so the prefix test below matches whole folder names.
            // For example, a root of C:\g\data\ rejects C:\g\data2\x.
            string destinationRoot = Path.GetFullPath(destinationDirectoryName);
            if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                destinationRoot += Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Each entry name is resolved against the root. An entry that lands outside it
                    // throws, which stops extraction and is reported by PerformUpdate's archive
                    // catch.
                    string fullPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                    if (!fullPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Đường dẫn nằm ngoài thư mục giải nén: " + entry.FullName);
                    string directory = Path.GetDirectoryName(fullPath);
                    if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                    // Folder entries have an empty Name, so only their directory is created. File
                    // entries overwrite existing files.
                    if (!string.IsNullOrEmpty(entry.Name)) entry.ExtractToFile(fullPath, true);
                }
            }
        }

        /// <summary>
        /// Does nothing if a shortcut with the launcher's name is already on the desktop or the
        /// running assembly has no location. Every failure is swallowed.
        /// </summary>
        private void CreateDesktopShortcut(string launcherName)
        {
            Shell32.Shell shell = null;
            Shell32.Folder folder = null;
            Shell32.FolderItem folderItem = null;
            ShellLinkObject link = null;
            string tempPath = null;

            try
            {
                string desktop  = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string finalPath = Path.Combine(desktop, launcherName + ".lnk");

                if (File.Exists(finalPath)) return;

                string launcherExe = Assembly.GetExecutingAssembly().Location;
                if (string.IsNullOrEmpty(launcherExe)) return;

                // A zero-byte file with a random name is created first, because the shell folder
                // must find an existing item before it can edit that item as a link.
                tempPath = Path.Combine(desktop, Guid.NewGuid().ToString("N") + ".lnk");

                File.WriteAllBytes(tempPath, new byte[0]);

                shell = new Shell32.Shell();
                folder = shell.NameSpace(desktop);
                folderItem = folder.ParseName(Path.GetFileName(tempPath));

                // If the shell cannot find the temp file, the method returns and the finally block
                // deletes it.
                if (folderItem == null) return;

                link = (ShellLinkObject)folderItem.GetLink;
                link.Path            = launcherExe;
                link.Description     = "Shortcut for " + launcherName;
                link.WorkingDirectory = Path.GetDirectoryName(launcherExe);
                link.SetIconLocation(launcherExe, 0);
                link.Save(Type.Missing);

                // Rename after the link file is fully written — Explorer only sees the final name.
                File.Move(tempPath, finalPath);
                // Tells the shell that a file was created at the final path.
                SHChangeNotify(SHCNE_CREATE, SHCNF_PATH, finalPath, null);
            }
            catch (Exception) { }
            finally
            {
                // Releases the COM objects in the reverse order of creation.
                if (link != null)       Marshal.ReleaseComObject(link);
                if (folderItem != null) Marshal.ReleaseComObject(folderItem);
                if (folder != null)     Marshal.ReleaseComObject(folder);
                if (shell != null)      Marshal.ReleaseComObject(shell);
                // The temp file only remains if something failed before the rename, so a partial
                // link is not left on the desktop.
                if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
                {
                    try { File.Delete(tempPath); } catch { }
                }
            }
        }
    }
}
