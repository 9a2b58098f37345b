/*
 * A licence check together with the text to show when it fails.
 */
namespace Plugin.App.Interfaces
{
    public interface ILicenseService
    {
        bool IsLicenseActive();

        string GetNoLicenseMessage();
    }
}
