using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using RalreVia.ViewModels;

// The tests change process-wide environment variables (the API server, PATH, the settings folder).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalreVia.Tests;

public static class TestSetup
{
    /// <summary>
    /// SettingsService keeps its file under XDG_CONFIG_HOME on Linux: point it at a fresh folder.
    /// </summary>
    [ModuleInitializer]
    public static void UseTemporarySettingsFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("ralrevia-config").FullName);

    public static void ResetSettings()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalreVia");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 10000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("condition not met in time");
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Signs in as the login screen does and waits for the account's info and loudspeaker count.
    /// </summary>
    public static async Task<MainViewModel> SignIn(string steamId, bool bound = true)
    {
        var main = new MainViewModel();
        main.SteamId = steamId;
        await WaitUntil(() => main.AvatarLastUpdated != default && (!bound || main.DalabaCount > 0));
        return main;
    }
}

/// <summary>
/// A fresh stand-in community server per test class on a free loopback port; ApiService is pointed
/// at it through RALREVIA_API_SERVER.
/// </summary>
public sealed class StandInServer : IDisposable
{
    public const string Bound = GameHubServer.Program.BoundSteamId;
    public const string Unbound = GameHubServer.Program.UnboundSteamId;
    private readonly WebApplication _app;

    public StandInServer()
    {
        _app = GameHubServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
        _app.StartAsync().GetAwaiter().GetResult();
        Url = _app.Urls.First();
        Environment.SetEnvironmentVariable("RALREVIA_API_SERVER", Url);
    }

    public string Url { get; }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("RALREVIA_API_SERVER", null);
        _app.StopAsync().GetAwaiter().GetResult();
    }
}

/// <summary>
/// A harmless program copied under the name "steam" and started from a folder that holds
/// config/loginusers.vdf, the way SteamHelper finds the Steam client.
/// </summary>
public sealed class StandInSteam : IDisposable
{
    private readonly Process _process;

    public StandInSteam(bool withLoginUsers = true)
    {
        Folder = Directory.CreateTempSubdirectory("steam").FullName;
        var exe = Path.Combine(Folder, "steam");
        File.Copy("/bin/sleep", exe);
        File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        if (withLoginUsers)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "config"));
            File.WriteAllText(Path.Combine(Folder, "config", "loginusers.vdf"), $$"""
                "users"
                {
                	"76561198000000009"
                	{
                		"AccountName"		"old_account"
                		"PersonaName"		"旧账号"
                		"MostRecent"		"0"
                	}
                	"{{StandInServer.Bound}}"
                	{
                		"AccountName"		"test_account"
                		"PersonaName"		"测试玩家"
                		"MostRecent"		"1"
                	}
                }
                """);
        }
        _process = Process.Start(exe, "300");
    }

    public string Folder { get; }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
