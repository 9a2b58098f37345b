/*
 * Sends Sale, Void and Settle requests as JSON POSTs to the configured server, adding the
 * terminal's Tpn and Authkey to each and sleeping so that requests start at least
 * TimeBetweenTransactions seconds after the previous one ended. An interactive sale picks a
 * terminal, asking only when several are configured, stores the terminal and the answer's
 * reference as rollback data, and adds processed tip and fee lines for amounts the terminal
 * reports. Cancel later voids by that stored reference, and a silent sale finds its terminal by
 * the Tpn in the collected data. Every call blocks the calling thread until the server answers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.App.Services.Configs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace Plugin.App.Services
{
    /// <summary>
    /// Drives the Dejavoo terminals through the SPIn cloud REST API. Any answer but ResultCode "0"
    /// becomes PaymentActionFailedException with the answer's message.
    /// </summary>
    public sealed class TerminalService(DejavooConfigurationService configurationService, Serilog.ILogger logger) : ITerminalService
    {
        /// <summary>
        /// One client is reused for all requests, and _lastRequest holds the time the last request
        /// ended, successful or not; MinValue means the first request never waits.
        /// </summary>
        private readonly HttpClient _httpClient = new();
        private DateTime _lastRequest = DateTime.MinValue;

        public void Pay(IOrder order, IPaymentItem paymentItem, IPaymentDataContext context, IOperationService operationService, IViewManager viewManager)
        {
            var config = configurationService.Load();
            var terminals = config.Terminals ?? [];
            if (terminals.Length == 0)
            {
                throw new PaymentActionFailedException("No Dejavoo terminal is configured.");
            }
            var terminal = terminals[0];
            if (terminals.Length > 1)
            {
                // Any negative index cancels the payment; an index past the end of the list throws
                // IndexOutOfRangeException.
                var index = viewManager.ShowChooser("Choose a terminal", terminals.Select(t => t.Name).ToArray());
                terminal = index >= 0 ? terminals[index] : throw new PaymentActionCancelledException();
            }
            // The charge is the payment item's sum.
            var answer = Sale(config, terminal, paymentItem.Sum);
            // The reference stored for a later void is the one the terminal returns, not the one
            // the request generated; it is null if the answer has none.
            var referenceId = (string?)answer["ReferenceId"];
            // Rollback data is set only after the sale succeeds; if Sale throws, nothing is stored
            // and no tip or fee lines are added.
            context.SetRollbackData(new DejavooPayData { Amount = paymentItem.Sum, Tpn = terminal.Tpn, ReferenceId = referenceId });
            // A missing Amounts object or field yields null, and AddLine then adds nothing.
            AddLine(order, operationService, TipPaymentProcessor.SystemKey, (decimal?)answer["Amounts"]?["TipAmount"], terminal, referenceId);
            AddLine(order, operationService, FeePaymentProcessor.SystemKey, (decimal?)answer["Amounts"]?["FeeAmount"], terminal, referenceId);
        }

        public void PaySilently(IOrder order, IPaymentItem paymentItem, DejavooPayData payData)
        {
            var config = configurationService.Load();
            // The amount and terminal both come from the collected data.
            Sale(config, FindTerminal(config, payData.Tpn), payData.Amount);
        }

        public void Cancel(Guid? orderId, Guid transactionId, IPaymentDataContext context)
        {
            // Without stored rollback data the void fails with a payment error before any request
            // is sent.
            var payData = context.GetRollbackData<DejavooPayData>()
                ?? throw new PaymentActionFailedException("The payment has no Dejavoo sale to cancel.");
            logger.Information("Void of {ReferenceId} for order {OrderId}", payData.ReferenceId, orderId);
            var config = configurationService.Load();
            // The void names the reference that the sale's answer returned.
            Send(config, FindTerminal(config, payData.Tpn), "Void", new JObject { ["PaymentType"] = "Credit", ["ReferenceId"] = payData.ReferenceId });
        }

        public void Settle()
        {
            var config = configurationService.Load();
            // Terminals are settled in configuration order; the first failure throws and the
            // remaining terminals are not settled.
            foreach (var terminal in config.Terminals ?? [])
            {
                Send(config, terminal, "Settle", new JObject());
            }
        }

        /// <summary>
        /// Each sale request carries a fresh reference written as 32 hex digits without hyphens.
        /// </summary>
        private JObject Sale(DejavooConfig config, DejavooTerminal terminal, decimal amount) =>
            Send(config, terminal, "Sale", new JObject { ["Amount"] = amount, ["PaymentType"] = "Credit", ["ReferenceId"] = Guid.NewGuid().ToString("N") });

        /// <summary>
        /// The Tpn must match exactly; no configured terminals or no match gives a payment error
        /// naming the Tpn.
        /// </summary>
        private static DejavooTerminal FindTerminal(DejavooConfig config, string tpn) =>
            config.Terminals?.FirstOrDefault(t => t.Tpn == tpn) ?? throw new PaymentActionFailedException($"Terminal {tpn} is not configured.");

        private static void AddLine(IOrder order, IOperationService operationService, string systemKey, decimal? amount, DejavooTerminal terminal, string? referenceId)
        {
            // The lifted comparison is false for null, so null, zero and negative amounts add no
            // line.
            if (amount > 0)
            {
                // First throws if no registered payment type has this system key.
                var paymentType = operationService.GetPaymentTypes().First(type => type.PaymentSystemKey == systemKey);
                var customData = JsonConvert.SerializeObject(new DejavooPayData { Amount = amount.Value, Tpn = terminal.Tpn, ReferenceId = referenceId });
                // Tip and fee lines are added already processed, with custom data holding Amount,
                // Tpn and ReferenceId as JSON.
                operationService.AddExternalPaymentItem(amount.Value, true, new ExternalPaymentItemAdditionalData { CustomData = customData }, paymentType, order, operationService.GetCredentials());
            }
        }

        private JObject Send(DejavooConfig config, DejavooTerminal terminal, string action, JObject request)
        {
            // Credentials are written into the request object itself, replacing any keys of the
            // same name.
            request["Tpn"] = terminal.Tpn;
            request["Authkey"] = terminal.AuthKey;
            // With a 5-second setting and the last request ended 2 seconds ago, this waits 3
            // seconds; a zero or negative result means no wait.
            var wait = _lastRequest.AddSeconds(config.TimeBetweenTransactions) - DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }
            try
            {
                logger.Information("{Action} on terminal {Tpn}", action, terminal.Tpn);
                var content = new StringContent(request.ToString(), Encoding.UTF8, "application/json");
                // Trailing slashes are trimmed from the server value, so "…/" plus
                // "/v2/Payment/Sale" does not produce a double slash.
                var response = _httpClient.PostAsync(config.Server.TrimEnd('/') + "/v2/Payment/" + action, content).GetAwaiter().GetResult();
                // The body is parsed whatever the HTTP status; a body that is not JSON throws a
                // parse error rather than a payment error.
                var answer = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                var general = answer["GeneralResponse"];
                // Only the string "0" counts as success; a missing GeneralResponse or ResultCode
                // fails as well.
                if ((string?)general?["ResultCode"] != "0")
                {
                    // Falls back to the HTTP reason phrase when the answer carries no message.
                    throw new PaymentActionFailedException((string?)general?["Message"] ?? response.ReasonPhrase);
                }
                return answer;
            }
            finally
            {
                // Runs even when the request fails, so failed requests also count toward the
                // spacing.
                _lastRequest = DateTime.Now;
            }
        }
    }
}
