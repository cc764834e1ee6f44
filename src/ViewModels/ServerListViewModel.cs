using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;

namespace RalreVia.ViewModels
{
    /// <summary>
    /// The screen after login: the community's servers with their players, and the news posts.
    /// </summary>
    public partial class ServerListViewModel : ObservableObject
    {
        private readonly MainViewModel _mainViewModel;
        private readonly ApiService _apiService = new();

        [ObservableProperty] private ObservableCollection<ServerInfo> _servers = new();
        [ObservableProperty] private ServerInfo? _selectedServer;
        [ObservableProperty] private ObservableCollection<PlayerDetail> _players = new();
        [ObservableProperty] private ObservableCollection<Post> _posts = new();
        [ObservableProperty] private Post? _selectedPost;
        [ObservableProperty] private List<PostContentBlock> _postBlocks = new();
        [ObservableProperty] private bool _isLoading;
        [ObservableProperty] private string? _statusMessage;

        /// <summary>
        /// These read MainViewModel's values but raise no change notice here, so later updates
        /// there do not reach a view already bound to this screen.
        /// </summary>
        public string UserName => _mainViewModel.CurrentUserNickname;
        public string UserAvatar => _mainViewModel.CurrentUserAvatar;

        public ServerListViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // A constructor cannot await, so the command runs on its own; the screen shows before
            // the data arrives, with IsLoading set.
            RefreshCommand.Execute(null);
        }

        [RelayCommand]
        private async Task Refresh()
        {
            IsLoading = true;
            // Both requests are started before either is awaited, so they run at the same time.
            // Servers is filled once its request finishes, then Posts.
            var servers = _apiService.GetServersAsync();
            var posts = _apiService.GetLatestPostsAsync();
            Servers = new ObservableCollection<ServerInfo>(await servers);
            Posts = new ObservableCollection<Post>(await posts);
            IsLoading = false;
        }

        partial void OnSelectedServerChanged(ServerInfo? value)
        {
            // Clearing the selection passes null, which empties the player list.
            LoadPlayersCommand.Execute(value);
        }

        [RelayCommand]
        private async Task LoadPlayers(ServerInfo? server)
        {
            // The list is replaced by a new collection rather than changed in place, so a bound
            // view redraws it once.
            Players = server == null
                ? new ObservableCollection<PlayerDetail>()
                : new ObservableCollection<PlayerDetail>(await _apiService.GetServerPlayersAsync(server.Ip, server.Port));
        }

        /// <summary>
        /// A post shows as its text, then a gallery of its images when it has any.
        /// </summary>
        partial void OnSelectedPostChanged(Post? value)
        {
            // A fresh list is built each time and assigned whole, so the change notice fires even
            // when the selection is cleared and the blocks are empty.
            var blocks = new List<PostContentBlock>();
            if (value != null)
            {
                blocks.Add(new PostContentBlock { Type = "Text", Content = value.Content });
                // A null or empty image list adds no gallery block, so such a post shows as text
                // alone.
                if (value.Images != null && value.Images.Count > 0)
                {
                    blocks.Add(new PostContentBlock { Type = "Gallery", GalleryImages = value.Images });
                }
            }
            PostBlocks = blocks;
        }

        /// <summary>
        /// Hands the connect address to Steam through the shell; a started game is what check-in
        /// asks for.
        /// </summary>
        [RelayCommand]
        private void JoinServer(ServerInfo? server)
        {
            if (server == null) return;
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = $"steam://connect/{server.Ip}:{server.Port}",
                    UseShellExecute = true
                });
                // This flag is set only when Process.Start returns without throwing.
                SettingsService.SetHasPlayedGame(true);
            }
            catch (Exception ex)
            {
                StatusMessage = $"启动游戏失败: {ex.Message}";
            }
        }

        [RelayCommand]
        private void GoToProfile() => _mainViewModel.NavigateToProfile();

        [RelayCommand]
        private void GoToLeaderboard() => _mainViewModel.NavigateToLeaderboard();

        [RelayCommand]
        private void GoToMemberCenter() => _mainViewModel.NavigateToVipMember();

        [RelayCommand]
        private void Logout() => _mainViewModel.NavigateToLogin();
    }
}
