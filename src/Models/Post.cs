using System.Collections.Generic;

namespace RalreVia.Models
{
    public class Post
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Author { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public List<string> Images { get; set; } = new();
        public string CreatedAt { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reply of the news posts; this endpoint signals success with a Code of 200.
    /// </summary>
    public class PostResponse
    {
        public int Code { get; set; }
        public List<Post> Data { get; set; } = new();
    }
}
