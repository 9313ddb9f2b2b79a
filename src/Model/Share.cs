namespace SolvoRix.Model
{
    /// <summary>
    /// What the "OpenShare" message hands to the platform's share sheet.
    /// </summary>
    public class Share
    {
        public string url { get; set; }
        public string body { get; set; }
        public string subject { get; set; }
    }
}
