// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using Resto.Front.Api.Data.Print;
using System.Collections.Generic;

namespace Resto.Front.Api.Devices
{
    public class BeforeDoCheckActionResult
    {
        public List<Document> AfterCheque { get; } = new List<Document>();
    }
}
