/*
 * Checks MainViewModel's screen switching and how UpdateVipStatus turns an expiry string into
 * IsVip and the label text, all without signing in.
 */
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class NavigationTests : IClassFixture<StandInServer>
{
    [Fact]
    public void EachNavigationShowsItsScreen()
    {
        var main = new MainViewModel();
        main.NavigateToServerList();
        Assert.IsType<ServerListViewModel>(main.CurrentView);
        main.NavigateToProfile();
        Assert.IsType<ProfileViewModel>(main.CurrentView);
        main.NavigateToLeaderboard();
        Assert.IsType<LeaderboardViewModel>(main.CurrentView);
        main.NavigateToSettings();
        Assert.IsType<SettingsViewModel>(main.CurrentView);
        main.NavigateToKeyBinding();
        Assert.IsType<KeyBindingViewModel>(main.CurrentView);

        main.NavigateToVipMember();
        var memberCentre = Assert.IsType<VipMemberViewModel>(main.CurrentView);
        // Going back from the member centre lands on the server list, not on the key binding
        // screen shown before it.
        memberCentre.GoBackCommand.Execute(null);
        Assert.IsType<ServerListViewModel>(main.CurrentView);
    }

    [Fact]
    public void VipStatusFollowsTheExpiry()
    {
        var main = new MainViewModel();
        // "永久" means permanent and yields the permanent label, which carries no date.
        main.UpdateVipStatus("永久");
        Assert.True(main.IsVip);
        Assert.Equal("永久VIP", main.VipLabelText);

        var future = DateTime.Today.AddDays(10);
        main.UpdateVipStatus(future.ToString("yyyy-MM-dd HH:mm:ss"));
        Assert.True(main.IsVip);
        // Only the date part of the expiry appears in the label.
        Assert.Equal($"VIP 至 {future:yyyy-MM-dd}", main.VipLabelText);

        main.UpdateVipStatus("2000-01-01 00:00:00");
        Assert.False(main.IsVip);
        Assert.Equal("", main.VipLabelText);

        main.UpdateVipStatus("永久");
        // A later non-date value such as "未开通" clears a permanent status. The status is therefore
        // worked out again on each call rather than kept.
        main.UpdateVipStatus("未开通");
        Assert.False(main.IsVip);
        Assert.Equal("", main.VipLabelText);
    }
}
