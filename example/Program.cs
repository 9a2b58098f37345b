// Does the host's part: loads the plug-in into the in-memory host and drives it with commands from standard input.
// Usage: dotnet run --project example -- DATA_FOLDER   (settings in DATA_FOLDER/configs/dejavoo_config.xml)
using Plugin.App;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.InMemory;

// The in-memory host writes every printed document to standard output, so receipts and notes the
// plug-in prints show up between the command echoes.
var host = new OperationService(Console.Out);
// PluginContext must be filled before the plug-in is constructed, because its constructor reads
// Integration for the log and settings paths, Operations for the registrations and Licensing for
// the licence check; a missing DATA_FOLDER argument throws here, before anything starts.
PluginContext.Operations = host;
PluginContext.Integration = new IntegrationService(args[0]);
PluginContext.Licensing = new LicensingService();
// Constructing the plug-in registers its payment systems and cheque processor with the host; the
// using declaration disposes it when input ends, which removes those registrations again.
using var plugin = new DejavooPlugin();
// The chooser prints the items with their indexes and returns the typed number; end of input gives
// -1, which a terminal choice treats as cancelling, and a non-number throws FormatException, which
// the command loop prints.
var viewManager = new ViewManager((title, items) =>
{
    Console.WriteLine(title + ": " + string.Join(", ", items.Select((item, index) => $"{index} {item}")) + " (-1 cancels)");
    return int.Parse(Console.ReadLine() ?? "-1");
});
// Every command except "order" works on this order, so issuing one before the first "order" fails
// with a message instead of acting.
Order? order = null;
// Kept from the last "pay" so that "refund" hands ReturnPayment the same context, carrying
// whatever rollback data the payment stored in it.
PaymentDataContext? lastCardContext = null;
// Maps a short name to a registered processor, e.g. "tip" to key "dejavoo_tip_payment"; an unknown
// name makes First throw, and the loop prints that.
IPaymentProcessor System(string name) => host.PaymentSystems.First(p => p.PaymentSystemKey == $"dejavoo_{name}_payment");
// Adds an unprocessed line of the named system's payment type to the current order; the cast holds
// because the in-memory host creates PaymentItem objects.
PaymentItem AddLine(string name, decimal sum, string? customData) => (PaymentItem)host.AddExternalPaymentItem(sum, false,
    new() { CustomData = customData! }, host.GetPaymentTypes().First(t => t.PaymentSystemKey == $"dejavoo_{name}_payment"), order!, host.GetCredentials());
void ShowOrder()
{
    Console.WriteLine($"Order {order!.Number}: {order.ResultSum}");
    order.Payments.ForEach(p => Console.WriteLine($"  {p.PaymentType.Name} {p.Sum}{(p.IsProcessed ? " processed" : "")}{(p.CustomData == null ? "" : " " + p.CustomData)}"));
}
void Cheque(bool isRefund)
{
    // Only the first registered cheque processor is asked, with no device or cheque extensions;
    // each returned document is printed after the count.
    var result = host.ChequeTaskProcessors[0].BeforeDoCheckAction(new ChequeTask { OrderId = order!.Id, IsRefund = isRefund }, null!, null!, viewManager);
    Console.WriteLine($"Cheque additions: {result.AfterCheque.Count}");
    result.AfterCheque.ForEach(document => Console.WriteLine(document.Markup));
}

Console.WriteLine("Registered: " + string.Join(", ", host.PaymentSystems.Select(p => p.PaymentSystemName)));
while (Console.ReadLine() is { } line)
{
    // Splitting into at most two parts keeps a JSON argument whole even when it contains spaces.
    var words = line.Trim().Split(' ', 2);
    var argument = words.Length > 1 ? words[1] : null;
    // Any exception from a command is caught below, its message printed, and the loop reads the
    // next line.
    try
    {
        switch (words[0])
        {
            case "order":
                // Numbers follow the count of orders so far, starting at 1; the sum is parsed with
                // the current culture's number format.
                order = new Order(host.Orders.Count + 1, decimal.Parse(argument!));
                host.Orders.Add(order);
                ShowOrder();
                break;
            case "pay":
                // The card line covers the whole order sum; it is marked processed only after Pay
                // returns, so a failed payment leaves an unprocessed line on the order.
                var item = AddLine("card", order!.ResultSum, null);
                lastCardContext = new PaymentDataContext(null!);
                System("card").Pay(item.Sum, order, item, Guid.NewGuid(), null!, null!, host, null!, viewManager, lastCardContext);
                item.IsProcessed = true;
                ShowOrder();
                break;
            case "pay-silently":
                // The JSON argument becomes the context's custom data, which is what
                // CanPaySilently and PaySilently receive.
                var context = new PaymentDataContext(argument!);
                if (!System("card").CanPaySilently(order!.ResultSum, order.Id, Guid.Empty, context))
                {
                    Console.WriteLine("Silent payment is not offered.");
                    break;
                }
                var silentItem = AddLine("card", order.ResultSum, argument);
                // The line was added with the JSON as its custom data before the silent payment
                // runs.
                System("card").PaySilently(silentItem.Sum, order, silentItem, Guid.NewGuid(), null!, null!, null!, context);
                silentItem.IsProcessed = true;
                ShowOrder();
                break;
            case "refund":
                // The refund always asks for the full order sum, whatever the card line held.
                System("card").ReturnPayment(order!.ResultSum, order.Id, Guid.Empty, Guid.NewGuid(), null!, null!, null!, viewManager, lastCardContext!);
                Console.WriteLine("Refunded.");
                break;
            case "add":
                // For "add tip {json}" the system name is "tip" and the rest is custom data;
                // CollectData runs first, so if it throws no line is added.
                var names = argument!.Split(' ', 2);
                var customData = names.Length > 1 ? names[1] : null;
                System(names[0]).CollectData(order!.Id, Guid.Empty, null!, null!, viewManager, new PaymentDataContext(customData!));
                AddLine(names[0], order.ResultSum, customData);
                ShowOrder();
                break;
            case "cheque":
                Cheque(false);
                break;
            case "refund-cheque":
                Cheque(true);
                break;
            case "zreport":
                // Closing a Z report calls the cheque processor with an empty result and no device
                // or user.
                host.ChequeTaskProcessors[0].AfterZReport(null!, new PostResult(), null!, viewManager);
                Console.WriteLine("Z report closed.");
                break;
            default:
                Console.WriteLine("Commands: order SUM, pay, pay-silently JSON, refund, add card|tip|fee [JSON], cheque, refund-cheque, zreport");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex.Message);
    }
}
