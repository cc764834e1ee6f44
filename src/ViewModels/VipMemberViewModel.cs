/*
 * Backs a VIP membership page. It reads the logged-in SteamId from the shared MainViewModel,
 * fetches membership info through ApiService, and maps it into observable properties for a
 * community tier and a perfect tier, plus honor titles, a sync flag and renewal button captions.
 * Honor changes and sync requests also go through ApiService, and on success they reload
 * everything through LoadDataAsync so the page matches the server. When the lookup reports no
 * binding, the page switches to an unbound state that offers a bind URL instead. Renewal for the
 * perfect tier may show a warning overlay first, then a QR code overlay built from the SteamId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;

namespace RalreVia.ViewModels
{
    public partial class VipMemberViewModel : ObservableObject
    {
        private readonly ApiService _apiService;
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Optional callback for GoBack; when it is null, GoBack falls back to replacing the main
        /// view with a server list.
        /// </summary>
        private Action? _onBackAction;

        [ObservableProperty] private string _userName;
        [ObservableProperty] private string _userAvatar;

        [ObservableProperty] private bool _isCommunityVip;
        [ObservableProperty] private string _communityVipExpireTime;
        [ObservableProperty] private int _communityVipDaysLeft;

        [ObservableProperty] private bool _isPerfectVip;
        [ObservableProperty] private string _perfectVipExpireTime;
        [ObservableProperty] private int _perfectVipDaysLeft;

        [ObservableProperty] private bool _isLoading;
        [ObservableProperty] private string _errorMessage;

        [ObservableProperty] private string _currentHonor;
        [ObservableProperty] private List<string> _availableHonors;
        [ObservableProperty] private bool _isSyncEnabled;

        /// <summary>
        /// Stays empty until ProceedToQrCode builds a QR image URL.
        /// </summary>
        [ObservableProperty] private string? _perfectVipQrCodeUrl;
        [ObservableProperty] private bool _isQrCodeVisible;
        [ObservableProperty] private bool _isWarningVisible;
        [ObservableProperty] private string _communityRenewalButtonText;
        [ObservableProperty] private string _perfectRenewalButtonText;

        /// <summary>
        /// Set when the membership lookup reports that the account is not bound, and reset at the
        /// start of each load.
        /// </summary>
        [ObservableProperty] private bool _isUnbound;
        [ObservableProperty] private string _bindUrl;

        /// <summary>
        /// Only sets placeholder values and wires the commands; nothing is fetched here, so the
        /// page keeps its placeholders until LoadDataCommand executes.
        /// </summary>
        public VipMemberViewModel(MainViewModel mainViewModel, Action? onBackAction = null)
        {
            _mainViewModel = mainViewModel;
            _onBackAction = onBackAction;
            _apiService = new ApiService();
            _userName = "Loading...";
            _userAvatar = "/Resources/logo.png";
            _communityVipExpireTime = "-";
            _perfectVipExpireTime = "-";
            _errorMessage = string.Empty;
            _currentHonor = "SVIP";
            _availableHonors = new List<string>();
            _isSyncEnabled = false;
            _perfectVipQrCodeUrl = string.Empty;
            _isQrCodeVisible = false;
            _isWarningVisible = false;
            _isUnbound = false;
            _bindUrl = string.Empty;
            _communityRenewalButtonText = "在Kod官网开通会员";
            _perfectRenewalButtonText = "在完美平台订阅会员";

            LoadDataCommand = new AsyncRelayCommand(LoadDataAsync);
            GoBackCommand = new RelayCommand(GoBack);
            SetHonorCommand = new AsyncRelayCommand<string>(SetHonorAsync);
            SyncVipCommand = new AsyncRelayCommand(SyncVipAsync);
            OpenRenewalCommand = new RelayCommand(OpenRenewal);
            OpenPerfectRenewalCommand = new RelayCommand(OpenPerfectRenewal);
            CloseQrCodeCommand = new RelayCommand(CloseQrCode);
            ProceedToQrCodeCommand = new RelayCommand(ProceedToQrCode);
            CloseWarningCommand = new RelayCommand(CloseWarning);
            OpenBindUrlCommand = new RelayCommand(OpenBindUrl);
        }

        public IAsyncRelayCommand LoadDataCommand { get; }
        public IRelayCommand GoBackCommand { get; }
        public IAsyncRelayCommand<string> SetHonorCommand { get; }
        public IAsyncRelayCommand SyncVipCommand { get; }
        public IRelayCommand OpenRenewalCommand { get; }
        public IRelayCommand OpenPerfectRenewalCommand { get; }
        public IRelayCommand CloseQrCodeCommand { get; }
        public IRelayCommand ProceedToQrCodeCommand { get; }
        public IRelayCommand CloseWarningCommand { get; }
        public IRelayCommand OpenBindUrlCommand { get; }

        private async Task LoadDataAsync()
        {
            // Without a SteamId no request is made and IsLoading is never raised; the page shows a
            // not-logged-in name and error text instead.
            if (string.IsNullOrEmpty(_mainViewModel.SteamId))
            {
                UserName = "未登录";
                ErrorMessage = "请先登录";
                return;
            }

            try
            {
                IsLoading = true;
                ErrorMessage = string.Empty;
                // Cleared first so an earlier unbound result does not linger when this load
                // succeeds or fails in another way.
                IsUnbound = false;
                var response = await _apiService.GetVipMemberInfoAsync(_mainViewModel.SteamId);

                if (response != null)
                {
                    if (response.Code == 0 && response.Data != null)
                    {
                        var data = response.Data;
                        // The nickname held by MainViewModel wins; the server's name is used only
                        // when that nickname is empty, and the literal Unknown only when both are
                        // missing.
                        UserName = string.IsNullOrEmpty(_mainViewModel.CurrentUserNickname) ? (data.UserName ?? "Unknown") : _mainViewModel.CurrentUserNickname;
                        if (!string.IsNullOrEmpty(data.UserAvatar))
                            UserAvatar = data.UserAvatar;

                        // Both dates start at DateTime.MinValue, so a missing tier or an expire
                        // text that fails to parse counts as the earliest date. Example: with the
                        // perfect tier parsed and the community tier absent, the parsed date is
                        // greater than MinValue and sync is enabled; with both absent, MinValue >
                        // MinValue is false and sync stays off.
                        DateTime communityExpireDateVal = DateTime.MinValue;
                        DateTime perfectExpireDateVal = DateTime.MinValue;

                        if (data.VipInfo?.CommunityVip != null)
                        {
                            IsCommunityVip = data.VipInfo.CommunityVip.IsVip;
                            CommunityVipDaysLeft = data.VipInfo.CommunityVip.DaysLeft;
                            CommunityVipExpireTime = data.VipInfo.CommunityVip.ExpireTime ?? "未开通";
                            CurrentHonor = data.VipInfo.CommunityVip.CurrentHonor ?? "SVIP";
                            AvailableHonors = data.VipInfo.CommunityVip.AvailableHonors ?? new List<string>();
                            // Parses the property just set, not the raw value, so a null
                            // ExpireTime has already become placeholder text, fails to parse and
                            // leaves MinValue.
                            DateTime.TryParse(CommunityVipExpireTime, out communityExpireDateVal);
                        }

                        if (data.VipInfo?.PerfectVip != null)
                        {
                            IsPerfectVip = data.VipInfo.PerfectVip.IsVip;
                            PerfectVipDaysLeft = data.VipInfo.PerfectVip.DaysLeft;
                            PerfectVipExpireTime = data.VipInfo.PerfectVip.ExpireTime ?? "未开通";
                            DateTime.TryParse(PerfectVipExpireTime, out perfectExpireDateVal);
                        }

                        // 如果完美会员有效期比社区会员更长，允许同步
                        IsSyncEnabled = perfectExpireDateVal > communityExpireDateVal;

                        // Captions switch between renew and open wording based on the VIP flags
                        // just set from the response.
                        CommunityRenewalButtonText = IsCommunityVip ? "在Kod官网续费会员" : "在Kod官网开通会员";
                        PerfectRenewalButtonText = IsPerfectVip ? "在完美平台续订会员" : "在完美平台订阅会员";
                    }
                    else if (response.Code == 404 || (response.Message != null && (response.Message.Contains("未找到") || response.Message.Contains("绑定"))))
                    {
                        // Reached for code 404 or for a message containing either of two keywords.
                        // The bind URL carries a token from JwtService.GenerateBindToken rather
                        // than the raw SteamId.
                        IsUnbound = true;
                        string bindToken = JwtService.GenerateBindToken(_mainViewModel.SteamId);
                        BindUrl = $"https://game.vipportal.example/cs2-bind?type=bind&steamid={bindToken}";
                    }
                    else
                    {
                        // Any other response shows the server's message, or a generic retry
                        // message when it has none.
                        ErrorMessage = response.Message ?? "获取数据失败，请稍后重试";
                    }
                }
                else
                {
                    ErrorMessage = "获取数据失败，请稍后重试";
                }
            }
            catch (Exception ex)
            {
                // Network or parsing exceptions surface as an error text, and the finally below
                // still clears the loading flag.
                ErrorMessage = $"发生错误: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void GoBack()
        {
            if (_onBackAction != null)
            {
                _onBackAction();
            }
            else
            {
                // Builds a fresh ServerListViewModel each time rather than returning to an earlier
                // instance.
                _mainViewModel.CurrentView = new ServerListViewModel(_mainViewModel);
            }
        }

        private async Task SetHonorAsync(string? honor)
        {
            // Returns without touching ErrorMessage when the honor is empty or there is no login.
            if (string.IsNullOrEmpty(honor)) return;
            if (string.IsNullOrEmpty(_mainViewModel.SteamId)) return;

            try
            {
                IsLoading = true;
                var error = await _apiService.SetHonorAsync(_mainViewModel.SteamId, honor);
                // ApiService signals success with a null error string, and the reload then
                // refreshes CurrentHonor and everything else. LoadDataAsync clears IsLoading in
                // its own finally, so the flag drops before this method's finally runs.
                if (error == null) // Success
                {
                    await LoadDataAsync();
                }
                else
                {
                    ErrorMessage = error;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task SyncVipAsync()
        {
            if (string.IsNullOrEmpty(_mainViewModel.SteamId)) return;

            try
            {
                IsLoading = true;
                // Uses the same null-means-success result as SetHonorAsync; on success the reload
                // recomputes IsSyncEnabled from the new expire dates.
                var error = await _apiService.SyncVipAsync(_mainViewModel.SteamId);
                if (error == null) // Success
                {
                    await LoadDataAsync();
                }
                else
                {
                    ErrorMessage = error;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void OpenRenewal()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "https://game.vipportal.example/jsopen?js=vip",
                    UseShellExecute = true
                };
                // Opens the renewal page through the shell's default handler; if the launch fails,
                // the exception is swallowed and no message is shown.
                Process.Start(psi);
            }
            catch { }
        }

        private void OpenPerfectRenewal()
        {
            if (string.IsNullOrEmpty(_mainViewModel.SteamId)) return;

            // 如果是社区会员但开启同步关闭，弹警告
            if (IsCommunityVip && !IsSyncEnabled)
            {
                // A community member with sync off sees the warning first; ProceedToQrCodeCommand
                // continues from it and CloseWarningCommand dismisses it.
                IsWarningVisible = true;
                return;
            }

            ProceedToQrCode();
        }

        private void OpenBindUrl()
        {
            // Does nothing until a load has reached the unbound branch and filled BindUrl.
            if (!string.IsNullOrEmpty(BindUrl))
            {
                try
                {
                    var psi = new ProcessStartInfo
                    {
                        FileName = BindUrl,
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                catch { }
            }
        }

        private void ProceedToQrCode()
        {
            // Hides the warning so this method works both when called directly and when continuing
            // from the warning overlay.
            IsWarningVisible = false;
            string targetUrl = $"https://shequfu.wmpvp.com/h5/pay.html?steamId={_mainViewModel.SteamId}&brandId=8";
            // The payment page address, which includes the SteamId, is URL-encoded and passed as
            // the data parameter of a 300x300 QR image URL for the view to display.
            PerfectVipQrCodeUrl = $"https://api.qrserver.com/v1/create-qr-code/?size=300x300&data={WebUtility.UrlEncode(targetUrl)}";
            IsQrCodeVisible = true;
        }

        private void CloseWarning()
        {
            IsWarningVisible = false;
        }

        private void CloseQrCode()
        {
            IsQrCodeVisible = false;
        }
    }
}
