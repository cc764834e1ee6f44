using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class SettingsAndKeyBindingTests : IClassFixture<StandInServer>
{
    [Fact]
    public void SettingsScreenShowsAndSavesTheCompanionToolChoice()
    {
        TestSetup.ResetSettings();
        // Never chosen: the start shows the welcome prompt.
        Assert.Null(SettingsService.GetRunKACOnStartup());
        var main = new MainViewModel();
        var vm = new SettingsViewModel(main);
        // The view model shows a choice that was never made as false.
        Assert.False(vm.RunKACOnStartup);

        // Setting the property saves the choice at once. A second view model then reads it back
        // from SettingsService.
        vm.RunKACOnStartup = true;
        Assert.True(SettingsService.GetRunKACOnStartup());
        Assert.True(new SettingsViewModel(main).RunKACOnStartup);
    }

    [Fact]
    public async Task UpdateCheckReportsUpToDateOrFailure()
    {
        var vm = new SettingsViewModel(new MainViewModel());
        await vm.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal("当前已是最新版本 (1.0.0)", vm.UpdateMessage);

        var server = Environment.GetEnvironmentVariable("RALREVIA_API_SERVER");
        // Nothing listens on port 1 of the loopback address, so the check fails. The view model
        // reports this through UpdateMessage instead of throwing.
        Environment.SetEnvironmentVariable("RALREVIA_API_SERVER", "http://127.0.0.1:1");
        try
        {
            var offline = new SettingsViewModel(new MainViewModel());
            await offline.CheckForUpdatesCommand.ExecuteAsync(null);
            Assert.Equal("检查更新失败，请稍后重试", offline.UpdateMessage);
        }
        finally
        {
            Environment.SetEnvironmentVariable("RALREVIA_API_SERVER", server);
        }
    }

    [Fact]
    public async Task UpdateDownloadReportsProgressToTheEnd()
    {
        var api = new ApiService();
        var info = await api.GetUpdateInfoAsync();
        var zip = Path.GetTempFileName();
        var reported = new List<double>();
        // The callback receives progress fractions, and the last one must be exactly 1. The file
        // that was written must be a zip containing RalreVia.exe.
        Assert.True(await api.DownloadFileAsync(info!.Url, zip, reported.Add));
        Assert.Equal(1, reported.Last());
        using var archive = System.IO.Compression.ZipFile.OpenRead(zip);
        Assert.Contains(archive.Entries, e => e.Name == "RalreVia.exe");

        // A URL the server does not serve makes DownloadFileAsync return false rather than throw.
        Assert.False(await api.DownloadFileAsync(info.Url + ".missing", zip, reported.Add));
    }

    [Fact]
    public void KeyBindsNeedSteam()
    {
        // No StandInSteam is running here, so no Steam path is found and Save stops with that
        // status.
        var vm = new KeyBindingViewModel(new MainViewModel());
        vm.AddBindingCommand.Execute(null);
        vm.SaveCommand.Execute(null);
        Assert.Equal("未找到 Steam 路径，请先启动 Steam", vm.StatusMessage);
    }

    [Fact]
    public void KeyBindsAreSavedWithoutKeylessRowsAndReadBack()
    {
        using var steam = new StandInSteam();
        var main = new MainViewModel();
        var vm = new KeyBindingViewModel(main);
        Assert.Empty(vm.Bindings);
        // The command keeps its semicolons and spaces and is wrapped in quotes when written.
        vm.Bindings.Add(new BindingItem { Key = "F3", Command = "buy ak47; buy m4a1" });
        // A row with an empty key is left out of the file.
        vm.Bindings.Add(new BindingItem { Key = "", Command = "noclip" });
        // An emote is written as a bind that runs say with its name, so F5 with GG becomes bind
        // "F5" "say GG".
        vm.Emotes.Add(new EmoteItem { Key = "F5", Name = "GG" });
        vm.SaveCommand.Execute(null);

        var file = Path.Combine(steam.Folder, "steamapps", "common", "Counter-Strike Global Offensive", "game", "csgo", "cfg", "ralrevia_binds.cfg");
        Assert.Equal(new[] { "bind \"F3\" \"buy ak47; buy m4a1\"", "bind \"F5\" \"say GG\"" }, File.ReadAllLines(file));

        // A fresh view model reads the file back, turning the say bind into an emote and the other
        // line into a binding.
        var reopened = new KeyBindingViewModel(main);
        var binding = Assert.Single(reopened.Bindings);
        Assert.Equal(("F3", "buy ak47; buy m4a1"), (binding.Key, binding.Command));
        var emote = Assert.Single(reopened.Emotes);
        Assert.Equal(("F5", "GG"), (emote.Key, emote.Name));
    }
}
