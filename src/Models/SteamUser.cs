namespace RalreVia.Models
{
    /// <summary>
    /// The account signed in to the local Steam client; SteamID is the 64-bit id.
    /// </summary>
    public class SteamUser
    {
        public string SteamID { get; set; } = string.Empty;
        public string PersonaName { get; set; } = string.Empty;
    }
}
