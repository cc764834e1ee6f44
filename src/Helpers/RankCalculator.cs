using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RalreVia.Helpers
{
    /// <summary>
    /// One ladder rank: its name, the lowest score that reaches it and its colour.
    /// </summary>
    public record RankTier(string Name, int MinScore, string Color);

    public static class RankCalculator
    {
        /// <summary>
        /// Ordered from the lowest rank up; the rank intro window lists this table.
        /// </summary>
        public static IReadOnlyList<RankTier> Ranks { get; } = new[]
        {
            new RankTier("青铜", 0, "#CD7F32"),
            new RankTier("白银", 1000, "#C0C0C0"),
            new RankTier("黄金", 1200, "#FFD700"),
            new RankTier("铂金", 1400, "#4FC3F7"),
            new RankTier("钻石", 1600, "#7E57C2"),
            new RankTier("大师", 1800, "#E53935"),
            new RankTier("传奇", 2000, "#FF6F00")
        };

        /// <summary>
        /// Text that is not a number counts as 0, and a score below the first rank still gets it.
        /// </summary>
        private static double ParseScore(string score) =>
            double.TryParse(score, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        private static int GetTierIndex(string score)
        {
            var value = ParseScore(score);
            var index = 0;
            for (int i = 0; i < Ranks.Count; i++)
            {
                if (Ranks[i].MinScore <= value) index = i;
            }
            return index;
        }

        public static string GetRank(string score) => Ranks[GetTierIndex(score)].Name;

        public static string GetRankColor(string score) => Ranks[GetTierIndex(score)].Color;

        /// <summary>
        /// Percent of the way from the current rank's lowest score to the next rank's; 100 at the
        /// top rank.
        /// </summary>
        public static double GetRankProgress(string score)
        {
            var index = GetTierIndex(score);
            if (index == Ranks.Count - 1) return 100;
            var low = Ranks[index].MinScore;
            var high = Ranks[index + 1].MinScore;
            return Math.Clamp((ParseScore(score) - low) * 100 / (high - low), 0, 100);
        }

        public static bool IsRank(string? title) => Ranks.Any(r => r.Name == title);
    }
}
