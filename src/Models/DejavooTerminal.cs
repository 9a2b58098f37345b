/*
 * One configured terminal: the name shown in the chooser, and the Tpn and AuthKey sent with every
 * request to it.
 */
namespace Plugin.App.Models
{
    public class DejavooTerminal
    {
        public string Name { get; set; } = null!;
        public string Tpn { get; set; } = null!;
        public string AuthKey { get; set; } = null!;
    }
}
