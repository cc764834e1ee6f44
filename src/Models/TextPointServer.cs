namespace RalreVia.Models
{
    /// <summary>
    /// Read with default System.Text.Json options, so the names must match the JSON keys exactly.
    /// </summary>
    public class TextPointServer
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
