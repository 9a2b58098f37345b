/*
 * Terminal operations: an interactive sale that may ask for a terminal, a sale from data collected
 * earlier, a void driven by a context's rollback data, and a settlement.
 */
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using System;

namespace Plugin.App.Interfaces
{
    public interface ITerminalService
    {
        void Pay(IOrder order, IPaymentItem paymentItem, IPaymentDataContext context, IOperationService operationService, IViewManager viewManager);

        void PaySilently(IOrder order, IPaymentItem paymentItem, DejavooPayData payData);

        void Cancel(Guid? orderId, Guid transactionId, IPaymentDataContext context);

        void Settle();
    }
}
