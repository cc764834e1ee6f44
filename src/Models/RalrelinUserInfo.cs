namespace RalreVia.Models
{
    /// <summary>
    /// Community account info; Team reads "Team|Role" and Avatar is an image URL.
    /// </summary>
    public class RalrelinUserInfo
    {
        public int Code { get; set; }
        public string? Nickname { get; set; }
        public string? Avatar { get; set; }
        public string? Team { get; set; }
        public string? Honor { get; set; }
    }
}
