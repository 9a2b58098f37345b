/*
 * Runs the Dejavoo card payment end to end. Each test starts a TestHost, which brings up the
 * plugin in the in-memory front and a SpinProxy on loopback, then drives the registered processors
 * and checks both the front's state and the JSON requests SpinProxy recorded. An empty
 * Proxy.Requests list is how a test shows that a refusal happened before any network call.
 */
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.Sdk.Extensions;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.InMemory;
using Serilog;

namespace Plugin.App.Tests;

public class CardPaymentTests
{
    [Fact]
    public void The_start_registers_the_plugin_and_a_card_payment_is_approved()
    {
        using var host = new TestHost();
        Assert.Equal(["Dejavoo Card Pay", "Dejavoo Tip Pay", "Dejavoo Fee Pay"], host.Operations.GetPaymentTypes().Select(type => type.Name));
        Assert.IsType<ChequeTaskProcessor>(host.Cheque);
        // Pay returns the payment context, where the plugin keeps DejavooPayData as rollback data.
        // Its ReferenceId must match the one sent to SpinProxy, because a later refund voids the
        // sale by that id.
        var sale = host.Pay().GetRollbackData<DejavooPayData>();
        var request = host.Proxy.Requests.Single();
        Assert.Equal(("Sale", 40m, "T1", sale.ReferenceId), (request.Action, (decimal)request.Body["Amount"]!, (string)request.Body["Tpn"]!, (string?)request.Body["ReferenceId"]));
        // Disposing here checks that shutting the plugin down unregisters its payment systems. The
        // using disposes the host a second time when the method ends.
        host.Dispose();
        Assert.Empty(host.Operations.PaymentSystems);
    }

    [Fact]
    public void Pay_on_the_chosen_terminal_records_the_sale_and_adds_tip_and_fee_lines()
    {
        using var host = new TestHost(TestHost.TwoTerminals);
        host.Proxy.TipPercent = 15;
        host.Proxy.FeePercent = 3;
        // Choice 1 picks the second terminal, Patio (T2). The proxy then adds a 15% tip (40 × 15 /
        // 100 = 6.00) and a 3% fee (1.20). The sale record keeps the base Amount of 40, not the
        // total of 47.20.
        var sale = host.Pay(choice: 1).GetRollbackData<DejavooPayData>();
        Assert.Equal(("T2", 40m), (sale.Tpn, sale.Amount));
        // Only the tip and fee lines appear in Order.Payments in this host, and both arrive
        // already processed.
        Assert.Equal([("Dejavoo Tip Pay", 6m, true), ("Dejavoo Fee Pay", 1.2m, true)], host.Order.Payments.Select(p => (p.PaymentType.Name, p.Sum, p.IsProcessed)));
        // The tip line's CustomData holds the same sale's JSON, which ties it back to its terminal
        // and ReferenceId.
        var tip = host.Order.Payments[0].CustomData.GetObjectFromJson<DejavooPayData>();
        Assert.Equal(("T2", sale.ReferenceId), (tip.Tpn, tip.ReferenceId));
    }

    [Fact]
    public void Pay_is_refused_for_a_wrong_authkey_no_terminal_or_a_cancelled_choice()
    {
        // The proxy answers ResultCode 2 with its message, and the plugin passes it on after a
        // "[SUM:40] Payment: " prefix.
        using (var host = new TestHost("<DejavooTerminal><Tpn>T1</Tpn><AuthKey>wrong</AuthKey></DejavooTerminal>"))
        {
            var message = Assert.Throws<PaymentActionFailedException>(() => host.Pay()).Message;
            Assert.StartsWith("[SUM:40] Payment: Unknown Tpn or wrong Authkey", message);
        }
        using (var host = new TestHost(""))
        {
            Assert.Contains("No Dejavoo terminal", Assert.Throws<PaymentActionFailedException>(() => host.Pay()).Message);
        }
        using (var host = new TestHost(TestHost.TwoTerminals))
        {
            // Choice -1 is a cancelled chooser, so no request reaches the proxy.
            Assert.Contains("cancelled", Assert.Throws<PaymentActionFailedException>(() => host.Pay(choice: -1)).Message);
            Assert.Empty(host.Proxy.Requests);
        }
    }

    [Fact]
    public void Silent_payments_need_custom_data_that_fits_the_sum_and_a_configured_terminal()
    {
        using var host = new TestHost();
        bool CanPaySilently(string data) => host.Card.CanPaySilently(40m, host.Order.Id, Guid.Empty, new PaymentDataContext(data));
        void PaySilently(string data) => host.Card.PaySilently(40m, host.Order, null!, Guid.NewGuid(), null!, null!, null!, new PaymentDataContext(data));
        // Blank custom data gives false, unparsable JSON throws, and a matching Amount and Tpn
        // give true.
        Assert.False(CanPaySilently(" "));
        Assert.True(CanPaySilently("{\"Amount\":40,\"Tpn\":\"T1\"}"));
        Assert.Throws<PaymentActionFailedException>(() => CanPaySilently("{broken"));
        // Both validation failures, 41 against the sum 40 and the empty Tpn, come back joined by
        // "; " in one message.
        var message = Assert.Throws<PaymentActionFailedException>(() => PaySilently("{\"Amount\":41,\"Tpn\":\"\"}")).Message;
        Assert.Equal("Amount must equal the payment sum 40.; Tpn must not be empty.", message);
        Assert.Contains("T9 is not configured", Assert.Throws<PaymentActionFailedException>(() => PaySilently("{\"Amount\":40,\"Tpn\":\"T9\"}")).Message);
        Assert.Empty(host.Proxy.Requests);
        PaySilently("{\"Amount\":40,\"Tpn\":\"T1\"}");
        Assert.Equal(("Sale", 40m), (host.Proxy.Requests.Single().Action, (decimal)host.Proxy.Requests[0].Body["Amount"]!));
    }

    [Fact]
    public void ReturnPayment_voids_the_recorded_sale_and_passes_a_terminal_refusal_through()
    {
        using var host = new TestHost();
        var context = host.Pay();
        // host.Card refuses refunds without a licence, as SettingsAndLicenceTests shows, so this
        // processor is built with ActiveLicense instead.
        var card = new CardPaymentProcessor(Log.Logger, null!, new TerminalService(host.Settings, Log.Logger), null!, new ActiveLicense(), host.Operations);
        void Refund(PaymentDataContext context) => card.ReturnPayment(40m, host.Order.Id, Guid.Empty, Guid.NewGuid(), null!, null!, null!, null!, context);
        Refund((PaymentDataContext)context);
        Assert.Equal(["Sale", "Void"], host.Proxy.Requests.Select(request => request.Action));
        // The first Void marked the sale Closed in the proxy, so a second refund of the same
        // context gets the proxy's message. Unlike Pay's errors, this message carries no prefix.
        Assert.Equal("No open sale with this ReferenceId", Assert.Throws<PaymentActionFailedException>(() => Refund((PaymentDataContext)context)).Message);
        // A context with no data holds no sale to void.
        Assert.Contains("no Dejavoo sale", Assert.Throws<PaymentActionFailedException>(() => Refund(new PaymentDataContext(null!))).Message);
    }

    [Fact]
    public void AfterZReport_settles_every_terminal_two_seconds_apart_and_only_logs_a_failure()
    {
        using (var host = new TestHost(TestHost.TwoTerminals))
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            host.Cheque.AfterZReport(null!, new PostResult(), null!, null!);
            // The two terminals are settled one after another with the configured gap between
            // them. The Settle requests go out in the order the terminals appear in the config.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2), "TimeBetweenTransactions keeps 2 s between the two requests");
            Assert.Equal(["Settle T1", "Settle T2"], host.Proxy.Requests.Select(request => $"{request.Action} {request.Body["Tpn"]}"));
        }
        using (var host = new TestHost("<DejavooTerminal><Tpn>T1</Tpn><AuthKey>wrong</AuthKey></DejavooTerminal>"))
        {
            // The wrong AuthKey makes Settle fail. AfterZReport does not throw and does not retry,
            // so exactly one request is recorded.
            host.Cheque.AfterZReport(null!, new PostResult(), null!, null!);
            Assert.Single(host.Proxy.Requests);
        }
    }
}
