// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using System;

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
    }

    public interface IPaymentDataContext
    {
        string GetCustomData();
        void SetRollbackData(object data);
        T GetRollbackData<T>();
    }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        string PaymentSystemKey { get; }
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}
