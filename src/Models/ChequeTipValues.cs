/*
 * Three integer tip levels carried in DejavooConfig as its TipValues.
 */
namespace Plugin.App.Models
{
    public class ChequeTipValues
    {
        public int TipLowest { get; set; }
        public int TipMiddle { get; set; }
        public int TipHighest { get; set; }
    }
}
