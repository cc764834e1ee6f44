/*
 * Lets the user edit key binds and emotes and store them in a cfg file. The constructor loads the
 * file once into two collections. Save rewrites the whole file from those collections: key
 * bindings first, then emotes as "say" binds. The path is worked out anew on each call from the
 * running Steam client, so with Steam closed the lists start empty and Save only reports a status.
 * GoBack returns to the profile screen.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RalreVia.Helpers;

namespace RalreVia.ViewModels
{
    /// <summary>
    /// Edits key binds and emotes and writes them as ralrevia_binds.cfg into the game's cfg folder
    /// under the running Steam client's path.
    /// </summary>
    public partial class KeyBindingViewModel : ObservableObject
    {
        private const string ConfigFileName = "ralrevia_binds.cfg";
        private readonly MainViewModel _mainViewModel;

        public ObservableCollection<BindingItem> Bindings { get; } = new();
        public ObservableCollection<EmoteItem> Emotes { get; } = new();

        [ObservableProperty] private string? _statusMessage;

        public KeyBindingViewModel(MainViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            Load();
        }

        private static string? GetConfigPath()
        {
            var steamPath = SteamHelper.GetSteamPath();
            if (string.IsNullOrEmpty(steamPath)) return null;
            // The path is fixed under the Steam folder itself, so only a game installed in that
            // default library is found.
            return Path.Combine(steamPath, "steamapps", "common", "Counter-Strike Global Offensive", "game", "csgo", "cfg", ConfigFileName);
        }

        /// <summary>
        /// Reads the file back: a "say" bind is an emote, any other bind a key binding.
        /// </summary>
        private void Load()
        {
            var path = GetConfigPath();
            if (path == null || !File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                // The key is the shortest first quoted part, and the command runs greedily to the
                // last quote on the line. For example, bind "F3" "say hi" gives key F3 and command
                // "say hi". Lines of any other shape, such as comments or blank lines, are skipped
                // and are not written back by Save.
                var match = Regex.Match(line, "^bind \"(.*?)\" \"(.*)\"$");
                if (!match.Success) continue;
                var key = match.Groups[1].Value;
                var command = match.Groups[2].Value;
                // The trailing space is part of the test; Substring(4) removes "say ", so the
                // example above becomes an emote named "hi".
                if (command.StartsWith("say "))
                    Emotes.Add(new EmoteItem { Key = key, Name = command.Substring(4) });
                else
                    Bindings.Add(new BindingItem { Key = key, Command = command });
            }
        }

        [RelayCommand]
        private void AddBinding() => Bindings.Add(new BindingItem());

        [RelayCommand]
        private void RemoveBinding(BindingItem? item)
        {
            if (item != null) Bindings.Remove(item);
        }

        [RelayCommand]
        private void AddEmote() => Emotes.Add(new EmoteItem());

        [RelayCommand]
        private void RemoveEmote(EmoteItem? item)
        {
            if (item != null) Emotes.Remove(item);
        }

        /// <summary>
        /// Rows with an empty key are left out.
        /// </summary>
        [RelayCommand]
        private void Save()
        {
            var path = GetConfigPath();
            if (path == null)
            {
                StatusMessage = "未找到 Steam 路径，请先启动 Steam";
                return;
            }
            try
            {
                // Within each kind, rows keep their collection order. An emote's Name is written
                // behind "say ", so Load reads it back as an emote.
                var lines = Bindings.Where(b => !string.IsNullOrWhiteSpace(b.Key)).Select(b => $"bind \"{b.Key}\" \"{b.Command}\"")
                    .Concat(Emotes.Where(e => !string.IsNullOrWhiteSpace(e.Key)).Select(e => $"bind \"{e.Key}\" \"say {e.Name}\""));
                // Creates the cfg folder when it is missing; the file itself is replaced whole.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllLines(path, lines);
                StatusMessage = $"已保存到 {path}";
            }
            catch (Exception ex)
            {
                StatusMessage = $"保存失败: {ex.Message}";
            }
        }

        [RelayCommand]
        private void GoBack() => _mainViewModel.NavigateToProfile();
    }
}
