/*
 * Wraps the launcher's remote HTTP endpoints for server lists, profile and combat stats, check-in,
 * player lists, text points, posts, shouts, rankings, VIP and honor actions, data sync, update
 * info and file downloads. All traffic goes through one HttpClient built in the constructor. When
 * an environment variable is set, ApiServerRedirect can send that traffic to another origin. Each
 * request method builds its URL, sends one request (GetUserStatsAsync may send two) and parses
 * JSON or line-based text. Each one catches its own exceptions, so callers get an empty list,
 * null, zero, a failure tuple or an error string instead. No call order is needed after
 * construction; the methods share only the client and its settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RalreVia.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RalreVia.Services
{
    /// <summary>
    /// Every request made by an instance shares the handler chain, timeout and User-Agent set up in
    /// the constructor.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// These are base URLs that several methods reuse or extend with query strings; the other
        /// endpoints are written inline in their methods.
        /// </summary>
        private const string ServerApiUrl = "https://shequfu.gamehub.example/api/server.php";
        private const string UserInfoApiUrl = "https://game.gamehub.example/steamtest";
        /// <summary>
        /// Unlike its neighbours this constant is public, so it can be read from outside the class;
        /// GetUserStatsAsync appends ajax and action parameters to it for the combat-stats call.
        /// </summary>
        public const string TopApiUrl = "https://ucp.gamehub.example/top1.php";
        private const string PostsApiUrl = "https://game.gamehub.example/api_posts.php";
        private const string DalabaApiUrl = "https://game.gamehub.example/dalaba.php";

        /// <summary>
        /// Created once in the constructor and never replaced, so the timeout and header settings
        /// below apply to every call.
        /// </summary>
        private readonly HttpClient _httpClient;

        public ApiService()
        {
            // The plain handler is always the final stage; when the override is set it sits
            // beneath ApiServerRedirect.
            var handler = new HttpClientHandler();
            // RALREVIA_API_SERVER (e.g. http://127.0.0.1:5080) sends every request to that origin
            // instead, keeping path and query.
            var apiServer = Environment.GetEnvironmentVariable("RALREVIA_API_SERVER");
            // An empty variable counts as unset. A value that is not an absolute URI makes new Uri
            // throw here, so construction itself fails rather than any later request.
            _httpClient = new HttpClient(string.IsNullOrEmpty(apiServer) ? handler : new ApiServerRedirect(new Uri(apiServer), handler));
            // A timeout surfaces as an exception, which each method's catch turns into that
            // method's fallback result.
            _httpClient.Timeout = TimeSpan.FromSeconds(10);
            // This fixed product name and version pair is sent as the User-Agent on every request.
            _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("RalreViaLauncher/1.0");
        }

        private sealed class ApiServerRedirect(Uri origin, HttpMessageHandler inner) : DelegatingHandler(inner)
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new Uri(origin, request.RequestUri!.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Returns Data only when the envelope parses and Code is 0. A nonzero code, a JSON null
        /// body, an HTTP error status or invalid JSON all end in a new empty list, so an empty
        /// result does not tell failure from no servers.
        /// </summary>
        public async Task<List<ServerInfo>> GetServersAsync()
        {
            try
            {
                var response = await _httpClient.GetFromJsonAsync<ServerResponse>(ServerApiUrl);
                if (response != null && response.Code == 0)
                {
                    return response.Data;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error: {ex.Message}");
            }
            return new List<ServerInfo>();
        }

        /// <summary>
        /// The deserialized object is passed straight through. The result is null for any exception
        /// and also when the body is the JSON literal null.
        /// </summary>
        public async Task<RalrelinUserInfo?> GetRalrelinUserInfoAsync(string steamId)
        {
            try
            {
                var url = $"{UserInfoApiUrl}?type=info&steamid={steamId}";
                return await _httpClient.GetFromJsonAsync<RalrelinUserInfo>(url);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetRalrelinUserInfo): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a profile in two stages. First a text stats page is parsed as key-value lines;
        /// then an optional JSON combat call runs, whose failure only leaves the combat fields
        /// unset. The result is never null: failures come back as a UserProfile carrying
        /// ErrorMessage, so callers should check that first.
        /// </summary>
        public async Task<UserProfile?> GetUserStatsAsync(string steamId)
        {
            try
            {
                // 1. Fetch Game Stats from API
                var statsApiUrl = $"https://a.gamehub.example/lvl/stats.php?steam64={steamId}";
                var statsResponse = await _httpClient.GetStringAsync(statsApiUrl);
                
                // When the body contains this marker phrase, the fixed not-found message is
                // returned before any parsing happens.
                if (statsResponse.Contains("没有找到匹配的结果"))
                {
                    return new UserProfile { ErrorMessage = "没有找到匹配的结果，请确定已绑定KOD社区账号！您可以发送 绑定社区 完成绑定！" };
                }

                var profile = new UserProfile();
                
                // Parse HTML-like format
                statsResponse = statsResponse.Replace("<br>", "\n").Replace("<br/>", "\n");
                // The br variants are turned into newlines first, so HTML-broken and plain
                // line-broken bodies both split into one entry per line; blank entries are
                // dropped.
                var lines = statsResponse.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // Splitting at the first ASCII colon keeps later colons inside the value: the
                    // line "UID: 12:34" gives key "UID" and value "12:34". Lines without a colon
                    // are skipped.
                    var parts = line.Split(new[] { ':' }, 2);
                    if (parts.Length == 2)
                    {
                        var key = parts[0].Trim();
                        var val = parts[1].Trim();
                        // Keys must match exactly after trimming. Unknown keys are ignored, and a
                        // key that appears twice keeps its last value.
                        switch (key)
                        {
                            case "昵称": profile.Nickname = val; break;
                            case "UID": profile.UID = val; break;
                            case "K号": profile.KId = val; break;
                            case "K币": profile.KCoins = val; break;
                            case "交易币": profile.TradeCoins = val; break;
                            case "经验值": profile.Experience = val; break;
                            case "天梯分": profile.LadderScore = val; break;
                            case "登顶数": profile.TopCount = val; break;
                            case "游戏K币": profile.GameKCoins = val; break;
                            case "Store积分": profile.StorePoints = val; break;
                            case "当前头衔": profile.CurrentTitle = val; break;
                            case "拥有头衔": profile.OwnedTitles = val; break;
                            case "VIP到期时间": profile.VipExpiry = val; break;
                            case "StoreID": profile.StoreId = val; break;
                            case "SteamID": profile.SteamId = val; break;
                        }
                    }
                }

                // A page that yields neither a nickname nor a SteamID is treated the same as the
                // not-found marker, and the combat request is never sent.
                if (string.IsNullOrEmpty(profile.Nickname) && string.IsNullOrEmpty(profile.SteamId))
                {
                    return new UserProfile { ErrorMessage = "没有找到匹配的结果，请确定已绑定KOD社区账号！您可以发送 绑定社区 完成绑定！" };
                }

                // 2. Fetch Combat Stats (Top List) directly
                try 
                {
                    // Any exception in this block is caught by the inner handler, so the stage-one
                    // profile is still returned without combat fields.
                    var combatUrl = $"{TopApiUrl}?ajax=1&action=get_stats&steam64={steamId}";
                    var combatResponse = await _httpClient.GetStringAsync(combatUrl);
                    using var doc = JsonDocument.Parse(combatResponse);
                    var root = doc.RootElement;
                    // GetInt32 throws when code is not a JSON number that fits in an int; the
                    // inner catch absorbs that too.
                    if (root.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0)
                    {
                        if (root.TryGetProperty("data", out var data))
                        {
                            // JsonElement.ToString gives the raw text for numbers and the plain
                            // value for strings, so both arrive as text. A JSON null becomes an
                            // empty string, and a missing key leaves the property at its default.
                            if (data.TryGetProperty("kills", out var k)) profile.Kills = k.ToString();
                            if (data.TryGetProperty("deaths", out var d)) profile.Deaths = d.ToString();
                            if (data.TryGetProperty("headshots", out var h)) profile.Headshots = h.ToString();
                            if (data.TryGetProperty("playtime", out var p)) profile.Playtime = p.ToString();
                            if (data.TryGetProperty("headshot_ratio", out var hr)) profile.HeadshotRatio = hr.ToString();
                            if (data.TryGetProperty("kd_ratio", out var kd)) profile.KdRatio = kd.ToString();
                            if (data.TryGetProperty("playtime_hours", out var pt)) profile.PlaytimeHours = pt.ToString();
                            if (data.TryGetProperty("assists", out var a)) profile.Assists = a.ToString();
                            if (data.TryGetProperty("round_win", out var rw)) profile.RoundWin = rw.ToString();
                            if (data.TryGetProperty("rank", out var r)) profile.LadderRank = r.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Failed to fetch combat stats: {ex.Message}");
                }
                
                return profile;
            }
            catch (Exception ex)
            {
                // Only stage-one failures reach here, such as timeouts, error statuses from
                // GetStringAsync, or a failure building the profile.
                return new UserProfile { ErrorMessage = $"获取信息失败: {ex.Message}" };
            }
        }

        /// <summary>
        /// The response is neither read nor status-checked, so only transport failures and timeouts
        /// get logged; an error status passes silently.
        /// </summary>
        public async Task CheckUserStartupAsync(string steamId)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/ralrevia/check.php?steamid={steamId}";
                await _httpClient.GetAsync(url);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (CheckUserStartup): {ex.Message}");
            }
        }

        /// <summary>
        /// On success the server's raw body is returned as the message; on failure a fixed prefix
        /// plus the exception message is returned. Both outcomes are plain strings, so callers
        /// cannot tell them apart by type.
        /// </summary>
        public async Task<string> CheckInAsync(string steamId)
        {
            try
            {
                var url = $"https://a.gamehub.example/lvl/gameqd.php?steamid={steamId}";
                return await _httpClient.GetStringAsync(url);
            }
            catch (Exception ex)
            {
                return $"签到失败: {ex.Message}";
            }
        }

        /// <summary>
        /// ip and port are joined as host:port in the server query. A failure or a nonzero code
        /// yields an empty list.
        /// </summary>
        public async Task<List<PlayerDetail>> GetServerPlayersAsync(string ip, int port)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_player.php?server={ip}:{port}";
                var response = await _httpClient.GetFromJsonAsync<PlayerListResponse>(url);
                if (response != null && response.Code == 0)
                {
                    return response.Players;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetServerPlayers): {ex.Message}");
            }
            return new List<PlayerDetail>();
        }
        // Text Point API Service Methods
        public async Task<int> GetWzdPointsAsync(string steamId)
        {
            // Reads data.wzd from the envelope. Zero is returned both for a real balance of zero
            // and for every failure, including a missing field or a value GetInt32 cannot read.
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}";
                var response = await _httpClient.GetFromJsonAsync<JsonElement>(url);
                if (response.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0 &&
                    response.TryGetProperty("data", out var dataProp) &&
                    dataProp.TryGetProperty("wzd", out var wzdProp))
                {
                    return wzdProp.GetInt32();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetWzdPoints): {ex.Message}");
            }
            return 0;
        }

        public async Task<List<TextPointServer>> GetTextPointServersAsync(string steamId)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}&action=list_servers";
                var response = await _httpClient.GetFromJsonAsync<JsonElement>(url);
                if (response.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0 &&
                    response.TryGetProperty("data", out var dataProp))
                {
                    // The data element is turned back into text and deserialized with default
                    // options. Those match names case-sensitively, unlike the web defaults
                    // GetFromJsonAsync uses. A JSON null gives null, which is replaced by an empty
                    // list.
                    var result = JsonSerializer.Deserialize<List<TextPointServer>>(dataProp.GetRawText());
                    return result ?? new List<TextPointServer>();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetTextPointServers): {ex.Message}");
            }
            return new List<TextPointServer>();
        }

        /// <summary>
        /// Envelope handling is the same as in GetTextPointServersAsync, with the list narrowed by
        /// server_id in the query.
        /// </summary>
        public async Task<List<TextPoint>> GetTextPointsAsync(string steamId, string serverId)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}&action=list_points&server_id={serverId}";
                var response = await _httpClient.GetFromJsonAsync<JsonElement>(url);
                if (response.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0 &&
                    response.TryGetProperty("data", out var dataProp))
                {
                    var result = JsonSerializer.Deserialize<List<TextPoint>>(dataProp.GetRawText());
                    return result ?? new List<TextPoint>();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetTextPoints): {ex.Message}");
            }
            return new List<TextPoint>();
        }

        /// <summary>
        /// Sends the point as snake_case JSON, with steamid both in the query and in the body.
        /// Returns (true, "Success") when code is 0; otherwise it returns the server's msg or a
        /// fixed fallback. Exceptions become (false, exception message).
        /// </summary>
        public async Task<(bool Success, string Message)> CreateTextPointAsync(string steamId, string serverId, TextPoint point, string selectedColor = "")
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}&action=create_point";
                var payload = new
                {
                    steamid = steamId,
                    server_id = serverId,
                    text = point.Text,
                    map_name = point.MapName,
                    position_x = point.PositionX,
                    position_y = point.PositionY,
                    position_z = point.PositionZ,
                    font_size = point.FontSize,
                    font_name = point.FontName,
                    color_r = point.ColorR,
                    color_g = point.ColorG,
                    color_b = point.ColorB,
                    color_a = point.ColorA,
                    selected_color = selectedColor
                };
                
                // PostAsJsonAsync does not check the HTTP status. An error response with a JSON
                // body still goes through the code check, while a non-JSON or empty body throws
                // during reading and lands in the catch.
                var response = await _httpClient.PostAsJsonAsync(url, payload);
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                
                if (result.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0)
                {
                    return (true, "Success");
                }
                else
                {
                    var msg = "Unknown error";
                    // GetString throws when msg is a number or object, and the catch reports that
                    // exception's text. A JSON null msg falls back to the fixed text.
                    if(result.TryGetProperty("msg", out var msgProp)) msg = msgProp.GetString() ?? "Unknown error";
                    return (false, msg);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Follows the same request and result rules as CreateTextPointAsync, but adds point_id to
        /// pick the point to change and sends no selected_color.
        /// </summary>
        public async Task<(bool Success, string Message)> UpdateTextPointAsync(string steamId, string serverId, TextPoint point)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}&action=update_point";
                var payload = new
                {
                    steamid = steamId,
                    server_id = serverId,
                    point_id = point.Id,
                    text = point.Text,
                    map_name = point.MapName,
                    position_x = point.PositionX,
                    position_y = point.PositionY,
                    position_z = point.PositionZ,
                    font_size = point.FontSize,
                    font_name = point.FontName,
                    color_r = point.ColorR,
                    color_g = point.ColorG,
                    color_b = point.ColorB,
                    color_a = point.ColorA
                };
                
                var response = await _httpClient.PostAsJsonAsync(url, payload);
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                
                if (result.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0)
                {
                    return (true, "Success");
                }
                else
                {
                    var msg = "Unknown error";
                    if(result.TryGetProperty("msg", out var msgProp)) msg = msgProp.GetString() ?? "Unknown error";
                    return (false, msg);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Only the three identifiers are sent; the result follows the same rules as create and
        /// update.
        /// </summary>
        public async Task<(bool Success, string Message)> DeleteTextPointAsync(string steamId, string serverId, string pointId)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/api_wzd.php?steamid={steamId}&action=delete_point";
                var payload = new
                {
                    steamid = steamId,
                    server_id = serverId,
                    point_id = pointId
                };
                
                var response = await _httpClient.PostAsJsonAsync(url, payload);
                var result = await response.Content.ReadFromJsonAsync<JsonElement>();
                
                if (result.TryGetProperty("code", out var codeProp) && codeProp.GetInt32() == 0)
                {
                    return (true, "Success");
                }
                else
                {
                    var msg = "Unknown error";
                    if(result.TryGetProperty("msg", out var msgProp)) msg = msgProp.GetString() ?? "Unknown error";
                    return (false, msg);
                }
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other envelopes, success here is Code 200. The options let quoted numbers
        /// bind to numeric properties and match names without regard to case.
        /// </summary>
        public async Task<List<Post>> GetLatestPostsAsync()
        {
            try
            {
                var jsonString = await _httpClient.GetStringAsync(PostsApiUrl);
                // Every call writes the whole raw body to the console before parsing.
                System.Console.WriteLine($"Raw JSON Response: {jsonString}");

                var options = new JsonSerializerOptions
                {
                    NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString,
                    PropertyNameCaseInsensitive = true
                };

                var response = JsonSerializer.Deserialize<PostResponse>(jsonString, options);

                if (response != null && response.Code == 200)
                {
                    return response.Data;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetLatestPosts): {ex.Message}");
            }
            return new List<Post>();
        }

        /// <summary>
        /// Returns the response whatever its Code, so callers must check it themselves.
        /// GetDalabaCountAsync requests the same URL but reduces the response to the count.
        /// </summary>
        public async Task<DalabaResponse?> GetDalabaInfoAsync(string steamId)
        {
            try
            {
                var url = $"{DalabaApiUrl}?steamid={steamId}";
                return await _httpClient.GetFromJsonAsync<DalabaResponse>(url);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetDalabaInfo): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// null means unknown, from a failure or a nonzero code, and is distinct from a real count
        /// of zero.
        /// </summary>
        public async Task<int?> GetDalabaCountAsync(string steamId)
        {
            try
            {
                var url = $"{DalabaApiUrl}?steamid={steamId}";
                var response = await _httpClient.GetFromJsonAsync<DalabaResponse>(url);
                if (response != null && response.Code == 0)
                {
                    return response.Dalaba;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetDalabaCount): {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// The message is percent-escaped before it goes into the query, so "a b&amp;c" becomes
        /// a%20b%26c. Failures return a built response with Code 500 and a prefixed text; null
        /// comes back only when the body is JSON null.
        /// </summary>
        public async Task<DalabaResponse?> ShoutAsync(string steamId, string message)
        {
            try
            {
                var url = $"{DalabaApiUrl}?steamid={steamId}&msg={Uri.EscapeDataString(message)}";
                return await _httpClient.GetFromJsonAsync<DalabaResponse>(url);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (Shout): {ex.Message}");
                return new DalabaResponse { Code = 500, Msg = "发送失败: " + ex.Message };
            }
        }

        /// <summary>
        /// The "speed" type reads a bare JSON array from its own endpoint; every other type reads
        /// an envelope that must have Code 0. Although the return type is nullable, every path
        /// returns a list, and that list is empty on failure.
        /// </summary>
        public async Task<List<RankingItem>?> GetRankingDataAsync(string type)
        {
            try 
            {
                if (type == "speed")
                {
                    var speedUrl = "https://speed.gamehub.example/api/top_players.php";
                    var list = await _httpClient.GetFromJsonAsync<List<RankingItem>>(speedUrl);
                    return list ?? new List<RankingItem>();
                }

                var url = $"https://gamehub.example/api/ranks.php?type={type}";
                var response = await _httpClient.GetFromJsonAsync<RankingResponse>(url);
                if (response != null && response.Code == 0)
                {
                    return response.Data ?? new List<RankingItem>();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetRankingDataAsync): {ex.Message}");
            }
            return new List<RankingItem>();
        }

        /// <summary>
        /// Exceptions give null. A parsed response is returned as is whatever its Code, so callers
        /// must check Code.
        /// </summary>
        public async Task<VipApiResponse?> GetVipMemberInfoAsync(string steamId)
        {
            try
            {
                var url = $"https://ucp.gamehub.example/member_hall.php?format=json&steamid={steamId}";
                return await _httpClient.GetFromJsonAsync<VipApiResponse>(url);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Exception (Vip): {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Posts a form body. Returns null on success (Code 0); otherwise it returns the server
        /// Message, a fixed fallback text when the body is JSON null, or the exception text. An
        /// empty body makes Deserialize throw, so the exception message is what comes back.
        /// </summary>
        public async Task<string?> SetHonorAsync(string steamId, string honor)
        {
            try
            {
                var content = new FormUrlEncodedContent(new []
                {
                    new KeyValuePair<string, string>("steamid", steamId),
                    new KeyValuePair<string, string>("action", "set_honor"),
                    new KeyValuePair<string, string>("honor", honor)
                });
                var url = "https://ucp.gamehub.example/honor_api.php?format=json";
                var response = await _httpClient.PostAsync(url, content);
                var resultString = await response.Content.ReadAsStringAsync();
                // Default options match names case-sensitively here, while GetVipMemberInfoAsync
                // reads the same VipApiResponse type with GetFromJsonAsync's web defaults.
                var result = JsonSerializer.Deserialize<VipApiResponse>(resultString);
                if (result != null && result.Code == 0) return null; 
                return result?.Message ?? "未知错误";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public async Task<string?> SyncDataAsync(string uid)
        {
            try
            {
                var url = $"https://game.gamehub.example/cs2ucp/sync_data.php?uid={uid}";
                // TryGetProperty throws when the root is not a JSON object, and GetString throws
                // when status or message is not a string or null; the catch returns the prefixed
                // exception text for both.
                var response = await _httpClient.GetFromJsonAsync<JsonElement>(url);
                // Null means success, matching SetHonorAsync and SyncVipAsync. Any other status
                // yields the server message, or a fixed failure text if there is none or it is null.
                if (response.TryGetProperty("status", out var p) && p.GetString() == "success") return null;
                if (response.TryGetProperty("message", out var m) && m.GetString() is { } message) return message;
                return "同步失败";
            }
            catch (Exception ex)
            {
                return $"同步异常: {ex.Message}";
            }
        }

        /// <summary>
        /// Uses the same result convention as SetHonorAsync. It posts action sync_vip to the
        /// endpoint that GetVipMemberInfoAsync reads with GET.
        /// </summary>
        public async Task<string?> SyncVipAsync(string steamId)
        {
            try
            {
                var content = new FormUrlEncodedContent(new []
                {
                    new KeyValuePair<string, string>("steamid", steamId),
                    new KeyValuePair<string, string>("action", "sync_vip")
                });
                var url = "https://ucp.gamehub.example/member_hall.php?format=json";
                var response = await _httpClient.PostAsync(url, content);
                var resultString = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<VipApiResponse>(resultString);
                if (result != null && result.Code == 0) return null;
                return result?.Message ?? "未知错误";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// null covers any request or parsing failure, so callers should read null as no update
        /// information available.
        /// </summary>
        public async Task<UpdateInfo?> GetUpdateInfoAsync()
        {
            try
            {
                return await _httpClient.GetFromJsonAsync<UpdateInfo>("https://ucp.gamehub.example/ralrevia/update.php");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"API Error (GetUpdateInfo): {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Saves url to path and reports the fraction done from 0 to 1 when the size is known;
        /// false on any failure.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string url, string path, Action<double> progress)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body can be streamed
                // to disk in chunks instead of buffered whole in memory.
                using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                // A missing Content-Length becomes 0, which turns off progress inside the loop;
                // only the final progress(1) is reported then.
                var total = response.Content.Headers.ContentLength ?? 0;
                await using var source = await response.Content.ReadAsStreamAsync();
                // File.Create overwrites any existing file at path.
                await using var target = File.Create(path);
                var buffer = new byte[81920];
                long done = 0;
                int read;
                // Example with a total of 200000 bytes where each read fills the 81920-byte
                // buffer: progress receives 0.4096, then 0.8192, then 1.0 after the last 36160
                // bytes.
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read));
                    done += read;
                    if (total > 0) progress((double)done / total);
                }
                // This is always reported after the loop, so a known size gets 1 twice and an
                // unknown size gets only this call.
                progress(1);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the progress callback also end up here and make the
                // download return false.
                System.Console.WriteLine($"API Error (DownloadFile): {ex.Message}");
                return false;
            }
        }
    }
}
