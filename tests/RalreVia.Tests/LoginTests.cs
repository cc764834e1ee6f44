/*
 * Checks how SteamHelper finds the running Steam client, its most recent user and the avatar
 * cache. It then checks what MainViewModel holds after TestSetup.SignIn.
 */
using RalreVia.Helpers;

namespace RalreVia.Tests;

/// <summary>
/// LoginViewModel cannot load without WPF; these cover SteamHelper's part of the login and what
/// MainViewModel does once the account is signed in.
/// </summary>
public class LoginTests : IClassFixture<StandInServer>
{
    [Fact]
    public void RunningSteamGivesItsFolderAndTheMostRecentUser()
    {
        using var steam = new StandInSteam();
        Assert.True(SteamHelper.IsSteamRunning());
        var steamPath = SteamHelper.GetSteamPath();
        Assert.Equal(steam.Folder, steamPath);

        var user = SteamHelper.GetLocalLoggedInUser(steamPath!);
        Assert.NotNull(user);
        Assert.Equal(StandInServer.Bound, user.SteamID);
        Assert.Equal("测试玩家", user.PersonaName);
    }

    [Fact]
    public void NoLoginUsersFileGivesNoUser()
    {
        using var steam = new StandInSteam(withLoginUsers: false);
        // Without the login users file there is no user to read, and the result is null rather
        // than an exception.
        Assert.Null(SteamHelper.GetLocalLoggedInUser(steam.Folder));
    }

    [Fact]
    public async Task AvatarIsDownloadedIntoTheCacheUnderTheNameLoginLooksFor()
    {
        var url = await SteamHelper.GetAvatarUrlAsync(StandInServer.Bound);
        Assert.NotNull(url);
        var path = await SteamHelper.DownloadAndCacheAvatarAsync(url, "login_test");
        // The cached name is the given key plus "_ralrelin.png", under Cache/Avatars in the
        // program folder: "login_test" gives login_test_ralrelin.png.
        Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", "Avatars", "login_test_ralrelin.png"), path);
        Assert.True(new FileInfo(path!).Length > 0);

        // If the URL is a GameHubServer /img/avatar_….png address, appending /missing adds a
        // second path segment. The one-segment /img/{name} route does not match it, so the
        // download fails and yields null.
        Assert.Null(await SteamHelper.DownloadAndCacheAvatarAsync(url + "/missing", "login_missing"));
    }

    [Fact]
    public async Task SigningInFillsTeamHonourAvatarAndLoudspeakers()
    {
        var main = await TestSetup.SignIn(StandInServer.Bound);
        // The team keeps its '|' separator here; ProfileViewModel is the one that splits it into
        // name and role.
        Assert.Equal("猎豹战队|队长", main.CurrentUserTeam);
        Assert.Equal("白银", main.CurrentUserHonor);
        Assert.EndsWith($"{StandInServer.Bound}_ralrelin.png", main.CurrentUserAvatar);
        Assert.True(File.Exists(main.CurrentUserAvatar));
        Assert.Equal(2, main.DalabaCount);
    }
}
