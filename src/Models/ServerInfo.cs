/*
 * Shapes of the server list reply and of one server's player list reply, as the launcher's server
 * screen reads them.
 */
using System.Collections.Generic;

namespace RalreVia.Models
{
    public class ServerInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Ip { get; set; } = string.Empty;
        public int Port { get; set; }
        public string Map { get; set; } = string.Empty;
        public int Players { get; set; }
        public int MaxPlayers { get; set; }
    }

    /// <summary>
    /// Reply of the server list; a Code of 0 means success.
    /// </summary>
    public class ServerResponse
    {
        /// <summary>
        /// On a failed reply Data stays an empty list, because the initializer supplies one.
        /// </summary>
        public int Code { get; set; }
        public List<ServerInfo> Data { get; set; } = new();
    }

    public class PlayerDetail
    {
        public string Name { get; set; } = string.Empty;
        public int Score { get; set; }
        public string Duration { get; set; } = string.Empty;
    }

    public class PlayerListResponse
    {
        public int Code { get; set; }
        public List<PlayerDetail> Players { get; set; } = new();
    }
}
