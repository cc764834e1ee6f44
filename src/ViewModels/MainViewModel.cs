using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using RalreVia.Helpers;
using RalreVia.Services;

namespace RalreVia.ViewModels
{
    /// <summary>
    /// Holds the signed-in account shared by every screen and switches CurrentView between the
    /// screens' view models.
    /// </summary>
    public partial class MainViewModel : ObservableObject
    {
        private readonly ApiService _apiService = new();

        [ObservableProperty] private object? _currentView;
        [ObservableProperty] private string _steamId = string.Empty;
        [ObservableProperty] private string _currentUserNickname = string.Empty;
        /// <summary>
        /// A local file path of the cached avatar.
        /// </summary>
        [ObservableProperty] private string _currentUserAvatar = string.Empty;
        [ObservableProperty] private string _currentUserHonor = string.Empty;
        [ObservableProperty] private string? _currentUserTeam;
        [ObservableProperty] private DateTime _avatarLastUpdated;
        [ObservableProperty] private bool _isVip;
        [ObservableProperty] private string _vipLabelText = string.Empty;
        [ObservableProperty] private int _dalabaCount;

        public void NavigateToLogin() => CurrentView = new LoginViewModel(this);

        public void NavigateToServerList() => CurrentView = new ServerListViewModel(this);

        public void NavigateToProfile() => CurrentView = new ProfileViewModel(this);

        public void NavigateToLeaderboard() => CurrentView = new LeaderboardViewModel(this);

        public void NavigateToSettings() => CurrentView = new SettingsViewModel(this);

        public void NavigateToKeyBinding() => CurrentView = new KeyBindingViewModel(this);

        public void NavigateToVipMember(Action? onBack = null) => CurrentView = new VipMemberViewModel(this, onBack);

        /// <summary>
        /// A VIP is an expiry that holds the permanent marker or parses to a future time; anything
        /// else clears the status.
        /// </summary>
        public void UpdateVipStatus(string? vipExpiry)
        {
            if (!string.IsNullOrEmpty(vipExpiry) && vipExpiry.Contains("永久"))
            {
                IsVip = true;
                VipLabelText = "永久VIP";
            }
            else if (DateTime.TryParse(vipExpiry, out var expiry) && expiry > DateTime.Now)
            {
                IsVip = true;
                VipLabelText = $"VIP 至 {expiry:yyyy-MM-dd}";
            }
            else
            {
                IsVip = false;
                VipLabelText = string.Empty;
            }
        }

        partial void OnSteamIdChanged(string value)
        {
            if (!string.IsNullOrEmpty(value)) _ = LoadAccountAsync(value);
        }

        /// <summary>
        /// Runs once an account signs in: reports the start, then fills team, honour, avatar and
        /// loudspeaker count.
        /// </summary>
        private async Task LoadAccountAsync(string steamId)
        {
            await _apiService.CheckUserStartupAsync(steamId);

            var info = await _apiService.GetRalrelinUserInfoAsync(steamId);
            if (info != null)
            {
                CurrentUserTeam = info.Team;
                CurrentUserHonor = info.Honor ?? string.Empty;
                if (!string.IsNullOrEmpty(info.Avatar))
                {
                    var avatarPath = await SteamHelper.DownloadAndCacheAvatarAsync(info.Avatar, steamId);
                    if (avatarPath != null)
                    {
                        CurrentUserAvatar = avatarPath;
                        // LoginViewModel listens for this to reload the same path.
                        AvatarLastUpdated = DateTime.Now;
                    }
                }
            }

            var dalaba = await _apiService.GetDalabaInfoAsync(steamId);
            if (dalaba != null && dalaba.Code == 0)
            {
                DalabaCount = dalaba.Dalaba;
            }
        }
    }
}
