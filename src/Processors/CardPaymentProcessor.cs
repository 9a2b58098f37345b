/*
 * Bridges the front-office payment calls for the card payment type to ITerminalService and wraps
 * most failures in PaymentActionFailedException. Interactive Pay and ReturnPayment go straight to
 * the terminal service. The silent path first reads the JSON custom data from the payment context,
 * checks it with DejavooPayDataValidator against the sum, and only then hands it to the terminal
 * service. CanPaySilently and PaySilently share GetCustomData, so the same blank-or-parsed rule
 * decides both whether a silent payment is offered and what it carries. Returns and data
 * collection check for an active license before doing anything else.
 */
using FluentValidation;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Validators;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Linq;

namespace Plugin.App.Processors
{
    [PrecreationAttribute]
    public sealed class CardPaymentProcessor : IPaymentProcessor
    {
        private readonly Serilog.ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly ITerminalService _terminalService;
        private readonly IPrintService _printService;
        private readonly ILicenseService _licenseService;
        private readonly IOperationService _operationService;

        /// <summary>
        /// The key and name are static so they can be read without an instance, and the interface
        /// properties below return them, so both always agree.
        /// </summary>
        public static string SystemKey => "dejavoo_card_payment";
        public static string SystemName => "Dejavoo Card Pay";
        public string PaymentSystemKey => SystemKey;
        public string PaymentSystemName => SystemName;

        public CardPaymentProcessor(Serilog.ILogger logger,
            ICredentials credentials,
            ITerminalService terminalService,
            IPrintService printService,
            ILicenseService licenseService,
            IOperationService operationService)
        {
            _logger = logger;
            _credentials = credentials;
            _terminalService = terminalService;
            _printService = printService;
            _licenseService = licenseService;
            _operationService = operationService;
        }

        /// <summary>
        /// Hands the payment to ITerminalService.Pay with the caller's operationService and
        /// viewManager, not the injected fields. Failures inside the try leave as a
        /// PaymentActionFailedException whose message starts with the sum. A
        /// PaymentActionFailedException from the terminal is re-wrapped without logging or
        /// printing. Any other exception is logged and printed through PrintInfo first.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(Pay));
                _terminalService.Pay(order, paymentItem, context, operationService, viewManager);
            }
            catch (PaymentActionFailedException ex)
            {
                // Example: with sum 12.50 and message "Declined", the text reads "[SUM:12.50]
                // Payment: Declined" (the sum is formatted with the current culture). The original
                // exception is not attached as the inner exception.
                throw new PaymentActionFailedException($"[SUM:{sum}] Payment: {ex.Message}");
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                throw new PaymentActionFailedException($"[SUM:{sum}] Payment: {ex.Message}");
            }
        }

        /// <summary>
        /// Cancels the earlier terminal transaction named by orderId and transactionId through
        /// ITerminalService.Cancel. The license check sits outside the try, so its exception
        /// reaches the caller unchanged. A PaymentActionFailedException from the cancel also passes
        /// through as is, without the sum prefix that Pay adds.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
            try
            {
                _logger.Information("Call {MethodName}", nameof(ReturnPayment));                
                _terminalService.Cancel(orderId, transactionId, context);
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                // Any other error is logged and printed, then turned into a
                // PaymentActionFailedException that carries only the original message.
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the context carries non-blank custom data that GetCustomData
        /// turns into a non-null object, and false for blank or whitespace-only data. Cancelled and
        /// failed payment exceptions are logged at information level and rethrown. Any other
        /// exception from reading or parsing the data becomes a PaymentActionFailedException.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName} {OrderId}", nameof(CanPaySilently), orderId);
            try
            {
                if (GetCustomData(context) == null)
                {
                    return false;
                }
                return true;
            }
            catch (PaymentActionCancelledException ex)
            {
                _logger.Information(ex.Message);
                throw;
            }
            catch (PaymentActionFailedException ex)
            {
                _logger.Information(ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// Does not rely on an earlier CanPaySilently result; it reads and validates the custom
        /// data itself. Validation runs before the try, so a validation failure is thrown with the
        /// joined messages and no sum prefix. Only errors from the terminal call get the "[SUM:...]
        /// Payment:" wrapping, and those are logged but not printed.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));
            var customData = GetCustomData(context);
            var result = new DejavooPayDataValidator(sum).Validate(customData);
            if (!result.IsValid)
            {
                // Example: errors "A" and "B" become the single message "A; B". That message is
                // logged with the order number and id, then thrown.
                var errorMessages = string.Join("; ", result.Errors.Select(error => error.ErrorMessage));
                _logger.Information("[{Method}] {OrderNum}:{OrderId} {ErrorMessage}", nameof(PaySilently), order.Number, order.Id, errorMessages);
                throw new PaymentActionFailedException(errorMessages);
            }    
            try
            {
                _terminalService.PaySilently(order, paymentItem, customData);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                throw new PaymentActionFailedException($"[SUM:{sum}] Payment: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks the license, then only logs; this method makes no terminal call.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only custom data, which both silent methods
        /// read as "no data". Otherwise it logs the trimmed text and deserializes it into
        /// DejavooPayData through GetObjectFromJson.
        /// </summary>
        private DejavooPayData? GetCustomData(IPaymentDataContext context)
        {
            // The null-conditional Trim stops a null custom-data string from throwing here, so it
            // reaches the blank check below.
            var customData = context.GetCustomData()?.Trim();
            if (string.IsNullOrWhiteSpace(customData))
            {
                _logger.Information("CustomData was empty");
                return null;
            }
            _logger.Information("CustomData: " + customData);
            return customData.GetObjectFromJson<DejavooPayData>();
        }

        /// <summary>
        /// Only the license gate has an effect: an inactive license throws with the license
        /// service's message, and otherwise the call is just logged.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
            _logger.Information("Call {MethodName}", nameof(CollectData));
        }

        /// <summary>
        /// Both emergency cancel hooks only log and make no terminal call.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        /// <summary>
        /// OnPaymentAdded only logs, and OnPreliminaryPaymentEditing logs and returns false in
        /// every case.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));
            return false;
        }
    }
}
