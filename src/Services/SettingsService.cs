using System;
using System.IO;
using System.Text.Json;

namespace RalreVia.Services
{
    /// <summary>
    /// Keeps the user's choices in RalreVia/settings.json under the roaming application data
    /// folder. Every call reads the file anew, and every setter writes it back whole.
    /// </summary>
    public static class SettingsService
    {
        private class Settings
        {
            public bool? RunKACOnStartup { get; set; }
            public DateTime? LastCheckInDate { get; set; }
            public bool HasPlayedGame { get; set; }
        }

        private static string SettingsPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalreVia", "settings.json");

        private static Settings Load()
        {
            try
            {
                if (File.Exists(SettingsPath))
                {
                    return JsonSerializer.Deserialize<Settings>(File.ReadAllText(SettingsPath)) ?? new Settings();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Settings read failed: {ex.Message}");
            }
            return new Settings();
        }

        private static void Update(Action<Settings> change)
        {
            var settings = Load();
            change(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(settings));
        }

        /// <summary>
        /// Null means the user was never asked, so the welcome prompt is shown.
        /// </summary>
        public static bool? GetRunKACOnStartup() => Load().RunKACOnStartup;

        public static void SetRunKACOnStartup(bool value) => Update(s => s.RunKACOnStartup = value);

        public static DateTime? GetLastCheckInDate() => Load().LastCheckInDate;

        public static void SetLastCheckInDate(DateTime value) => Update(s => s.LastCheckInDate = value);

        public static bool GetHasPlayedGame() => Load().HasPlayedGame;

        public static void SetHasPlayedGame(bool value) => Update(s => s.HasPlayedGame = value);
    }
}
