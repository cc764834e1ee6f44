using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalreVia.Models
{
    /// <summary>
    /// Observable because Rank is renumbered and Avatar replaced by a cached file after the list is
    /// shown.
    /// </summary>
    public partial class RankingItem : ObservableObject
    {
        [ObservableProperty]
        private int _rank;

        [ObservableProperty]
        private string? _nickname;

        [ObservableProperty]
        private string? _steamId;

        [ObservableProperty]
        private string? _userId;

        [ObservableProperty]
        private string? _score;

        [ObservableProperty]
        private string? _avatar;
    }

    public class RankingResponse
    {
        public int Code { get; set; }
        public List<RankingItem>? Data { get; set; }
    }
}
