// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using System;

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
    }
}
