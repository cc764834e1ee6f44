// Stand-in for the community's web server (the gamehub.example hosts that ApiService calls), which
// cannot be reached from here. It serves every path that the launcher calls, in the shapes that
// ApiService parses, from a small in-memory state. Start it with
//   dotnet run --project stubs/GameHubServer -- --urls http://127.0.0.1:5080
// and point the launcher at it with RALREVIA_API_SERVER=http://127.0.0.1:5080.
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GameHubServer;

public class Account
{
    public required string SteamId { get; init; }
    public required string Nickname { get; init; }
    public bool IsBound { get; init; }
    public string Honor { get; set; } = "";
    public int Dalaba { get; set; }
    public DateTime CommunityVipExpiry { get; set; }
    public DateTime PerfectVipExpiry { get; set; }
    public DateOnly? LastCheckIn { get; set; }
    public int KCoins { get; set; } = 100;
}

public class TextPointRecord
{
    [JsonIgnore] public string ServerId { get; set; } = "";
    public string Id { get; set; } = "";
    public string Text { get; set; } = "";
    public string MapName { get; set; } = "";
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    public double PositionZ { get; set; }
    public int FontSize { get; set; }
    public string FontName { get; set; } = "";
    public int ColorR { get; set; }
    public int ColorG { get; set; }
    public int ColorB { get; set; }
    public int ColorA { get; set; }
    public string SelectedColor { get; set; } = "";
    public string CreatedBy { get; set; } = "";
    public string CreatorSteamID { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

public class Program
{
    public const string BoundSteamId = "76561198000000001";
    public const string UnboundSteamId = "76561198000000002";

    // A 1x1 PNG handed out for every avatar and post image.
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Names are written exactly as the launcher reads them: some replies are parsed
        // case-sensitively.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var gate = new object();
        var accounts = new Dictionary<string, Account>
        {
            [BoundSteamId] = new Account
            {
                SteamId = BoundSteamId, Nickname = "测试玩家", IsBound = true, Honor = "白银", Dalaba = 2,
                CommunityVipExpiry = DateTime.Today.AddDays(30), PerfectVipExpiry = DateTime.Today.AddDays(90)
            },
            [UnboundSteamId] = new Account { SteamId = UnboundSteamId, Nickname = "新玩家" }
        };
        var servers = new[]
        {
            new { Name = "RalreVia 竞技 #1", Ip = "127.0.0.1", Port = 27015, Map = "de_mirage", Players = 2, MaxPlayers = 10 },
            new { Name = "RalreVia 休闲 #2", Ip = "127.0.0.1", Port = 27016, Map = "de_dust2", Players = 1, MaxPlayers = 20 }
        };
        var players = new Dictionary<string, object[]>
        {
            ["127.0.0.1:27015"] = new object[] { new { Name = "Alpha", Score = 21, Duration = "35:10" }, new { Name = "Bravo", Score = 9, Duration = "12:04" } },
            ["127.0.0.1:27016"] = new object[] { new { Name = "Charlie", Score = 3, Duration = "05:42" } }
        };
        var textPointServers = new[] { new { Id = "1", Name = "竞技 #1" }, new { Id = "2", Name = "休闲 #2" } };
        var textPoints = new List<TextPointRecord>();
        var nextPointId = 1;

        string Origin(HttpRequest r) => $"{r.Scheme}://{r.Host}";
        Account? Find(string? steamId) => steamId != null && accounts.TryGetValue(steamId, out var a) ? a : null;
        Account? FindBound(string? steamId) => Find(steamId) is { IsBound: true } a ? a : null;

        app.MapGet("/img/{name}", (string name) => Results.Bytes(Png, "image/png"));

        app.MapGet("/api/server.php", () => Results.Json(new { code = 0, data = servers }));

        app.MapGet("/api_player.php", (string server) => players.TryGetValue(server, out var list)
            ? Results.Json(new { code = 0, players = list })
            : Results.Json(new { code = 1, players = Array.Empty<object>() }));

        app.MapGet("/steamtest", (HttpRequest r, string steamid) => Find(steamid) is { } a
            ? Results.Json(new
            {
                Code = 0, a.Nickname, Avatar = $"{Origin(r)}/img/avatar_{a.SteamId}.png",
                Team = a.IsBound ? "猎豹战队|队长" : null, Honor = a.IsBound ? a.Honor : null
            })
            : Results.Json(new { Code = 404 }, statusCode: 404));

        app.MapGet("/lvl/stats.php", (string steam64) =>
        {
            if (FindBound(steam64) is not { } a) return Results.Text("没有找到匹配的结果");
            lock (gate)
            {
                return Results.Text(string.Join("<br>",
                    $"昵称:{a.Nickname}", "UID:10001", "K号:12345", $"K币:{a.KCoins}", "交易币:20", "经验值:12000",
                    "天梯分:1150", "登顶数:3", "游戏K币:50", "Store积分:800", $"当前头衔:{a.Honor}", "拥有头衔:神枪手, 老兵",
                    $"VIP到期时间:{a.CommunityVipExpiry:yyyy-MM-dd HH:mm:ss}", "StoreID:STEAM_1:1:19999", $"SteamID:{a.SteamId}"),
                    "text/html");
            }
        });

        app.MapGet("/top1.php", (string? ajax, string? steam64) =>
        {
            if (ajax == null) return Results.Text("<html><body><h1>排行榜</h1></body></html>", "text/html");
            return FindBound(steam64) == null
                ? Results.Json(new { code = 1 })
                : Results.Json(new
                {
                    code = 0,
                    data = new
                    {
                        kills = 1520, deaths = 1210, headshots = 610, playtime = 360000, headshot_ratio = "40.1%",
                        kd_ratio = "1.26", playtime_hours = 100, assists = 330, round_win = 800, rank = 15
                    }
                });
        });

        app.MapGet("/ralrevia/check.php", () => Results.Text("ok"));

        app.MapGet("/lvl/gameqd.php", (string steamid) =>
        {
            if (FindBound(steamid) is not { } a) return Results.Text("没有找到匹配的结果");
            lock (gate)
            {
                var today = DateOnly.FromDateTime(DateTime.Today);
                if (a.LastCheckIn == today) return Results.Text("今天已经签到过了");
                a.LastCheckIn = today;
                a.KCoins += 10;
                return Results.Text("签到成功，获得 10 K币");
            }
        });

        app.MapGet("/cs2ucp/sync_data.php", (string uid) => Results.Json(new { status = "success" }));

        app.MapGet("/api_posts.php", (HttpRequest r) => Results.Json(new
        {
            Code = 200,
            Data = new object[]
            {
                new
                {
                    Id = 2, Title = "新地图上线", Author = "管理员", Content = "本周竞技服加入了新地图。",
                    Images = new[] { $"{Origin(r)}/img/post_2_1.png", $"{Origin(r)}/img/post_2_2.png" }, CreatedAt = "2026-12-01 20:00:00"
                },
                new { Id = 1, Title = "服务器维护公告", Author = "管理员", Content = "周三凌晨维护两小时。", Images = Array.Empty<string>(), CreatedAt = "2026-11-20 10:00:00" }
            }
        }));

        app.MapGet("/dalaba.php", (string steamid, string? msg) =>
        {
            if (FindBound(steamid) is not { } a) return Results.Json(new { Code = 404, Msg = "未找到账号", Dalaba = 0 });
            lock (gate)
            {
                if (msg == null) return Results.Json(new { Code = 0, Msg = "", a.Dalaba });
                if (a.Dalaba <= 0) return Results.Json(new { Code = 1, Msg = "大喇叭数量不足", a.Dalaba });
                a.Dalaba--;
                return Results.Json(new { Code = 0, Msg = "", a.Dalaba, Result = $"已发送: {msg}" });
            }
        });

        app.MapGet("/api/ranks.php", (HttpRequest r, string type) =>
            type is "gunking" or "annual" or "ladder"
                ? Results.Json(new { code = 0, data = Ranking(r, type) })
                : Results.Json(new { code = 1, data = Array.Empty<object>() }));

        app.MapGet("/api/top_players.php", (HttpRequest r) => Results.Json(Ranking(r, "speed")));

        object[] Ranking(HttpRequest r, string type) => Enumerable.Range(1, 10).Select(i => (object)new
        {
            Rank = 0, Nickname = $"{type}_玩家{i}", SteamId = $"7656119800001{i:D4}", UserId = $"{i}",
            Score = $"{(11 - i) * 100}", Avatar = $"{Origin(r)}/img/rank_{type}_{i}.png"
        }).ToArray();

        app.MapGet("/member_hall.php", (HttpRequest r, string steamid) =>
        {
            if (FindBound(steamid) is not { } a) return Results.Json(new { Code = 404, Message = "未找到绑定的社区账号" });
            lock (gate)
            {
                object Detail(DateTime expiry, bool withHonors) => new
                {
                    IsVip = expiry > DateTime.Now, DaysLeft = Math.Max(0, (expiry.Date - DateTime.Today).Days),
                    ExpireTime = expiry.ToString("yyyy-MM-dd HH:mm:ss"),
                    CurrentHonor = withHonors ? a.Honor : null,
                    AvailableHonors = withHonors ? new[] { "SVIP", "VIP", "会员之星" } : null
                };
                return Results.Json(new
                {
                    Code = 0, Message = "",
                    Data = new
                    {
                        UserName = a.Nickname, UserAvatar = $"{Origin(r)}/img/avatar_{a.SteamId}.png",
                        VipInfo = new { CommunityVip = Detail(a.CommunityVipExpiry, true), PerfectVip = Detail(a.PerfectVipExpiry, false) }
                    }
                });
            }
        });

        // The membership sync carries the later platform expiry over to the community membership.
        app.MapPost("/member_hall.php", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            if (form["action"] != "sync_vip" || FindBound(form["steamid"]) is not { } a) return Results.Json(new { Code = 404, Message = "未找到绑定的社区账号" });
            lock (gate)
            {
                if (a.PerfectVipExpiry <= a.CommunityVipExpiry) return Results.Json(new { Code = 1, Message = "无需同步" });
                a.CommunityVipExpiry = a.PerfectVipExpiry;
                return Results.Json(new { Code = 0, Message = "同步成功" });
            }
        });

        app.MapPost("/honor_api.php", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            if (form["action"] != "set_honor" || FindBound(form["steamid"]) is not { } a) return Results.Json(new { Code = 404, Message = "未找到绑定的社区账号" });
            string honor = form["honor"].ToString();
            if (string.IsNullOrWhiteSpace(honor)) return Results.Json(new { Code = 1, Message = "头衔不能为空" });
            lock (gate) a.Honor = honor;
            return Results.Json(new { Code = 0, Message = "ok" });
        });

        app.MapGet("/api_wzd.php", (string steamid, string? action, string? server_id) =>
        {
            if (FindBound(steamid) == null) return Results.Json(new { code = 404, msg = "未找到绑定的社区账号" });
            lock (gate)
            {
                return action switch
                {
                    null => Results.Json(new { code = 0, data = new { wzd = 5 } }),
                    "list_servers" => Results.Json(new { code = 0, data = textPointServers }),
                    "list_points" => Results.Json(new
                    {
                        code = 0,
                        data = textPoints.Where(p => p.ServerId == server_id).ToArray()
                    }),
                    _ => Results.Json(new { code = 1, msg = "未知操作" })
                };
            }
        });

        app.MapPost("/api_wzd.php", async (HttpRequest r, string steamid, string action) =>
        {
            var body = await JsonSerializer.DeserializeAsync<JsonElement>(r.Body);
            string Text(string name) => body.TryGetProperty(name, out var v) ? v.ToString() : "";
            if (FindBound(steamid) == null) return Results.Json(new { code = 404, msg = "未找到绑定的社区账号" });
            lock (gate)
            {
                var existing = textPoints.FirstOrDefault(p => p.Id == Text("point_id") && p.ServerId == Text("server_id"));
                if (action == "delete_point")
                {
                    if (existing == null) return Results.Json(new { code = 1, msg = "文字点不存在" });
                    textPoints.Remove(existing);
                    return Results.Json(new { code = 0, msg = "" });
                }
                if (action is not ("create_point" or "update_point")) return Results.Json(new { code = 1, msg = "未知操作" });
                if (string.IsNullOrWhiteSpace(Text("text"))) return Results.Json(new { code = 1, msg = "文字内容不能为空" });
                if (action == "update_point" && existing == null) return Results.Json(new { code = 1, msg = "文字点不存在" });
                var point = existing ?? new TextPointRecord
                {
                    Id = (nextPointId++).ToString(), ServerId = Text("server_id"), SelectedColor = Text("selected_color"),
                    CreatedBy = accounts[steamid].Nickname, CreatorSteamID = steamid, CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                point.Text = Text("text");
                point.MapName = Text("map_name");
                point.PositionX = body.GetProperty("position_x").GetDouble();
                point.PositionY = body.GetProperty("position_y").GetDouble();
                point.PositionZ = body.GetProperty("position_z").GetDouble();
                point.FontSize = body.GetProperty("font_size").GetInt32();
                point.FontName = Text("font_name");
                point.ColorR = body.GetProperty("color_r").GetInt32();
                point.ColorG = body.GetProperty("color_g").GetInt32();
                point.ColorB = body.GetProperty("color_b").GetInt32();
                point.ColorA = body.GetProperty("color_a").GetInt32();
                if (existing == null) textPoints.Add(point);
                return Results.Json(new { code = 0, msg = "" });
            }
        });

        app.MapGet("/ralrevia/update.php", (HttpRequest r) => Results.Json(new { Version = "1.0.0", Url = $"{Origin(r)}/ralrevia/RalreVia.zip" }));

        // The published zip holds the program folder; here it holds one placeholder file.
        app.MapGet("/ralrevia/RalreVia.zip", () =>
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("RalreVia.exe").Open()))
            {
                writer.Write("stand-in build 1.0.0");
            }
            return Results.Bytes(zip.ToArray(), "application/zip");
        });

        return app;
    }
}
