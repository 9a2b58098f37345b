/*
 * Defines the tip payment type, keyed by SystemKey, which a cashier cannot add without data and
 * which is never paid silently. CollectData refuses contexts with no custom data. Pay,
 * PaySilently, the emergency cancels and the editing hooks only write a log entry. Returns with or
 * without an order, like data collection, are refused while the license is inactive, using the
 * license service's own message as the error text.
 */
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using System;

namespace Plugin.App.Processors
{
    /// <summary>
    /// Depends only on the license service and a logger; none of its methods calls a terminal or a
    /// printer.
    /// </summary>
    [PrecreationAttribute]
    public sealed class TipPaymentProcessor : IPaymentProcessor
    {
        private readonly ILicenseService _licenseService;
        private readonly Serilog.ILogger _logger;

        /// <summary>
        /// The key and name are static so they can be read without an instance. PaymentSystemKey
        /// and PaymentSystemName return these values, so the two stay in step.
        /// </summary>
        public static string SystemKey => "dejavoo_tip_payment";
        public static string SystemName => "Dejavoo Tip Pay";
        public string PaymentSystemKey => SystemKey;
        public string PaymentSystemName => SystemName;

        public TipPaymentProcessor(ILicenseService licenseService, Serilog.ILogger logger)
        {
            _licenseService = licenseService;
            _logger = logger;
        }

        /// <summary>
        /// Returns false regardless of sum or context, after logging.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(CanPaySilently));
            return false;
        }

        /// <summary>
        /// Checks the license before the custom data. Custom data that is null, empty or only
        /// whitespace makes the method throw "This payment type cannot be added manually.", and
        /// that exception is rethrown as is. Other exceptions raised while reading the context go
        /// to Serilog's static Log and are swallowed, so the method then completes without error.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
            try
            {
                if (string.IsNullOrWhiteSpace(context.GetCustomData()))
                {
                    throw new PaymentActionFailedException("This payment type cannot be added manually.");
                }
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Neither emergency cancel hook does more than log.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(EmergencyCancelPaymentSilently));
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operations, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPaymentAdded));
        }

        /// <summary>
        /// Returns false for every input; the payment item is not changed.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(OnPreliminaryPaymentEditing));
            return false;
        }

        /// <summary>
        /// Neither Pay nor PaySilently does anything with the amount beyond logging the call.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(Pay));
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(PaySilently));
        }

        /// <summary>
        /// The log entry is written before the license gate, so a return refused for licensing is
        /// still logged.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPayment));
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
        }

        /// <summary>
        /// Logs, then throws the license service's message if the license is inactive; otherwise it
        /// returns without further work.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(ReturnPaymentWithoutOrder));
            if (!_licenseService.IsLicenseActive())
            {
                throw new PaymentActionFailedException(_licenseService.GetNoLicenseMessage());
            }
        }
    }
}
