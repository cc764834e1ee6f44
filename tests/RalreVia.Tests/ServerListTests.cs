using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class ServerListTests : IClassFixture<StandInServer>
{
    [Fact]
    public async Task ServersPlayersAndPostsLoad()
    {
        var main = new MainViewModel();
        main.NavigateToServerList();
        var vm = Assert.IsType<ServerListViewModel>(main.CurrentView);
        await vm.RefreshCommand.ExecutionTask!;
        Assert.Equal(2, vm.Servers.Count);

        vm.SelectedServer = vm.Servers[0];
        await vm.LoadPlayersCommand.ExecutionTask!;
        Assert.Equal(new[] { "Alpha", "Bravo" }, vm.Players.Select(p => p.Name));

        // A post with two images is laid out as a text block followed by a single gallery block
        // that holds both images.
        vm.SelectedPost = vm.Posts.First(p => p.Images.Count == 2);
        Assert.Equal(new[] { "Text", "Gallery" }, vm.PostBlocks.Select(b => b.Type));
        Assert.Equal(vm.SelectedPost.Content, vm.PostBlocks[0].Content);
        var gallery = vm.PostBlocks[1];
        Assert.Equal("1/2", gallery.GalleryCounter);
        // Going back from the first image wraps around to the last one. The counter goes from 1/2
        // to 2/2, and the current image becomes Images[1].
        gallery.PrevImageCommand.Execute(null);
        Assert.Equal("2/2", gallery.GalleryCounter);
        Assert.Equal(vm.SelectedPost.Images[1], gallery.CurrentGalleryImage);

        // A post without images gets no gallery block, only its text.
        vm.SelectedPost = vm.Posts.First(p => p.Images.Count == 0);
        Assert.Equal(new[] { "Text" }, vm.PostBlocks.Select(b => b.Type));
    }

    [Fact]
    public async Task JoiningAServerOpensTheConnectAddressAndRecordsAPlayedGame()
    {
        // Starting with no settings folder lets the final assertion show that the join itself
        // recorded the played game.
        TestSetup.ResetSettings();
        // The shell's URL opener here is xdg-open: a stand-in on PATH records what it is given.
        var bin = Directory.CreateTempSubdirectory("opener").FullName;
        var record = Path.Combine(bin, "opened.txt");
        var opener = Path.Combine(bin, "xdg-open");
        File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" > '{record}'\n");
        File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", $"{bin}:{path}");
        try
        {
            var vm = new ServerListViewModel(new MainViewModel());
            await vm.RefreshCommand.ExecutionTask!;
            vm.JoinServerCommand.Execute(vm.Servers[1]);
            // The opener runs as a separate process, so the test polls until the record is
            // non-empty instead of reading it right after Execute.
            await TestSetup.WaitUntil(() => File.Exists(record) && File.ReadAllText(record).Length > 0);
            Assert.Equal("steam://connect/127.0.0.1:27016", File.ReadAllText(record).Trim());
            Assert.True(SettingsService.GetHasPlayedGame());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
