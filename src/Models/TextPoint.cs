/*
 * Holds one placed text label: its text, map name, three-axis position, font and RGBA color, plus
 * creator details, each with a JSON name. The text, placement and styling fields rely on the
 * toolkit's generator to produce change-notifying properties, so bound views update when they are
 * edited.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalreVia.Models
{
    public partial class TextPoint : ObservableObject
    {
        /// <summary>
        /// Id and the creator fields below are plain auto-properties, so changing them raises no
        /// change notification.
        /// </summary>
        [JsonPropertyName("Id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("Text")]
        [ObservableProperty]
        private string _text = string.Empty;

        [JsonPropertyName("MapName")]
        [ObservableProperty]
        private string _mapName = string.Empty;

        [JsonPropertyName("PositionX")]
        [ObservableProperty]
        private double _positionX;

        [JsonPropertyName("PositionY")]
        [ObservableProperty]
        private double _positionY;

        [JsonPropertyName("PositionZ")]
        [ObservableProperty]
        private double _positionZ;

        [JsonPropertyName("FontSize")]
        [ObservableProperty]
        private int _fontSize = 24;

        [JsonPropertyName("FontName")]
        [ObservableProperty]
        private string _fontName = "Verdana";

        /// <summary>
        /// Every channel defaults to 255, so a new point starts as opaque white.
        /// </summary>
        [JsonPropertyName("ColorR")]
        [ObservableProperty]
        private int _colorR = 255;

        [JsonPropertyName("ColorG")]
        [ObservableProperty]
        private int _colorG = 255;

        [JsonPropertyName("ColorB")]
        [ObservableProperty]
        private int _colorB = 255;

        [JsonPropertyName("ColorA")]
        [ObservableProperty]
        private int _colorA = 255;

        [JsonPropertyName("CreatedBy")]
        public string CreatedBy { get; set; } = string.Empty;

        [JsonPropertyName("CreatorSteamID")]
        public string CreatorSteamID { get; set; } = string.Empty;

        [JsonPropertyName("CreatedAt")]
        public string CreatedAt { get; set; } = string.Empty;
    }
}
