/*
 * Holds the settings screen: the stored KAC choice and the update check. CheckForUpdates fetches
 * the newest version and compares it with this assembly's version. When it is newer,
 * InstallUpdateAsync downloads the zip to the temp folder while a progress window shows. It then
 * unpacks the zip and starts the new RalreVia.exe with the "--update" arguments that App.OnStartup
 * reads, and shuts this process down. Failures at each step end as a message in UpdateMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;
using RalreVia.Views;

namespace RalreVia.ViewModels
{
    public partial class SettingsViewModel : ObservableObject
    {
        private readonly MainViewModel _mainViewModel;
        private readonly ApiService _apiService = new();

        /// <summary>
        /// The choice the welcome prompt stores; an unanswered prompt shows as off.
        /// </summary>
        [ObservableProperty] private bool _runKACOnStartup;
        [ObservableProperty] private string? _updateMessage;
        [ObservableProperty] private bool _isCheckingUpdate;

        private static readonly Version? AppVersion = typeof(SettingsViewModel).Assembly.GetName().Version;

        public string CurrentVersion => AppVersion?.ToString(3) ?? "";

        public SettingsViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // Setting the field directly skips OnRunKACOnStartupChanged, so opening the screen
            // writes nothing to the settings file.
            _runKACOnStartup = SettingsService.GetRunKACOnStartup() == true;
        }

        /// <summary>
        /// Each toggle rewrites the settings file at once.
        /// </summary>
        partial void OnRunKACOnStartupChanged(bool value) => SettingsService.SetRunKACOnStartup(value);

        [RelayCommand]
        private async Task CheckForUpdates()
        {
            IsCheckingUpdate = true;
            UpdateMessage = "正在检查更新...";
            var info = await _apiService.GetUpdateInfoAsync();
            IsCheckingUpdate = false;
            if (info == null || !Version.TryParse(info.Version, out var latest))
            {
                UpdateMessage = "检查更新失败，请稍后重试";
                return;
            }
            // Version ordering decides this. A published "1.2.4" beats an assembly 1.2.3.0. A
            // published "1.2.3" parses with an undefined revision, which compares below 0, so it
            // counts as not newer than 1.2.3.0.
            if (latest <= AppVersion)
            {
                UpdateMessage = $"当前已是最新版本 ({CurrentVersion})";
                return;
            }
            UpdateMessage = $"发现新版本 {info.Version}，正在下载...";
            await InstallUpdateAsync(info);
        }

        /// <summary>
        /// Downloads and unpacks the new version, then starts its RalreVia.exe in update mode to
        /// copy itself over this folder once this process has shut down.
        /// </summary>
        private async Task InstallUpdateAsync(UpdateInfo info)
        {
            var progressWindow = new UpdateProgressWindow { Owner = Application.Current.MainWindow };
            progressWindow.Show();
            // The zip always goes to the same temp file name, and each download overwrites it.
            var zipPath = Path.Combine(Path.GetTempPath(), "RalreVia_update.zip");
            var ok = await _apiService.DownloadFileAsync(info.Url, zipPath, progressWindow.UpdateProgress);
            progressWindow.Close();
            if (!ok)
            {
                UpdateMessage = "下载更新失败";
                return;
            }
            try
            {
                var folder = Path.Combine(Path.GetTempPath(), "RalreVia_update");
                // The earlier unpacked folder is removed first, because ExtractToDirectory throws
                // when a file it would write already exists.
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                ZipFile.ExtractToDirectory(zipPath, folder);
                var startInfo = new ProcessStartInfo(Path.Combine(folder, "RalreVia.exe")) { WorkingDirectory = folder };
                // The order matches what App.OnStartup reads: source folder, target folder, the
                // exe to restart and the process id to wait for. ArgumentList passes each item as
                // one argument, so paths that contain spaces stay whole.
                foreach (var arg in new[] { "--update", folder, Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory), "RalreVia.exe", Environment.ProcessId.ToString() })
                {
                    startInfo.ArgumentList.Add(arg);
                }
                Process.Start(startInfo);
                // Shutting down ends the process whose id the new instance was given to wait for.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                UpdateMessage = $"安装更新失败: {ex.Message}";
            }
        }

        [RelayCommand]
        private void GoBack() => _mainViewModel.NavigateToProfile();
    }
}
