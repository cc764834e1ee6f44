/*
 * Runs the leaderboard and member-centre view models against the StandInServer fixture and checks
 * what each screen holds after loading. The member-centre test runs its commands one after another
 * on a single view model, so each later step sees the honour and expiry changes made by the
 * earlier ones.
 */
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class LeaderboardAndMemberTests : IClassFixture<StandInServer>
{
    [Fact]
    public async Task LeaderboardKeepsEightRenumberedWithCachedAvatars()
    {
        var main = new MainViewModel();
        main.NavigateToLeaderboard();
        var vm = Assert.IsType<LeaderboardViewModel>(main.CurrentView);
        // ExecutionTask is the load that navigation already started. Awaiting it, instead of
        // executing the command again, checks that navigating began the load; the null-forgiving
        // operator shows the test counts on that.
        await vm.LoadDataCommand.ExecutionTask!;
        Assert.False(vm.HasError);
        var rankings = new[] { vm.GunKingRanking, vm.YearRanking, vm.LadderRanking, vm.SpeedRanking };
        foreach (var ranking in rankings)
        {
            // GameHubServer's Ranking gives ten rows per type, each with Rank 0. Ranks 1 to 8 here
            // therefore mean each list is cut to eight and renumbered in server order.
            Assert.Equal(Enumerable.Range(1, 8), ranking.Select(r => r.Rank));
        }
        Assert.Equal("gunking_玩家1", vm.GunKingRanking[0].Nickname);
        Assert.Equal("speed_玩家8", vm.SpeedRanking[7].Nickname);
        await TestSetup.WaitUntil(() => rankings.SelectMany(r => r).All(r => File.Exists(r.Avatar)));
    }

    [Fact]
    public async Task MemberCentreShowsSetsHonourSyncsAndRenews()
    {
        var main = await TestSetup.SignIn(StandInServer.Bound);
        main.NavigateToVipMember();
        var vm = Assert.IsType<VipMemberViewModel>(main.CurrentView);
        await vm.LoadDataCommand.ExecuteAsync(null);
        Assert.True(vm.IsCommunityVip);
        Assert.True(vm.IsPerfectVip);
        // Sync is on because the bound account's platform expiry, today plus 90 days, is later
        // than its community expiry, today plus 30.
        Assert.True(vm.IsSyncEnabled);
        Assert.Equal("在Kod官网续费会员", vm.CommunityRenewalButtonText);
        Assert.Contains("会员之星", vm.AvailableHonors);

        vm.OpenPerfectRenewalCommand.Execute(null);
        Assert.True(vm.IsQrCodeVisible);
        // %3D is the URL-encoded '=', so the steamId=<id> pair sits encoded inside a query value
        // of the QR link.
        Assert.Contains("steamId%3D" + StandInServer.Bound, vm.PerfectVipQrCodeUrl);
        vm.CloseQrCodeCommand.Execute(null);

        await vm.SetHonorCommand.ExecuteAsync("会员之星");
        Assert.Equal("会员之星", vm.CurrentHonor);

        await vm.SyncVipCommand.ExecuteAsync(null);
        Assert.Equal("", vm.ErrorMessage);
        Assert.Equal(vm.PerfectVipExpireTime, vm.CommunityVipExpireTime);
        // After the sync both expiries are equal, so there is nothing later to carry over and sync
        // turns off.
        Assert.False(vm.IsSyncEnabled);

        // A community member whose sync is off is warned before the QR code.
        vm.OpenPerfectRenewalCommand.Execute(null);
        Assert.True(vm.IsWarningVisible);
        Assert.False(vm.IsQrCodeVisible);
    }

    [Fact]
    public async Task MemberCentreOffersTheBindLinkToAnUnboundAccount()
    {
        var main = await TestSetup.SignIn(StandInServer.Unbound, bound: false);
        var vm = new VipMemberViewModel(main);
        await vm.LoadDataCommand.ExecuteAsync(null);
        Assert.True(vm.IsUnbound);
        // The steamid value is a JWT, and a JWT's base64url-encoded JSON header begins with "ey".
        Assert.StartsWith("https://game.vipportal.example/cs2-bind?type=bind&steamid=ey", vm.BindUrl);
    }
}
