namespace RalreVia.ViewModels
{
    /// <summary>
    /// One entry of the title picker; the rank title carries the rank name as its Value.
    /// </summary>
    public class TitleItem
    {
        public string DisplayName { get; set; } = "";
        public string Value { get; set; } = "";
        public bool IsRankTitle { get; set; }
        public bool IsInUse { get; set; }
    }
}
