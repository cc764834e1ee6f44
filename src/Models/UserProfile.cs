/*
 * Holds one player's profile as bindable string properties, with derived values computed on read,
 * plus the classes that map a VIP membership JSON reply. Most fields get generated
 * change-notifying properties; LadderScore and LadderRank are written by hand so they can rewrite
 * values when read. Rank, RankProgress and RankColor are all computed from LadderScore through
 * RankCalculator, and the LadderScore setter notifies them. VipApiResponse nests VipMemberData,
 * then VipStatusInfo, then one VipDetail per membership kind.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using RalreVia.Helpers;

namespace RalreVia.Models
{
    public partial class UserProfile : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property (here Nickname) that
        /// raises PropertyChanged when set.
        /// </summary>
        [ObservableProperty]
        private string _nickname;
        [ObservableProperty]
        private string _uID;
        [ObservableProperty]
        private string _kId;
        [ObservableProperty]
        private string _kCoins;
        [ObservableProperty]
        private string _tradeCoins;
        [ObservableProperty]
        private string _experience;
        private string _ladderScore;

        public string LadderScore
        {
            // The stored field keeps the sentinel text while readers get "0", so the rank helpers
            // and the UI see a number; SetProperty still compares against the raw stored value.
            get => _ladderScore == "无天梯分" ? "0" : _ladderScore;
            set
            {
                // SetProperty returns true only when the value actually changes. The three rank
                // properties have no backing fields, so without these notifications bound views
                // would keep showing the old rank.
                if (SetProperty(ref _ladderScore, value))
                {
                    OnPropertyChanged(nameof(Rank));
                    OnPropertyChanged(nameof(RankProgress));
                    OnPropertyChanged(nameof(RankColor));
                }
            }
        }

        private string _ladderRank;
        public string LadderRank
        {
            // Ranks from 1000 on display as "999+", so no rank shows four digits; non-numeric or
            // null text passes through as stored.
            get => int.TryParse(_ladderRank, out int rank) && rank >= 1000 ? "999+" : _ladderRank;
            set => SetProperty(ref _ladderRank, value);
        }
        
        [ObservableProperty]
        private string _topCount;
        [ObservableProperty]
        private string _gameKCoins;
        [ObservableProperty]
        private string _storePoints;
        [ObservableProperty]
        private string _currentTitle;
        [ObservableProperty]
        private string _ownedTitles;
        [ObservableProperty]
        private string _vipExpiry;
        [ObservableProperty]
        private string _storeId;
        [ObservableProperty]
        private string _steamId;
        [ObservableProperty]
        private string _errorMessage;

        /// <summary>
        /// A null score is passed on as "0" so RankCalculator never receives null.
        /// </summary>
        [JsonIgnore]
        public string Rank => RankCalculator.GetRank(LadderScore ?? "0");

        [JsonIgnore]
        public double RankProgress => RankCalculator.GetRankProgress(LadderScore ?? "0");

        [JsonIgnore]
        public string RankColor => RankCalculator.GetRankColor(LadderScore ?? "0");

        /// <summary>
        /// Counts characters, not numeric value: "123456" is lucky, "1234567" is not, and null or
        /// empty never is.
        /// </summary>
        [JsonIgnore]
        public bool IsLuckyKId => !string.IsNullOrEmpty(KId) && KId.Length < 7;

        [JsonIgnore]
        public string CommunityLevel
        {
            get
            {
                // The bounds are exclusive and checked in ascending order, so the first match
                // wins: 4999 gives the second tier and 5000 the third. Negative numbers land in
                // the first tier, and 1600000 or more reaches the last.
                if (long.TryParse(Experience, out long exp))
                {
                    if (exp < 1000) return "列兵";
                    if (exp < 5000) return "士官";
                    if (exp < 10000) return "尉官";
                    if (exp < 50000) return "校官";
                    if (exp < 100000) return "准将";
                    if (exp < 200000) return "将军";
                    if (exp < 400000) return "上将";
                    if (exp < 800000) return "元帅";
                    if (exp < 1600000) return "大元帅";
                    return "元首";
                }
                // Null, non-numeric text and values too large for long all fall back to the lowest
                // tier.
                return "列兵";
            }
        }

        [ObservableProperty]
        private string _kills;

        [ObservableProperty]
        private string _deaths;

        [ObservableProperty]
        private string _headshots;

        [ObservableProperty]
        private string _playtime;

        [ObservableProperty]
        private string _headshotRatio;

        [ObservableProperty]
        private string _kdRatio;

        [ObservableProperty]
        private string _playtimeHours;

        [ObservableProperty]
        private string _assists;

        [ObservableProperty]
        private string _roundWin;

        // 外勤点数
        [ObservableProperty]
        private string _wzdPoints;
    }

    /// <summary>
    /// JsonPropertyName pins each JSON key, so renaming a C# property does not change the wire
    /// format.
    /// </summary>
    public class VipApiResponse
    {
        [JsonPropertyName("Code")]
        public int Code { get; set; }

        [JsonPropertyName("Message")]
        public string Message { get; set; }

        [JsonPropertyName("Data")]
        public VipMemberData Data { get; set; }
    }

    public class VipMemberData
    {
        [JsonPropertyName("UserName")]
        public string UserName { get; set; }

        [JsonPropertyName("UserAvatar")]
        public string UserAvatar { get; set; }

        [JsonPropertyName("VipInfo")]
        public VipStatusInfo VipInfo { get; set; }
    }

    public class VipStatusInfo
    {
        [JsonPropertyName("CommunityVip")]
        public VipDetail CommunityVip { get; set; }

        [JsonPropertyName("PerfectVip")]
        public VipDetail PerfectVip { get; set; }
    }

    /// <summary>
    /// One shape is used for both CommunityVip and PerfectVip. ExpireTime stays a string and is not
    /// parsed here.
    /// </summary>
    public class VipDetail
    {
        [JsonPropertyName("IsVip")]
        public bool IsVip { get; set; }

        [JsonPropertyName("DaysLeft")]
        public int DaysLeft { get; set; }

        [JsonPropertyName("ExpireTime")]
        public string ExpireTime { get; set; }

        [JsonPropertyName("CurrentHonor")]
        public string CurrentHonor { get; set; }
        
        [JsonPropertyName("AvailableHonors")]
        public List<string> AvailableHonors { get; set; }
    }
}
