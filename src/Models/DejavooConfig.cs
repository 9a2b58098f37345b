/*
 * Plugin settings that DejavooConfigurationService loads, replacing an invalid Server and null
 * TipValues with defaults and raising TimeBetweenTransactions to at least 2.
 */
namespace Plugin.App.Models
{
    public class DejavooConfig
    {
        public string Server { get; set; } = null!;
        public string BucketName { get; set; } = null!;
        public string AccessKey { get; set; } = null!;
        public string SecretKey { get; set; } = null!;
        public int TimeBetweenTransactions { get; set; }
        public ChequeTipValues TipValues { get; set; } = null!;
        public DejavooTerminal[] Terminals { get; set; } = null!;
    }
}
