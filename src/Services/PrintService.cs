/*
 * Turns an order's total into printer markup of suggested tips, reading the three tip percentages
 * from the settings each time. GetOrderReceipt returns that markup for the host to print after a
 * cheque, while TryPrintCopyOrderReceipt looks the order up itself and prints it, headed COPY, on
 * the report printer. PrintInfo sends a single line to the same printer.
 */
using Plugin.App.Interfaces;
using Plugin.App.Services.Configs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Devices;
using System;
using System.Xml.Linq;

namespace Plugin.App.Services
{
    /// <summary>
    /// Builds the tip suggestions of an order and prints on the host's report printer.
    /// </summary>
    public sealed class PrintService(IOperationService operationService, DejavooConfigurationService configurationService, Serilog.ILogger logger) : IPrintService
    {
        public void PrintInfo(string message) => Print(new XElement("doc", new XElement("line", message)));

        /// <summary>
        /// Any exception while finding the order, building the markup or printing is logged and
        /// swallowed, so a failed copy never propagates to the cheque flow.
        /// </summary>
        public void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions)
        {
            try
            {
                var markup = TipSuggestions(operationService.GetOrderById(chequeTask.OrderId));
                // AddFirst places COPY above the "Suggested tip" heading.
                markup.AddFirst(new XElement("center", "COPY"));
                Print(markup);
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
        }

        public BeforeDoCheckActionResult GetOrderReceipt(IOrder order)
        {
            var result = new BeforeDoCheckActionResult();
            result.AfterCheque.Add(new Document { Markup = TipSuggestions(order) });
            return result;
        }

        private XElement TipSuggestions(IOrder order)
        {
            var tipValues = configurationService.Load().TipValues;
            var markup = new XElement("doc", new XElement("center", "Suggested tip"));
            // Always three lines, from lowest to highest setting, each written as "percent%: tip".
            foreach (var percent in new[] { tipValues.TipLowest, tipValues.TipMiddle, tipValues.TipHighest })
            {
                // Rounds half away from zero to cents: 10% of 18.65 is 1.865, which becomes 1.87,
                // where the default banker's rounding would give 1.86.
                var tip = Math.Round(order.ResultSum * percent / 100, 2, MidpointRounding.AwayFromZero);
                markup.Add(new XElement("line", $"{percent}%: {tip:0.00}"));
            }
            return markup;
        }

        private void Print(XElement markup) => operationService.Print(operationService.GetReportPrinter(), new Document { Markup = markup });
    }
}
