/*
 * Opens the profile screen for the bound and the unbound account. It checks the figures, the bind
 * link, check-in, titles and loudspeakers against the StandInServer fixture. OpenProfile signs in
 * and navigates, then polls until loading ends, because navigation starts the load without handing
 * back a task.
 */
using System.IdentityModel.Tokens.Jwt;
using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class ProfileTests : IClassFixture<StandInServer>
{
    /// <summary>
    /// Signs in as bound only for StandInServer.Bound. It then waits until either the stats have
    /// arrived or the account is marked unbound.
    /// </summary>
    internal static async Task<(MainViewModel Main, ProfileViewModel Profile)> OpenProfile(string steamId)
    {
        var main = await TestSetup.SignIn(steamId, bound: steamId == StandInServer.Bound);
        main.NavigateToProfile();
        var profile = Assert.IsType<ProfileViewModel>(main.CurrentView);
        await TestSetup.WaitUntil(() => !profile.IsLoading && (profile.UserProfile != null || profile.IsUnbound));
        return (main, profile);
    }

    [Fact]
    public async Task BoundAccountShowsStatsRankTextPointsAndVip()
    {
        var (main, profile) = await OpenProfile(StandInServer.Bound);
        var stats = profile.UserProfile!;
        Assert.Equal("测试玩家", stats.Nickname);
        Assert.Equal("1150", stats.LadderScore);
        // Rank is derived from LadderScore, as RuleTests checks, not from the worn honour, even
        // though both read 白银 here.
        Assert.Equal("白银", stats.Rank);
        Assert.Equal(75, stats.RankProgress);
        Assert.Equal("#C0C0C0", stats.RankColor);
        Assert.Equal("1520", stats.Kills);
        // 15 is the rank field of top1.php's stats, which is below the 999+ cap.
        Assert.Equal("15", stats.LadderRank);
        // A value that itself holds ':' stays whole.
        Assert.Equal("STEAM_1:1:19999", stats.StoreId);
        Assert.Equal("5", stats.WzdPoints);
        Assert.False(profile.IsVipExpired);
        Assert.True(main.IsVip);
        Assert.StartsWith("VIP 至 ", profile.VipLabelText);
        Assert.Equal("猎豹战队", profile.UserTeamName);
        // The team "猎豹战队|队长" is split at '|' into a name and a role.
        Assert.Equal("队长", profile.UserTeamRole);
    }

    [Fact]
    public async Task UnboundAccountGetsABindLinkCarryingItsSteamId()
    {
        var (_, profile) = await OpenProfile(StandInServer.Unbound);
        Assert.True(profile.IsUnbound);
        Assert.Null(profile.UserProfile);
        var token = profile.BindUrl!.Split("steamid=")[1];
        // ReadJwtToken decodes the token without checking its signature. This only proves the
        // token carries the Steam id as its steamid claim.
        Assert.Equal(StandInServer.Unbound, new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Single(c => c.Type == "steamid").Value);
    }

    [Fact]
    public async Task CheckInNeedsAPlayedGameAndWorksOnceADay()
    {
        // Check-in below must start with no game played and no check-in recorded.
        TestSetup.ResetSettings();
        var (_, profile) = await OpenProfile(StandInServer.Bound);
        Assert.Equal("签到", profile.CheckInButtonText);

        await profile.CheckInCommand.ExecuteAsync(null);
        Assert.Equal("请先通过RalreVia启动过一次游戏才能签到！", profile.FeedbackMessage);
        // Check-in is refused for that reason alone, and the button stays enabled for a later try.
        Assert.False(profile.IsCheckInDisabled);

        SettingsService.SetHasPlayedGame(true);
        await profile.CheckInCommand.ExecuteAsync(null);
        Assert.StartsWith("签到成功", profile.FeedbackMessage);
        Assert.True(profile.IsCheckInDisabled);
        Assert.Equal(DateTime.Today, SettingsService.GetLastCheckInDate());
        // The profile reloaded after check-in keeps its text points.
        Assert.Equal("5", profile.UserProfile!.WzdPoints);

        await profile.CheckInCommand.ExecuteAsync(null);
        // This text differs from gameqd.php's own already-checked-in reply.
        Assert.Equal("你今天签过到啦！", profile.FeedbackMessage);
    }

    [Fact]
    public async Task SelectingAnOwnedTitleWearsIt()
    {
        var (main, profile) = await OpenProfile(StandInServer.Bound);
        var titles = profile.OwnedTitlesList;
        // The rank title comes first. The owned titles follow, taken from stats.php's "拥有头衔:神枪手,
        // 老兵" and split at the comma with the space dropped.
        Assert.Equal(new[] { "白银", "神枪手", "老兵" }, titles.Select(t => t.Value));
        Assert.True(titles[0].IsRankTitle);

        await profile.SelectTitleCommand.ExecuteAsync(titles[2]);
        Assert.Equal("老兵", main.CurrentUserHonor);
        Assert.True(profile.OwnedTitlesList.Single(t => t.Value == "老兵").IsInUse);
        // A fresh ApiService reads stats.php again, whose 当前头衔 line shows the server's honour, so
        // this proves the choice reached the server.
        var stats = await new ApiService().GetUserStatsAsync(StandInServer.Bound);
        Assert.Equal("老兵", stats!.CurrentTitle);
    }
}

/// <summary>
/// A class of its own, so that its stand-in starts with the account's loudspeakers untouched.
/// </summary>
public class LoudspeakerTests : IClassFixture<StandInServer>
{
    [Fact]
    public async Task LoudspeakerReportsSendsAndRunsOut()
    {
        var (main, profile) = await ProfileTests.OpenProfile(StandInServer.Bound);
        await profile.ShoutCommand.ExecuteAsync(null);
        // With an empty message the call only reports the count, which starts at 2.
        Assert.Equal("剩余大喇叭：2", profile.FeedbackMessage);

        for (var left = 1; left >= 0; left--)
        {
            profile.ShoutMessage = "大家好";
            await profile.ShoutCommand.ExecuteAsync(null);
            Assert.Equal("已发送: 大家好", profile.FeedbackMessage);
            // The two shouts in the loop use up both: the count falls to 1, then 0, and the
            // message is cleared after each send.
            Assert.Equal(left, main.DalabaCount);
            Assert.Equal("", profile.ShoutMessage);
        }

        profile.ShoutMessage = "还有吗";
        await profile.ShoutCommand.ExecuteAsync(null);
        Assert.Equal("大喇叭数量不足，剩余大喇叭：0", profile.FeedbackMessage);
        // With none left the shout fails and the typed message is kept.
        Assert.Equal("还有吗", profile.ShoutMessage);
    }
}
