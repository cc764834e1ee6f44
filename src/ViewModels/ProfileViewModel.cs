/*
 * Backs a profile screen. On construction it loads the signed-in player's stats through
 * ApiService, using the Steam ID held by MainViewModel. It then exposes bind status, VIP expiry,
 * owned titles and daily check-in state as observable properties. Commands equip titles, check in,
 * send or query broadcast messages, copy the Steam ID, and open browser pages or modal windows.
 * MainViewModel is the shared state: it supplies the Steam ID, avatar, team and VIP label, and it
 * receives back the equipped title, the VIP expiry and the broadcast count.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;
using RalreVia.Helpers;
using RalreVia.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net.Http;
using System.Linq;
using System.Windows;

namespace RalreVia.ViewModels
{
    public partial class ProfileViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies the Steam ID, avatar and team string, and receives the VIP status, the equipped
        /// title and the broadcast count; it also performs all navigation.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Created once by the constructor and reused for every request, including the one handed
        /// to the text point manager.
        /// </summary>
        private readonly ApiService _apiService;

        /// <summary>
        /// This is only a pass-through, so it raises no change of its own; LoadProfile raises it by
        /// hand after calling MainViewModel.UpdateVipStatus.
        /// </summary>
        public string VipLabelText => _mainViewModel.VipLabelText;

        /// <summary>
        /// Replacing the profile also raises OwnedTitlesList, but changing a member of the same
        /// instance does not; that is why SetHonorAsync raises both by hand.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(OwnedTitlesList))]
        private UserProfile? _userProfile;

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private bool _isUnbound;

        /// <summary>
        /// Set only when the stats lookup reports an unbound account; OpenBindUrl launches it.
        /// </summary>
        [ObservableProperty]
        private string? _bindUrl;

        [ObservableProperty]
        private string? _errorMessage;

        /// <summary>
        /// LoadProfile sets this to true before each load and clears it only when the expiry is
        /// marked permanent or parses to a future time.
        /// </summary>
        [ObservableProperty]
        private bool _isVipExpired;

        [ObservableProperty]
        private bool _isCheckInDisabled;

        [ObservableProperty]
        private string _checkInButtonText = "签到";

        [ObservableProperty]
        private bool _isFeedbackVisible;

        [ObservableProperty]
        private string? _feedbackMessage;

        [ObservableProperty]
        private bool _isTitleSelectionVisible;

        [RelayCommand]
        private void DoNothing() { }

        [RelayCommand]
        private void ToggleTitleSelection()
        {
            IsTitleSelectionVisible = !IsTitleSelectionVisible;
        }

        /// <summary>
        /// The picker closes after the request whatever its outcome; SetHonorAsync reports any
        /// failure through its own feedback.
        /// </summary>
        [RelayCommand]
        private async Task SelectTitle(TitleItem? title)
        {
            if (title == null || UserProfile == null) return;
            
            await SetHonorAsync(title.Value);
            IsTitleSelectionVisible = false;
        }

        /// <summary>
        /// This is a pass-through with no change notification raised from this class.
        /// </summary>
        public string? UserAvatar => _mainViewModel.CurrentUserAvatar;
        
        public string? UserTeamName
        {
            get
            {
                // The team string is split on '|' into name and role. For example, "Alpha|Leader"
                // gives name Alpha and role Leader, while "Alpha" gives name Alpha and no role.
                var teamStr = _mainViewModel.CurrentUserTeam;
                if (string.IsNullOrEmpty(teamStr)) return null;
                var parts = teamStr.Split('|');
                return parts.Length > 0 ? parts[0] : teamStr;
            }
        }

        public string? UserTeamRole
        {
            get
            {
                var teamStr = _mainViewModel.CurrentUserTeam;
                if (string.IsNullOrEmpty(teamStr)) return null;
                var parts = teamStr.Split('|');
                return parts.Length > 1 ? parts[1] : null;
            }
        }
        
        /// <summary>
        /// Rebuilt on every read. The rank title, if any, comes first, followed by each
        /// comma-separated owned title, and IsInUse is set wherever the value equals CurrentTitle.
        /// </summary>
        public List<TitleItem> OwnedTitlesList
        {
            get
            {
                var list = new List<TitleItem>();
                if (UserProfile == null) return list;

                if (!string.IsNullOrEmpty(UserProfile.Rank))
                {
                    var rankTitle = UserProfile.Rank;
                    list.Add(new TitleItem 
                    { 
                        DisplayName = "段位头衔", 
                        Value = rankTitle, 
                        IsRankTitle = true,
                        IsInUse = UserProfile.CurrentTitle == rankTitle
                    });
                }

                if (!string.IsNullOrEmpty(UserProfile.OwnedTitles))
                {
                    // RemoveEmptyEntries drops empty pieces before trimming. For example, "Gold,
                    // Silver,,Bronze" yields Gold, Silver and Bronze.
                    var titles = UserProfile.OwnedTitles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => t.Trim());
                    foreach (var t in titles)
                    {
                        list.Add(new TitleItem 
                        { 
                            DisplayName = t, 
                            Value = t, 
                            IsRankTitle = false,
                            IsInUse = UserProfile.CurrentTitle == t
                        });
                    }
                }

                return list;
            }
        }

        // Shout/Dalaba
        [ObservableProperty]
        private string _shoutMessage = "";

        /// <summary>
        /// True only while ShoutAsync is in flight; query mode does not set it.
        /// </summary>
        [ObservableProperty]
        private bool _isShoutBusy;

        /// <summary>
        /// LoadProfile is async void, so the constructor returns before the profile arrives, and
        /// views see the result only through property change notifications.
        /// </summary>
        public ProfileViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _apiService = new ApiService();
            LoadProfile();
        }

        private async void LoadProfile()
        {
            // Without a Steam ID the method stops before touching the loading flags or the
            // check-in button, which keep their initial values.
            if (string.IsNullOrEmpty(_mainViewModel.SteamId))
            {
                ErrorMessage = "未找到SteamID，请先登录。";
                return;
            }

            // Clears the previous result so a reload never shows stale data; VIP counts as expired
            // until the loaded profile shows otherwise.
            IsLoading = true;
            ErrorMessage = null;
            IsUnbound = false;
            BindUrl = null;
            UserProfile = null;
            IsVipExpired = true;

            // The token is used only in the bind link, which is built when the lookup reports no
            // match.
            var token = JwtService.GenerateBindToken(_mainViewModel.SteamId);
            var profile = await _apiService.GetUserStatsAsync(_mainViewModel.SteamId);

            if (!string.IsNullOrEmpty(profile.ErrorMessage))
            {
                // The no-match error text means the Steam ID is not bound yet, so the view shows a
                // bind link carrying the token instead of an error message.
                if (profile.ErrorMessage.Contains("没有找到匹配的结果"))
                {
                    IsUnbound = true;
                    BindUrl = $"https://game.portal.example/cs2-bind?type=bind&steamid={token}";
                }
                else
                {
                    ErrorMessage = profile.ErrorMessage;
                }
            }
            else
            {
                // Fetch Text Point
                var wzd = await _apiService.GetWzdPointsAsync(_mainViewModel.SteamId);
                // Points are fetched separately and stored as text on the profile before it is
                // published, so the single assignment to UserProfile shows both.
                profile.WzdPoints = wzd.ToString();

                UserProfile = profile;
                
                // Check VIP
                if (!IsUnbound && !string.IsNullOrEmpty(UserProfile.VipExpiry))
                {
                    // A permanent marker means the VIP never expires. Otherwise a parsable date is
                    // compared with the local time, so an expiry of yesterday keeps IsVipExpired
                    // true. An expiry that does not parse also leaves it true.
                    if (UserProfile.VipExpiry.Contains("永久"))
                    {
                        IsVipExpired = false;
                    }
                    else if (DateTime.TryParse(UserProfile.VipExpiry, out var expiry))
                    {
                        IsVipExpired = expiry < DateTime.Now;
                    }
                }

                // MainViewModel receives the raw expiry string, and VipLabelText is re-raised
                // because this view reads it through MainViewModel.
                _mainViewModel.UpdateVipStatus(UserProfile.VipExpiry);
                OnPropertyChanged(nameof(VipLabelText));
            }

            IsLoading = false;

            // Check-in state comes from the locally saved date, not from the server, and is set
            // after both the success and error paths of the load.
            var today = DateTime.Today;
            var lastCheckIn = SettingsService.GetLastCheckInDate();
            if (lastCheckIn.HasValue && lastCheckIn.Value.Date == today)
            {
                IsCheckInDisabled = true;
                CheckInButtonText = "已签到";
            }
            else
            {
                IsCheckInDisabled = false;
                CheckInButtonText = "签到";
            }
        }

        [RelayCommand]
        private void OpenBrowser(string? url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // UseShellExecute lets the operating system open the URL with its default handler.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
        }

        [RelayCommand]
        private void OpenBindUrl()
        {
            if (!string.IsNullOrEmpty(BindUrl))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = BindUrl,
                    UseShellExecute = true
                });
            }
        }

        [RelayCommand]
        private void GoBack()
        {
            _mainViewModel.NavigateToServerList();
        }

        [RelayCommand]
        private async Task SetHonorAsync(string? honorName)
        {
            // Requires a name, a loaded profile and a Steam ID; if any is missing, nothing is sent
            // and IsLoading stays untouched.
            if (string.IsNullOrEmpty(honorName) || UserProfile == null || string.IsNullOrEmpty(_mainViewModel.SteamId))
                return;

            IsLoading = true;
            var error = await _apiService.SetHonorAsync(_mainViewModel.SteamId, honorName);
            
            // A null result from ApiService.SetHonorAsync means success; any other value is shown
            // as the error text.
            if (error == null)
            {
                // 成功，更新佩戴状态
                if (UserProfile != null)
                {
                    // The profile is updated in place rather than refetched, so both notifications
                    // are raised explicitly to refresh bound views and the IsInUse flags in
                    // OwnedTitlesList.
                    UserProfile.CurrentTitle = honorName;
                    OnPropertyChanged(nameof(UserProfile));
                    OnPropertyChanged(nameof(OwnedTitlesList));
                }
                // MainViewModel keeps its own copy of the equipped title.
                _mainViewModel.CurrentUserHonor = honorName;
                ShowFeedback("头衔佩戴成功！");
            }
            else
            {
                ShowFeedback($"佩戴失败: {error}");
            }
            IsLoading = false;
        }

        /// <summary>
        /// Calls with only a message bind to this overload rather than the one with an optional
        /// flag, so one-argument feedback hides after 3 seconds and also clears its text, unless a
        /// newer message has replaced it by then.
        /// </summary>
        private async void ShowFeedback(string message)
        {
            FeedbackMessage = message;
            IsFeedbackVisible = true;
            await Task.Delay(3000);
            if (FeedbackMessage != message) return;
            IsFeedbackVisible = false;
            FeedbackMessage = null;
        }

        [RelayCommand]
        private void GoToSettings() => _mainViewModel.NavigateToSettings();

        [RelayCommand]
        private void GoToKeyBinding() => _mainViewModel.NavigateToKeyBinding();

        /// <summary>
        /// Passes the member center a callback that navigates to the profile.
        /// </summary>
        [RelayCommand]
        private void GoToMemberCenter() => _mainViewModel.NavigateToVipMember(() => _mainViewModel.NavigateToProfile());

        [RelayCommand]
        private async Task CopySteamId()
        {
            if (string.IsNullOrEmpty(UserProfile?.SteamId)) return;

            // 重试机制，处理剪贴板繁忙问题
            for (int i = 0; i < 3; i++)
            {
                // Three attempts in all. A COMException waits 100 ms and retries, and any other
                // exception reports its message and stops. Three COM failures in a row end with
                // the busy message.
                try
                {
                    Clipboard.SetText(UserProfile.SteamId);
                    ShowFeedback("SteamID已复制");
                    return; // 成功则退出
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // 剪贴板繁忙，等待一小段时间后重试
                    await Task.Delay(100);
                }
                catch (Exception ex)
                {
                    ShowFeedback($"复制失败: {ex.Message}");
                    return; // 其他异常直接退出
                }
            }
            ShowFeedback("复制失败: 剪贴板繁忙");
        }

        [RelayCommand]
        private void EditProfile()
        {
            // Calls the OpenBrowser method directly, so the same empty check and shell launch
            // apply.
            if (!string.IsNullOrEmpty(UserProfile?.UID))
            {
                OpenBrowser($"https://game.portal.example/u/{UserProfile.UID}");
            }
        }

        [RelayCommand]
        private void OpenKIdLink()
        {
            if (!string.IsNullOrEmpty(UserProfile?.KId))
            {
                OpenBrowser($"https://game.portal.example/?s={UserProfile.KId}");
            }
        }

        [RelayCommand]
        private async Task CheckIn()
        {
            // Guards run in order: Steam ID, then the local flag that the game was launched
            // through this launcher, then today's saved date. A second click on the same day
            // therefore only shows a notice.
            if (string.IsNullOrEmpty(_mainViewModel.SteamId))
            {
                ShowFeedback("未找到SteamID，请先登录。");
                return;
            }

            if (!SettingsService.GetHasPlayedGame())
            {
                ShowFeedback("请先通过RalreVia启动过一次游戏才能签到！");
                return;
            }

            var today = DateTime.Today;
            var lastCheckIn = SettingsService.GetLastCheckInDate();
            if (lastCheckIn.HasValue && lastCheckIn.Value.Date == today)
            {
                IsCheckInDisabled = true;
                CheckInButtonText = "已签到";
                ShowFeedback("你今天签过到啦！");
                return;
            }

            // Passing false selects the overload without auto-hide, so this progress text stays
            // until the result's ShowFeedback replaces it.
            ShowFeedback("正在签到...", false);
            
            // 签到前尝试同步数据，确保猎豹时长等统计在签到时已更新
            if (UserProfile != null && !string.IsNullOrEmpty(UserProfile.UID))
            {
                await _apiService.SyncDataAsync(UserProfile.UID);
            }

            var message = await _apiService.CheckInAsync(_mainViewModel.SteamId);
            
            // Success is judged only by the returned text not starting with the failure prefix.
            // The date is saved locally, so later loads disable the button for the rest of the
            // day.
            if (!message.StartsWith("签到失败"))
            {
                SettingsService.SetLastCheckInDate(DateTime.Today);
                IsCheckInDisabled = true;
                CheckInButtonText = "已签到";
                ShowFeedback(message);
                // After a successful check-in the profile is refetched, because the rank may have
                // changed.
                await CheckAndAutoUpdateRankTitle();
            }
            else
            {
                ShowFeedback(message);
            }
        }

        /// <summary>
        /// Refetches stats and points and replaces UserProfile, which refreshes OwnedTitlesList; a
        /// null profile or an error message ends the method without feedback.
        /// </summary>
        private async Task CheckAndAutoUpdateRankTitle()
        {
            if (string.IsNullOrEmpty(_mainViewModel.SteamId)) return;

            var profile = await _apiService.GetUserStatsAsync(_mainViewModel.SteamId);
            if (profile == null || !string.IsNullOrEmpty(profile.ErrorMessage)) return;

            profile.WzdPoints = (await _apiService.GetWzdPointsAsync(_mainViewModel.SteamId)).ToString();
            UserProfile = profile;

            if (!string.IsNullOrEmpty(UserProfile.Rank))
            {
                var rank = UserProfile.Rank;
                var current = UserProfile.CurrentTitle;
                // The new rank is equipped automatically only if the current title is itself a
                // rank and differs from the new one. A title counts as a rank if
                // RankCalculator.IsRank accepts it or it is wrapped in square brackets. For
                // example, wearing "[A]" with rank "[B]" calls SetHonorAsync("[B]"), while a
                // custom title is left alone.
                var isCurrentRank = RankCalculator.IsRank(current) || (!string.IsNullOrEmpty(current) && current.StartsWith("[") && current.EndsWith("]"));
                if (isCurrentRank && current != rank)
                {
                    await SetHonorAsync(rank);
                }
            }
        }

        /// <summary>
        /// Reached only by calls that pass the flag; with false, the message stays visible until
        /// another call changes it. When auto-hide runs, it clears only visibility, keeps the text,
        /// and does not check whether the message changed meanwhile.
        /// </summary>
        private async void ShowFeedback(string message, bool autoHide = true)
        {
            FeedbackMessage = message;
            IsFeedbackVisible = true;
            if (autoHide)
            {
                await Task.Delay(3000);
                IsFeedbackVisible = false;
            }
        }

        [RelayCommand]
        private async Task Shout()
        {
            if (string.IsNullOrEmpty(_mainViewModel.SteamId))
            {
                ShowFeedback("未找到SteamID，请先登录。");
                return;
            }

            // Query mode
            if (string.IsNullOrWhiteSpace(ShoutMessage))
            {
                // A blank message sends nothing. Instead it fetches the remaining count, stores it
                // in MainViewModel and shows it; a null count is reported as a failed query.
                var count = await _apiService.GetDalabaCountAsync(_mainViewModel.SteamId);
                if (count.HasValue)
                {
                    _mainViewModel.DalabaCount = count.Value;
                    ShowFeedback($"剩余大喇叭：{count.Value}");
                }
                else
                {
                    ShowFeedback("查询失败");
                }
                return;
            }

            // IsShoutBusy brackets only the send call.
            IsShoutBusy = true;
            var res = await _apiService.ShoutAsync(_mainViewModel.SteamId, ShoutMessage);
            IsShoutBusy = false;

            // A null response means the request itself failed. Code 0 is success, which stores the
            // new count and clears the input. Any other code shows the server message, or a
            // fallback, plus the remaining count.
            if (res == null)
            {
                ShowFeedback("发送失败");
                return;
            }

            if (res.Code == 0)
            {
                _mainViewModel.DalabaCount = res.Dalaba;
                ShowFeedback(res.Result ?? "已发送");
                ShoutMessage = "";
            }
            else
            {
                var err = string.IsNullOrEmpty(res.Msg) ? "发送失败" : res.Msg;
                ShowFeedback($"{err}，剩余大喇叭：{res.Dalaba}");
            }
        }

        [RelayCommand]
        private void ShowRankIntro()
        {
            try
            {
                // The intro window covers the main window: a 96 DPI Pbgra32 snapshot of the main
                // window at its actual size becomes its background, and it takes the same position
                // and size.
                var introWindow = new RankIntroWindow();
                if (Application.Current.MainWindow != null)
                {
                    var mw = Application.Current.MainWindow;
                    introWindow.Owner = mw;
                    try
                    {
                        int w = (int)mw.ActualWidth;
                        int h = (int)mw.ActualHeight;
                        // The snapshot is skipped when either size is zero, and any failure while
                        // rendering is swallowed so the window still opens without it.
                        if (w > 0 && h > 0)
                        {
                            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(w, h, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
                            rtb.Render(mw);
                            introWindow.SetBackground(rtb);
                        }
                    }
                    catch { }
                    introWindow.Left = mw.Left;
                    introWindow.Top = mw.Top;
                    introWindow.Width = mw.ActualWidth;
                    introWindow.Height = mw.ActualHeight;
                }
                // Modal, so the command returns only after the intro window closes; errors while
                // creating or showing it are reported in a message box.
                introWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"打开段位介绍失败: {ex.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void OpenTextPointManager()
        {
            if (string.IsNullOrEmpty(_mainViewModel.SteamId)) return;
            // The manager shares this view model's ApiService and opens modally over the main
            // window.
            var vm = new TextPointManagerViewModel(_apiService, _mainViewModel.SteamId);
            var window = new TextPointManagerWindow
            {
                DataContext = vm,
                Owner = Application.Current.MainWindow
            };
            window.ShowDialog();
        }
    }
}
