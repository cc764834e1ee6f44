/*
 * Finds the local Steam client and the account last signed in to it, and fetches community
 * avatars. GetSteamPath takes the folder from the executable of a running "steam" process, and
 * GetLocalLoggedInUser parses config/loginusers.vdf under a folder such as that one.
 * GetAvatarUrlAsync asks the community user info for an avatar URL. DownloadAndCacheAvatarAsync
 * then saves the image to a file, while GetAvatarImageAsync decodes it in memory. The two
 * downloads share one HttpClient. Process lookups, file parsing and downloads catch their own
 * failures and return null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using RalreVia.Models;
using RalreVia.Services;
using ValveKeyValue;

namespace RalreVia.Helpers
{
    public static class SteamHelper
    {
        /// <summary>
        /// Ten seconds bounds a stalled download, which then ends in the method's catch and returns
        /// null.
        /// </summary>
        private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

        public static bool IsSteamRunning() => Process.GetProcessesByName("steam").Length > 0;

        /// <summary>
        /// The folder of the running Steam client's executable, or null when no client runs or its
        /// path cannot be read.
        /// </summary>
        public static string? GetSteamPath()
        {
            // Several processes can share this name; the first one whose main module path can be
            // read wins.
            foreach (var process in Process.GetProcessesByName("steam"))
            {
                // Reading another process's MainModule can throw, for example when access is
                // denied; such a process is skipped and the loop moves on to the next one.
                try
                {
                    var fileName = process.MainModule?.FileName;
                    if (!string.IsNullOrEmpty(fileName)) return Path.GetDirectoryName(fileName);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reads config/loginusers.vdf and returns the user marked MostRecent, or null.
        /// </summary>
        public static SteamUser? GetLocalLoggedInUser(string steamPath)
        {
            try
            {
                var file = Path.Combine(steamPath, "config", "loginusers.vdf");
                if (!File.Exists(file)) return null;
                using var stream = File.OpenRead(file);
                var users = KVSerializer.Create(KVSerializationFormat.KeyValues1Text).Deserialize(stream);
                // Only an exact "1" under MostRecent matches, and if several users carry it, the
                // first in file order wins. Each child's key is taken as the SteamID.
                var user = users.Children.FirstOrDefault(u => u["MostRecent"]?.ToString() == "1");
                if (user == null) return null;
                return new SteamUser { SteamID = user.Name, PersonaName = user["PersonaName"]?.ToString() ?? string.Empty };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static async Task<string?> GetAvatarUrlAsync(string steamId)
        {
            // When the info call gives null, the URL is null too.
            var info = await new ApiService().GetRalrelinUserInfoAsync(steamId);
            return info?.Avatar;
        }

        /// <summary>
        /// Saves the image as Cache/Avatars/&lt;key&gt;_ralrelin.png or .jpg under the program folder
        /// and returns its path, or null on failure.
        /// </summary>
        public static async Task<string?> DownloadAndCacheAvatarAsync(string url, string key)
        {
            try
            {
                using var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();
                // The file is saved as PNG when the content type says so or the URL ends in ".png"
                // in any case, so "a.PNG" served as image/jpeg is still saved as .png; everything
                // else is saved as .jpg.
                var isPng = response.Content.Headers.ContentType?.MediaType == "image/png" ||
                            url.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
                var cacheDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", "Avatars");
                Directory.CreateDirectory(cacheDir);
                // The same key overwrites its earlier file with the same extension, so the
                // returned path stays stable between reloads.
                var path = Path.Combine(cacheDir, $"{key}_ralrelin{(isPng ? ".png" : ".jpg")}");
                await File.WriteAllBytesAsync(path, await response.Content.ReadAsByteArrayAsync());
                return path;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Avatar download failed: {ex.Message}");
                return null;
            }
        }

        public static async Task<BitmapImage?> GetAvatarImageAsync(string url)
        {
            try
            {
                var bytes = await _httpClient.GetByteArrayAsync(url);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes all bytes during EndInit, so the bitmap no longer needs the
                // MemoryStream afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(bytes);
                bitmap.EndInit();
                // A frozen bitmap can be used from threads other than the one that built it, which
                // matters because the await may resume on another thread.
                bitmap.Freeze();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
