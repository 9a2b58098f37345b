// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Shows the items to choose from; returns the chosen index, or -1 when cancelled.</summary>
        int ShowChooser(string title, string[] items);
    }

    public interface IReceiptPrinter
    {
    }
}
