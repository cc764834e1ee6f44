using RalreVia.Services;
using RalreVia.ViewModels;

namespace RalreVia.Tests;

public class TextPointTests : IClassFixture<StandInServer>
{
    [Fact]
    public async Task PointsAreCreatedUpdatedAndDeleted()
    {
        // Built as ProfileViewModel.OpenTextPointManager builds it.
        var vm = new TextPointManagerViewModel(new ApiService(), StandInServer.Bound);
        await vm.LoadCommand.ExecutionTask!;
        Assert.Equal(5, vm.WzdPoints);
        Assert.Equal(new[] { "竞技 #1", "休闲 #2" }, vm.Servers.Select(s => s.Name));

        vm.SelectedServer = vm.Servers[0];
        await vm.LoadPointsCommand.ExecutionTask!;
        Assert.Empty(vm.Points);

        // No point is selected, so EditingPoint describes a new point and Save creates it. ColorG
        // set to 0 must come back unchanged.
        vm.EditingPoint.Text = "欢迎来到竞技服";
        vm.EditingPoint.MapName = "de_mirage";
        vm.EditingPoint.ColorG = 0;
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal("Success", vm.StatusMessage);
        var created = Assert.Single(vm.Points);
        Assert.Equal("欢迎来到竞技服", created.Text);
        Assert.Equal(0, created.ColorG);

        // Selecting the created point makes the next Save update it, so Points still holds a
        // single entry.
        vm.SelectedPoint = created;
        vm.EditingPoint.Text = "欢迎回来";
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal("欢迎回来", Assert.Single(vm.Points).Text);

        vm.SelectedPoint = vm.Points[0];
        await vm.DeleteCommand.ExecuteAsync(null);
        Assert.Equal("Success", vm.StatusMessage);
        Assert.Empty(vm.Points);
    }

    [Fact]
    public async Task EmptyTextIsRefusedAndAddsNothing()
    {
        var vm = new TextPointManagerViewModel(new ApiService(), StandInServer.Bound);
        await vm.LoadCommand.ExecutionTask!;
        vm.SelectedServer = vm.Servers[1];
        // EditingPoint's text was never set, so Save is refused and nothing is added.
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal("文字内容不能为空", vm.StatusMessage);
        Assert.Empty(vm.Points);
    }
}
