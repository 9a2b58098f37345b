// Stand-in for the POS front itself: a small in-memory host that keeps orders, registrations and printed documents.
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Resto.Front.Api.InMemory
{
    public class OperationService(TextWriter output) : IOperationService, IPrinterRef, ICredentials
    {
        public List<Order> Orders { get; } = new List<Order>();
        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        private readonly List<PaymentType> _paymentTypes = new List<PaymentType>();

        public IOrder GetOrderById(Guid orderId) => Orders.FirstOrDefault(order => order.Id == orderId);

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            var paymentType = new PaymentType(paymentProcessor.PaymentSystemName, paymentProcessor.PaymentSystemKey);
            PaymentSystems.Add(paymentProcessor);
            _paymentTypes.Add(paymentType);
            return new Registration(() => { PaymentSystems.Remove(paymentProcessor); _paymentTypes.Remove(paymentType); });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            ChequeTaskProcessors.Add(chequeTaskProcessor);
            return new Registration(() => ChequeTaskProcessors.Remove(chequeTaskProcessor));
        }

        public ICredentials GetCredentials() => this;

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _paymentTypes;

        public IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            var item = new PaymentItem(sum, paymentType, additionalData?.CustomData) { IsProcessed = isProcessed };
            ((Order)order).Payments.Add(item);
            return item;
        }

        public IPrinterRef GetReportPrinter() => this;

        public void Print(IPrinterRef printer, Document document) => output.WriteLine(document.Markup);
    }

    public class Order(int number, decimal resultSum) : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number => number;
        public decimal ResultSum => resultSum;
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
    }

    public class PaymentItem(decimal sum, IPaymentType paymentType, string customData) : IPaymentItem
    {
        public decimal Sum => sum;
        public IPaymentType PaymentType => paymentType;
        public string CustomData => customData;
        public bool IsProcessed { get; set; }
    }

    public class PaymentType(string name, string paymentSystemKey) : IPaymentType
    {
        public string Name => name;
        public string PaymentSystemKey => paymentSystemKey;
    }

    public class PaymentDataContext(string customData) : IPaymentDataContext
    {
        private object _rollbackData;
        public string GetCustomData() => customData;
        public void SetRollbackData(object data) => _rollbackData = data;
        public T GetRollbackData<T>() => (T)_rollbackData;
    }

    public class ViewManager(Func<string, string[], int> choose) : IViewManager
    {
        public int ShowChooser(string title, string[] items) => choose(title, items);
    }

    public class IntegrationService(string dataFolder) : IPluginIntegrationService
    {
        public string GetConfigsDirectoryPath() => Directory.CreateDirectory(Path.Combine(dataFolder, "configs")).FullName;
        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(dataFolder).FullName;
    }

    /// <summary>The licence server is not rebuilt: no slot is ever granted.</summary>
    public class LicensingService : ILicensingService
    {
        public IDisposable AcquireSlot(int moduleId, Guid clientId) => throw new InsufficientLicenseException();
    }

    internal class Registration(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }
}
