// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
using System.Xml.Linq;

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }

    public interface IPrinterRef
    {
    }
}
