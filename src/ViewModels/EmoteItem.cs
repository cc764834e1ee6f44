/*
 * Pairs a key string with a name string, both defaulting to empty.
 */
namespace RalreVia.ViewModels
{
    public class EmoteItem
    {
        public string Key { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
