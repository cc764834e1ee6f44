/*
 * Fetches four ranking lists from ApiService at once, both on construction and on retry. Each list
 * is cut to its first eight entries, numbered from 1, and published as a new observable
 * collection. After publishing, remote avatar URLs are downloaded and cached in the background,
 * and each item's Avatar is swapped for the local path. IsLoading, HasError and ErrorMessage track
 * the load. Commands navigate back and open http or https links in the default browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Models;
using RalreVia.Services;
using RalreVia.Helpers;

namespace RalreVia.ViewModels
{
    public partial class LeaderboardViewModel : ObservableObject
    {
        /// <summary>
        /// Used only to navigate back to the server list.
        /// </summary>
        private readonly MainViewModel _mainViewModel;
        private readonly ApiService _apiService;

        [ObservableProperty]
        private ObservableCollection<RankingItem> _gunKingRanking = new();

        [ObservableProperty]
        private ObservableCollection<RankingItem> _yearRanking = new();

        [ObservableProperty]
        private ObservableCollection<RankingItem> _ladderRanking = new();

        [ObservableProperty]
        private ObservableCollection<RankingItem> _speedRanking = new();

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private string? _errorMessage;

        [ObservableProperty]
        private bool _hasError;

        public LeaderboardViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _apiService = new ApiService();
            
            // Loading starts as soon as the view model is built, with no separate call needed.
            LoadDataCommand.Execute(null);
        }

        [RelayCommand]
        private void Retry()
        {
            LoadDataCommand.Execute(null);
        }

        [RelayCommand]
        private async Task LoadDataAsync()
        {
            // Clearing the error state first lets a retry hide an earlier failure while it
            // reloads.
            IsLoading = true;
            HasError = false;
            ErrorMessage = null;

            try
            {
                var gunKingTask = _apiService.GetRankingDataAsync("gunking");
                var annualTask = _apiService.GetRankingDataAsync("annual");
                var ladderTask = _apiService.GetRankingDataAsync("ladder");
                var speedTask = _apiService.GetRankingDataAsync("speed");

                // If any fetch faults, awaiting all four throws into the catch before any
                // collection is replaced, so the previous lists stay on screen.
                await Task.WhenAll(gunKingTask, annualTask, ladderTask, speedTask);

                // Process GunKing
                var gunKing = await gunKingTask ?? new List<RankingItem>();
                // A null result becomes an empty list, and 12 returned items become 8. Rank is
                // overwritten as 1 to 8 whatever the service sent.
                gunKing = gunKing.Take(8).ToList();
                for (int i = 0; i < gunKing.Count; i++) gunKing[i].Rank = i + 1;
                GunKingRanking = new ObservableCollection<RankingItem>(gunKing);

                // Process Annual
                var annual = await annualTask ?? new List<RankingItem>();
                annual = annual.Take(8).ToList();
                for (int i = 0; i < annual.Count; i++) annual[i].Rank = i + 1;
                YearRanking = new ObservableCollection<RankingItem>(annual);

                // Process Ladder
                var ladder = await ladderTask ?? new List<RankingItem>();
                ladder = ladder.Take(8).ToList();
                for (int i = 0; i < ladder.Count; i++) ladder[i].Rank = i + 1;
                LadderRanking = new ObservableCollection<RankingItem>(ladder);

                // Process Speed
                var speed = await speedTask ?? new List<RankingItem>();
                speed = speed.Take(8).ToList();
                for (int i = 0; i < speed.Count; i++) speed[i].Rank = i + 1;
                SpeedRanking = new ObservableCollection<RankingItem>(speed);

                // Process avatars
                _ = ProcessAllAvatars();
            }
            catch (Exception ex)
            {
                HasError = true;
                // The shown message is a fixed prefix followed by the exception's own message.
                ErrorMessage = $"加载失败: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task ProcessAllAvatars()
        {
            // Uses whichever collections the properties hold at this moment, and the four lists
            // are processed concurrently.
            await Task.WhenAll(new List<Task>
            {
                ProcessAvatars(GunKingRanking),
                ProcessAvatars(YearRanking),
                ProcessAvatars(LadderRanking),
                ProcessAvatars(SpeedRanking)
            });
        }

        private async Task ProcessAvatars(IEnumerable<RankingItem> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                // Items already switched to a local path don't start with "http", so a later pass
                // skips them.
                if (!string.IsNullOrEmpty(item.Avatar) && (item.Avatar.StartsWith("http") || item.Avatar.StartsWith("https")))
                {
                    // The cache key falls back from SteamId to UserId to Nickname only on null. An
                    // empty SteamId stops the chain and the item is skipped below.
                    var key = item.SteamId ?? item.UserId ?? item.Nickname;
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Downloads within one list run one after another.
                        var localPath = await SteamHelper.DownloadAndCacheAvatarAsync(item.Avatar, key);
                        // A null path means no cached file, so the remote URL stays.
                        if (localPath != null)
                        {
                            item.Avatar = localPath;
                        }
                    }
                }
            }
        }

        [RelayCommand]
        private void GoBack()
        {
            _mainViewModel.NavigateToServerList();
        }

        [RelayCommand]
        private void OpenBrowser(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Only absolute http or https URLs are opened. A relative path or a file URI
                // returns silently.
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                try 
                {
                    // UseShellExecute hands the URL to the system's default handler, and any
                    // launch failure is ignored.
                    Process.Start(new ProcessStartInfo { FileName = uri.AbsoluteUri, UseShellExecute = true });
                } 
                catch { /* Ignore */ }
            }
        }
    }
}
