/*
 * Pairs a key string with a command string, both defaulting to empty.
 */
namespace RalreVia.ViewModels
{
    public class BindingItem
    {
        public string Key { get; set; } = "";
        public string Command { get; set; } = "";
    }
}
