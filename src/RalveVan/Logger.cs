using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;

namespace RalveVan
{
    /// <summary>
    /// Ghi log để debug. Chỉ hoạt động khi build DEBUG; ở bản build khác mọi lời gọi
    /// bị trình biên dịch bỏ đi.
    ///
    /// Log được ghi nối vào file launcher_debug.txt trong thư mục truyền cho Init.
    /// Nếu thư mục không ghi được, Init thất bại im lặng và log bị bỏ qua.
    ///
    /// API gồm Init / Info / Warn / Error.
    /// </summary>
    internal static class Logger
    {
        private static string _path;
        private static bool _ready;

        [Conditional("DEBUG")]
        public static void Init(string directory)
        {
            try
            {
                Directory.CreateDirectory(directory);
                _path = Path.Combine(directory, "launcher_debug.txt");
                // Set before the header write below, because WriteLine drops everything while
                // _ready is false. If CreateDirectory throws, it stays false.
                _ready = true;

                var version = Assembly.GetExecutingAssembly().GetName().Version;
                WriteLine("INFO", $"================ Phiên mới: {DateTime.Now:yyyy-MM-dd HH:mm:ss} (v{version}) ================");

                // Each Init call adds another handler, so Init should run once per process or
                // unhandled errors are logged more than once.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                    Error("UNHANDLED: " + e.ExceptionObject);

                // Application.Current is null when Init runs before the WPF Application exists; UI
                // thread exceptions then go unlogged.
                if (Application.Current != null)
                {
                    Application.Current.DispatcherUnhandledException += (s, e) =>
                        Error("UI UNHANDLED: " + e.Exception);
                }
            }
            catch
            {
                // A failure after _ready was set also turns logging off, so later calls become
                // silent no-ops.
                _ready = false;
            }
        }

        // --- Các mức log ---

        [Conditional("DEBUG")]
        public static void Info(string message) => WriteLine("INFO", message);

        [Conditional("DEBUG")]
        public static void Warn(string message) => WriteLine("WARN", message);

        [Conditional("DEBUG")]
        public static void Error(string message, Exception ex = null)
        {
            if (ex == null)
            {
                WriteLine("ERROR", message);
                return;
            }

            // The message goes on the first line and the exception's ToString, with its stack
            // trace, on the next.
            var sb = new StringBuilder(message);
            sb.AppendLine();
            sb.Append(ex);
            WriteLine("ERROR", sb.ToString());
        }

        private static readonly object _gate = new object();

        /// <summary>Ghi thực tế. Tuyệt đối không ném exception ra ngoài.</summary>
        private static void WriteLine(string level, string message)
        {
            // Calls made before Init, or after it failed, are dropped without error.
            if (!_ready) return;

            try
            {
                // Tuần tự hóa các thread ghi vào cùng một file.
                lock (_gate)
                {
                    File.AppendAllText(
                        _path,
                        $"[{DateTime.Now:HH:mm:ss.fff}] [{level}] {message}{Environment.NewLine}",
                        Encoding.UTF8);
                }
            }
            catch
            {
                // Log không bao giờ được phép làm crash ứng dụng.
            }
        }
    }
}
