/*
 * Pins the boundaries of RankCalculator and of UserProfile's derived values, mostly on edge and
 * non-numeric inputs, with no server involved.
 */
using RalreVia.Helpers;
using RalreVia.Models;

namespace RalreVia.Tests;

public class RuleTests
{
    [Fact]
    public void RankBoundariesAndNonNumericScores()
    {
        Assert.Equal("青铜", RankCalculator.GetRank("999"));
        Assert.Equal("白银", RankCalculator.GetRank("1000"));
        Assert.Equal("传奇", RankCalculator.GetRank("2000"));
        // A score that is not a number falls back to the lowest rank.
        Assert.Equal("青铜", RankCalculator.GetRank("无"));
        Assert.Equal("#FF6F00", RankCalculator.GetRankColor("2500"));
        // Compared to three decimal places, 999 sits just below the 1000 that gives 白银.
        Assert.Equal(99.9, RankCalculator.GetRankProgress("999"), 3);
        Assert.Equal(100, RankCalculator.GetRankProgress("2500"));
        // Progress stays within 0 to 100: a score of 2500 gives 100 and -50 gives 0.
        Assert.Equal(0, RankCalculator.GetRankProgress("-50"));
        Assert.True(RankCalculator.IsRank("钻石"));
        // A rank name wrapped in brackets is not accepted as a rank.
        Assert.False(RankCalculator.IsRank("[钻石]"));
        Assert.Equal("青铜", new UserProfile { LadderScore = "无天梯分" }.Rank);
    }

    [Fact]
    public void LadderRankCapsFromOneThousand()
    {
        Assert.Equal("999", new UserProfile { LadderRank = "999" }.LadderRank);
        // From 1000 up the rank shows as "999+", and a non-numeric value passes through unchanged.
        Assert.Equal("999+", new UserProfile { LadderRank = "1000" }.LadderRank);
        Assert.Equal("未上榜", new UserProfile { LadderRank = "未上榜" }.LadderRank);
    }

    [Fact]
    public void CommunityLevelBounds()
    {
        Assert.Equal("列兵", new UserProfile { Experience = "999" }.CommunityLevel);
        Assert.Equal("士官", new UserProfile { Experience = "1000" }.CommunityLevel);
        Assert.Equal("大元帅", new UserProfile { Experience = "1599999" }.CommunityLevel);
        // 1600000 experience reaches the top level, and non-numeric experience gives the lowest
        // level.
        Assert.Equal("元首", new UserProfile { Experience = "1600000" }.CommunityLevel);
        Assert.Equal("列兵", new UserProfile { Experience = "很多" }.CommunityLevel);
    }

    [Fact]
    public void LuckyKIdIsShorterThanSevenCharacters()
    {
        Assert.True(new UserProfile { KId = "123456" }.IsLuckyKId);
        Assert.False(new UserProfile { KId = "1234567" }.IsLuckyKId);
        // An id is lucky below seven characters, but an empty id is not.
        Assert.False(new UserProfile { KId = "" }.IsLuckyKId);
    }
}
