// Stand-in for the POS front's plug-in API (Resto.Front.Api): the members this plug-in calls or implements.
namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}
