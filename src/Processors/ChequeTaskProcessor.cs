/*
 * Hooks into cash register events. Before a sale cheque is printed, it tries to print a copy of
 * the order receipt and returns the BeforeDoCheckActionResult that IPrintService.GetOrderReceipt
 * builds for the order. After a Z report, it asks ITerminalService to settle. In both active
 * hooks, exceptions raised inside the try are logged and not rethrown. All other register events
 * are only logged.
 */
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;
using System;

namespace Plugin.App.Processors
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can reach it by reference across an
    /// application-domain boundary.
    /// </summary>
    [PrecreationAttribute]
    public sealed class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        private readonly Serilog.ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly ITerminalService _terminalService;
        private readonly IPrintService _printService;
        public bool IsPrimary => true;

        public ChequeTaskProcessor(Serilog.ILogger logger,
            IOperationService operationService,
            ITerminalService terminalService,
            IPrintService printService)
        {
            _logger = logger;
            _operationService = operationService;
            _terminalService = terminalService;
            _printService = printService;
        }

        /// <summary>
        /// The order of steps matters: the copy is attempted first, and the result from
        /// GetOrderReceipt is returned after it. A missing order and a refund cheque each return an
        /// empty BeforeDoCheckActionResult without printing anything. An exception in the try also
        /// returns an empty result, but first prints its message through PrintInfo.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            try
            {
                _logger.Information("Call {MethodName}", nameof(BeforeDoCheckAction));
                var order = _operationService.GetOrderById(chequeTask.OrderId);
                if (order == null)
                {
                    _logger?.Error($"[{nameof(BeforeDoCheckAction)}] Order is null");
                    return new BeforeDoCheckActionResult();
                }
                if (chequeTask.IsRefund)
                {
                    _logger?.Error($"[{nameof(BeforeDoCheckAction)}] Forming the footer and printing a copy are skipped since this is a Refund.");                        
                    return new BeforeDoCheckActionResult();
                }
                _printService.TryPrintCopyOrderReceipt(chequeTask, device, chequeExtensions);
                return _printService.GetOrderReceipt(order);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, ex.Message);
                _printService.PrintInfo(ex.Message);
                return new BeforeDoCheckActionResult();
            }
        }

        /// <summary>
        /// Settlement runs after the Z report. An exception from Settle is logged only, so it does
        /// not reach the caller and nothing is printed.
        /// </summary>
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterZReport));
            try
            {
                _terminalService.Settle();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// The pay-in, pay-out, X report, cheque post-action and BeforeZReport hooks only log.
        /// BeforePayOut leaves sumToPayOut unchanged.
        /// </summary>
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforePayIn));
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforePayOut));
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterDoCheckAction));
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterPayIn));
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterPayOut));
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(AfterXReport));
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeXReport));
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            _logger.Information("Call {MethodName}", nameof(BeforeZReport));
        }
    }
}
