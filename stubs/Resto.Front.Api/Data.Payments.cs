// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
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
        string Name { get; }
        string PaymentSystemKey { get; }
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}
