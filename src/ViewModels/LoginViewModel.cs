/*
 * Drives the Steam login screen: it finds the user logged into the local Steam client, shows that
 * user's avatar, and on Login hands the identity to the shared MainViewModel and navigates to the
 * server list. The constructor either reuses an identity MainViewModel already holds or runs
 * CheckSteamStatus, then starts a polling loop and subscribes to MainViewModel changes.
 * CheckSteamStatus fills CurrentUser and IsSteamRunning and fetches the avatar from the local
 * cache first, then by download. IsVip and VipLabelText read through to MainViewModel and are
 * re-raised here when it changes them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Helpers;
using RalreVia.Models;

namespace RalreVia.ViewModels
{
    public partial class LoginViewModel : ObservableObject
    {
        /// <summary>
        /// Shared session state: this screen reads the identity from it at start and writes it back
        /// in Login.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        [ObservableProperty]
        private string _statusMessage = "正在检测 Steam...";
        [ObservableProperty] private bool _isSteamRunning;
        [ObservableProperty] private SteamUser _currentUser;
        [ObservableProperty] private string _honorLabel;

        [ObservableProperty] private BitmapImage _avatarImage;
        [ObservableProperty] private bool _isAvatarLoading;

        /// <summary>
        /// Path of the avatar file found in or written to the cache; Login copies it to
        /// MainViewModel only when it is non-empty.
        /// </summary>
        private string _cachedAvatarPath; 

        public bool IsVip => _mainViewModel.IsVip;
        public string VipLabelText => _mainViewModel.VipLabelText;

        /// <summary>
        /// Checked on each loop pass and set false only by Login, so the loop ends after its
        /// current delay.
        /// </summary>
        private bool _isAutoCheckRunning = true;

        public LoginViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;

            // A non-empty SteamId means a user was already chosen, so the screen is filled from
            // MainViewModel without querying Steam.
            if (!string.IsNullOrEmpty(_mainViewModel.SteamId))
            {
                IsSteamRunning = true;
                CurrentUser = new SteamUser
                {
                    SteamID = _mainViewModel.SteamId,
                    PersonaName = _mainViewModel.CurrentUserNickname 
                };
                HonorLabel = _mainViewModel.CurrentUserHonor;
                StatusMessage = "点击头像进行登录"; 

                if (!string.IsNullOrEmpty(_mainViewModel.CurrentUserAvatar))
                {
                    LoadAvatarFromPath(_mainViewModel.CurrentUserAvatar);
                }
            }
            else
            {
                CheckSteamStatus();
            }

            // The loop runs in both branches, but it only re-checks while IsSteamRunning is false.
            StartAutoCheckLoop();

            _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        }

        private void OnMainViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Either change means a new avatar file may be on disk, so it is reloaded from the
            // current path.
            if (e.PropertyName == nameof(MainViewModel.AvatarLastUpdated) ||
                e.PropertyName == nameof(MainViewModel.CurrentUserAvatar))
            {
                if (!string.IsNullOrEmpty(_mainViewModel.CurrentUserAvatar))
                {
                    // Invoke runs the load on the dispatcher thread and blocks the raiser until it
                    // finishes.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LoadAvatarFromPath(_mainViewModel.CurrentUserAvatar);
                    });
                }
            }
            else if (e.PropertyName == nameof(MainViewModel.IsVip))
            {
                // A read-through property raises no change of its own, so the notification is
                // forwarded under this class's property name.
                OnPropertyChanged(nameof(IsVip));
            }
            else if (e.PropertyName == nameof(MainViewModel.VipLabelText))
            {
                OnPropertyChanged(nameof(VipLabelText));
            }
        }

        private void LoadAvatarFromPath(string path)
        {
            try
            {
                // A missing file leaves AvatarImage as it was; exceptions from reading or decoding
                // are caught with the same result.
                if (File.Exists(path))
                {
                    var bitmap = new BitmapImage();
                    using (var stream = File.OpenRead(path))
                    {
                        bitmap.BeginInit();
                        // OnLoad decodes the whole image during EndInit, so the stream can be
                        // closed right after without leaving the file open.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                    }
                    // A frozen bitmap is read-only and can be used from any thread.
                    bitmap.Freeze();
                    AvatarImage = bitmap;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void StartAutoCheckLoop()
        {
            while (_isAutoCheckRunning)
            {
                // Polls every 2000 ms until login leaves this screen.
                await Task.Delay(2000); 
                
                // Once a user is found the loop only waits; when Steam appears, the full check is
                // run on the dispatcher thread.
                if (!IsSteamRunning)
                {
                    if (SteamHelper.IsSteamRunning())
                    {
                        Application.Current.Dispatcher.Invoke(() => CheckSteamStatus());
                    }
                }
            }
        }

        private async void CheckSteamStatus()
        {
            try
            {
                StatusMessage = "正在检测 Steam...";

                // With no Steam process, user and avatar are cleared so data from an earlier check
                // is not shown.
                if (!SteamHelper.IsSteamRunning())
                {
                    StatusMessage = "请启动 Steam 客户端进行自动登录";
                    IsSteamRunning = false;
                    CurrentUser = null;
                    
                    AvatarImage = null;
                    IsAvatarLoading = false;
                    return;
                }

                string steamPath = SteamHelper.GetSteamPath();
                if (string.IsNullOrEmpty(steamPath))
                {
                    StatusMessage = "检测到 Steam 进程，但无法读取安装路径。";
                    // Here and below, CurrentUser is kept but IsSteamRunning is false, so Login
                    // does nothing and the loop tries again.
                    IsSteamRunning = false;
                    return;
                }
                var user = SteamHelper.GetLocalLoggedInUser(steamPath);
                if (user == null)
                {
                    StatusMessage = "检测到 Steam，但未找到登录用户。请登录 Steam。";
                    IsSteamRunning = false;
                    return;
                }

                CurrentUser = user;
                IsSteamRunning = true;
                
                StatusMessage = "点击头像进行登录";

                // The avatar is fetched only when none is shown, so a Retry with an image already
                // present does not reload it.
                if (AvatarImage == null)
                {
                    try
                    {
                        string cacheDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", "Avatars");
                        // Cache files live under the app folder. For SteamID 123 the JPG is
                        // Cache/Avatars/123_ralrelin.jpg. The JPG is tried before the PNG.
                        string cachePathJpg = Path.Combine(cacheDir, $"{user.SteamID}_ralrelin.jpg");
                        string cachePathPng = Path.Combine(cacheDir, $"{user.SteamID}_ralrelin.png");

                        if (File.Exists(cachePathJpg)) 
                        {
                            _cachedAvatarPath = cachePathJpg;
                            LoadAvatarFromPath(cachePathJpg);
                            return;
                        }
                        if (File.Exists(cachePathPng)) 
                        {
                            _cachedAvatarPath = cachePathPng;
                            LoadAvatarFromPath(cachePathPng);
                            return;
                        }

                        // Without a cache hit, the URL is looked up by SteamID and downloaded into
                        // the cache; if no path comes back, the image is loaded straight from the
                        // URL and _cachedAvatarPath stays empty.
                        string avatarUrl = await SteamHelper.GetAvatarUrlAsync(user.SteamID);
                        if (!string.IsNullOrEmpty(avatarUrl))
                        {
                            _cachedAvatarPath = await SteamHelper.DownloadAndCacheAvatarAsync(avatarUrl, user.SteamID);
                            
                            if (!string.IsNullOrEmpty(_cachedAvatarPath))
                            {
                                LoadAvatarFromPath(_cachedAvatarPath);
                            }
                            else
                            {
                                AvatarImage = await SteamHelper.GetAvatarImageAsync(avatarUrl);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the avatar block end here: the exception text is shown and
                // Login is disabled.
                StatusMessage = "初始化失败: " + ex.Message;
                IsSteamRunning = false;
                IsAvatarLoading = false;
            }
        }

        [RelayCommand]
        private void Login()
        {
            // Without a found user, Login does nothing.
            if (IsSteamRunning && CurrentUser != null)
            {
                _mainViewModel.SteamId = CurrentUser.SteamID;
                _mainViewModel.CurrentUserNickname = CurrentUser.PersonaName; 
                
                // Without a cache path, the avatar path MainViewModel already holds is kept.
                if (!string.IsNullOrEmpty(_cachedAvatarPath))
                {
                    _mainViewModel.CurrentUserAvatar = _cachedAvatarPath;
                }

                // This screen is left for good: a later login screen is a new instance.
                _isAutoCheckRunning = false;
                _mainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
                _mainViewModel.NavigateToServerList();
            }
        }

        [RelayCommand]
        private void Retry()
        {
            // Reruns the full check, even when a user is already shown.
            CheckSteamStatus();
        }
    }
}
