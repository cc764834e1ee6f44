/*
 * Replaces an installed program with files from a staging folder and then relaunches it. The
 * constructor takes the source folder, target folder, executable name and a process id, and the
 * Loaded event starts RunUpdateAsync. That method waits up to ten seconds for the given process to
 * exit and pauses briefly. It then copies the source tree over the target on a worker thread and
 * starts the executable from the target folder. The application shuts down at the end in every
 * case, after showing a message box on error or when the executable is missing.
 */
using System;
using System.Windows;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;

namespace RalreVia.Views
{
    public partial class UpdaterWindow : Window
    {
        private readonly string _sourceDir;
        private readonly string _targetDir;
        private readonly string _restartExe;
        /// <summary>
        /// A value of zero or less skips waiting for a process entirely.
        /// </summary>
        private readonly int _waitPid;

        public UpdaterWindow(string sourceDir, string targetDir, string restartExe, int waitPid)
        {
            InitializeComponent();
            _sourceDir = sourceDir;
            _targetDir = targetDir;
            _restartExe = restartExe;
            _waitPid = waitPid;
            
            Loaded += UpdaterWindow_Loaded;
        }

        /// <summary>
        /// This async void handler cannot let exceptions escape unnoticed, so RunUpdateAsync
        /// catches them itself.
        /// </summary>
        private async void UpdaterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await RunUpdateAsync();
        }

        private async Task RunUpdateAsync()
        {
            try
            {
                // 1. 等待主程序退出
                StatusText.Text = "等待主程序关闭...";
                if (_waitPid > 0)
                {
                    try 
                    {
                        // This call throws ArgumentException when no process has this id, for
                        // example because it has already exited; that exception is swallowed, so
                        // copying still goes ahead.
                        var process = Process.GetProcessById(_waitPid);
                        if (process != null)
                        {
                            // After ten seconds, WaitAsync throws TimeoutException and stops
                            // waiting, but the process is left running and copying proceeds
                            // anyway.
                            await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(10));
                        }
                    }
                    catch (ArgumentException) { }
                    catch (TimeoutException) { }
                    catch (Exception) { }
                }

                // 2. 额外等待 1 秒确保文件句柄释放（如 Velopack 或其他钩子）
                await Task.Delay(1000);

                // 3. 开始复制
                StatusText.Text = "正在复制文件...";
                // Runs on a worker thread because CopyDirectory blocks with Thread.Sleep between
                // retries; the status text assignments stay on the UI thread.
                await Task.Run(() => CopyDirectory(_sourceDir, _targetDir));

                // 4. 启动新版本
                StatusText.Text = "正在启动...";
                await Task.Delay(500);
                
                // The executable name is resolved against the target folder, but if it is rooted,
                // Path.Combine returns it unchanged.
                var exePath = Path.Combine(_targetDir, _restartExe);
                if (File.Exists(exePath))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        UseShellExecute = true,
                        WorkingDirectory = _targetDir
                    });
                }
                else
                {
                    MessageBox.Show($"找不到启动文件: {exePath}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // 5. 退出
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"更新过程中发生错误: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Copies all files first and then recurses into each subfolder, overwriting existing
        /// files. A missing source folder throws, and RunUpdateAsync reports it.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException($"Source directory not found: {dir.FullName}");
            }

            Directory.CreateDirectory(destinationDir);

            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                
                // 重试机制
                int retries = 5;
                // Each file gets five attempts with 500 ms pauses in between, so a locked file
                // adds about two seconds before the last IOException is rethrown. Other exception
                // types are not retried.
                while (retries > 0)
                {
                    try
                    {
                        file.CopyTo(targetFilePath, true);
                        break;
                    }
                    catch (IOException)
                    {
                        retries--;
                        if (retries == 0) throw;
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }

            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }
    }
}
