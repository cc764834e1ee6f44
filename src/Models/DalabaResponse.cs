namespace RalreVia.Models
{
    /// <summary>
    /// Reply of the loudspeaker service: Dalaba is the number of loudspeakers left, Result the text
    /// shown after a successful shout.
    /// </summary>
    public class DalabaResponse
    {
        public int Code { get; set; }
        public string? Msg { get; set; }
        public int Dalaba { get; set; }
        public string? Result { get; set; }
    }
}
