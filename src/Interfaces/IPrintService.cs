/*
 * Printing needs of the cheque side: a one-line note, a printed copy for a cheque task, and a
 * document to add after a cheque, which PrintService fills with tip suggestions.
 */
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Devices;

namespace Plugin.App.Interfaces
{
    public interface IPrintService
    {
        void PrintInfo(string message);

        void TryPrintCopyOrderReceipt(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions);

        BeforeDoCheckActionResult GetOrderReceipt(IOrder order);
    }
}
