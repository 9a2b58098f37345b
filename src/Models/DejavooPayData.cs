namespace Plugin.App.Models
{
    /// <summary>
    /// One sale on a terminal: the silent payment's custom data, the rollback data of a card
    /// payment, and the custom data of the tip and fee lines it adds.
    /// </summary>
    public class DejavooPayData
    {
        public decimal Amount { get; set; }
        public string Tpn { get; set; } = null!;
        public string? ReferenceId { get; set; }
    }
}
