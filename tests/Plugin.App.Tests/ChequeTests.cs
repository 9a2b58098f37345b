/*
 * Tests the tip suggestion block that the cheque processor adds after a sale cheque. Additions
 * runs BeforeDoCheckAction for a ChequeTask and returns the text of the single AfterCheque
 * markup's elements, or null when there is none. The host's Printed writer shows what was sent to
 * the printer.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.InMemory;

namespace Plugin.App.Tests;

public class ChequeTests
{
    private static IEnumerable<string>? Additions(TestHost host, Guid orderId, bool isRefund = false) =>
        host.Cheque.BeforeDoCheckAction(new ChequeTask { OrderId = orderId, IsRefund = isRefund }, null!, null!, null!)
            .AfterCheque.SingleOrDefault()?.Markup.Elements().Select(element => element.Value);

    [Fact]
    public void A_sale_cheque_gets_tip_suggestions_and_a_printed_copy()
    {
        using var host = new TestHost();
        // The default levels of 20, 22 and 25% of 40.00 give 8.00, 8.80 and 10.00. The invariant
        // culture set by TestHost keeps the decimal point.
        Assert.Equal(["Suggested tip", "20%: 8.00", "22%: 8.80", "25%: 10.00"], Additions(host, host.Order.Id));
        var printed = host.Printed.ToString();
        // Exactly one document is printed, and it is marked as a copy.
        Assert.Single(printed.Split("<doc>", StringSplitOptions.RemoveEmptyEntries));
        Assert.Contains("<center>COPY</center>", printed);
        Assert.Contains("25%: 10.00", printed);
    }

    [Fact]
    public void Tip_levels_come_from_the_settings_file()
    {
        using var host = new TestHost(settings: "<TipValues><TipLowest>10</TipLowest><TipMiddle>15</TipMiddle><TipHighest>18</TipHighest></TipValues>");
        // Levels of 10, 15 and 18% of 40 give 4.00, 6.00 and 7.20.
        Assert.Equal(["Suggested tip", "10%: 4.00", "15%: 6.00", "18%: 7.20"], Additions(host, host.Order.Id));
    }

    [Fact]
    public void Refund_cheques_and_missing_orders_get_nothing()
    {
        using var host = new TestHost();
        Assert.Null(Additions(host, host.Order.Id, isRefund: true));
        Assert.Null(Additions(host, Guid.NewGuid()));
        Assert.Empty(host.Printed.ToString());
    }

    [Fact]
    public void A_failure_gives_an_empty_result_and_prints_its_message()
    {
        using var host = new TestHost();
        // A sum of decimal.MaxValue makes the tip calculation overflow. The error's message is
        // printed rather than thrown.
        var order = new Order(2, decimal.MaxValue);
        host.Operations.Orders.Add(order);
        Assert.Null(Additions(host, order.Id));
        Assert.Contains("too large or too small for a Decimal", host.Printed.ToString());
    }
}
