// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using System;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        decimal ResultSum { get; }
    }
}
