/*
 * Checks how the Dejavoo config is loaded and repaired, and that missing licences block refunds
 * and manual lines. Load writes the given XML to a fresh temporary configs folder, loads it
 * through DejavooConfigurationService with a new, empty cache, and returns the config together
 * with the file as it was written back. The licence test uses TestHost, whose card processor
 * refuses refunds without a licence.
 */
using LazyCache;
using Plugin.App.Models;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.App.Services.Configs;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.InMemory;
using Serilog;

namespace Plugin.App.Tests;

public class SettingsAndLicenceTests
{
    private static (DejavooConfig, string Written) Load(string xml)
    {
        // A new temporary folder and a new CachingService on each call mean no file or cached
        // config carries over from one case to the next.
        var integration = new IntegrationService(Directory.CreateTempSubdirectory().FullName);
        var path = Path.Combine(integration.GetConfigsDirectoryPath(), "dejavoo_config.xml");
        File.WriteAllText(path, xml);
        var config = new DejavooConfigurationService(integration, new CachingService(), Log.Logger).Load();
        return (config, File.ReadAllText(path));
    }

    [Theory]
    [InlineData("relative/path")]
    [InlineData("ftp://127.0.0.1/")]
    public void Load_repairs_bad_values_and_writes_them_back(string server)
    {
        // Both a relative path and a non-HTTP scheme fall back to the default server. A gap of 1
        // second is raised to 2, and the absent TipValues get 20, 22 and 25. All three repairs are
        // also saved to the file.
        var (config, written) = Load($"<DejavooConfig><Server>{server}</Server><TimeBetweenTransactions>1</TimeBetweenTransactions></DejavooConfig>");
        Assert.Equal(("https://api.spinpos.net", 2), (config.Server, config.TimeBetweenTransactions));
        Assert.Equal((20, 22, 25), (config.TipValues.TipLowest, config.TipValues.TipMiddle, config.TipValues.TipHighest));
        Assert.Contains("<Server>https://api.spinpos.net</Server>", written);
        Assert.Contains("<TimeBetweenTransactions>2</TimeBetweenTransactions>", written);
        Assert.Contains("<TipMiddle>22</TipMiddle>", written);
    }

    [Fact]
    public void Load_keeps_good_values()
    {
        var (config, _) = Load("<DejavooConfig><Server>http://127.0.0.1:5000/</Server><TimeBetweenTransactions>5</TimeBetweenTransactions>"
            + "<TipValues><TipLowest>10</TipLowest><TipMiddle>15</TipMiddle><TipHighest>18</TipHighest></TipValues></DejavooConfig>");
        // A loopback HTTP address is kept as written, trailing slash included, and so are a gap of
        // 5 and the given tip levels.
        Assert.Equal(("http://127.0.0.1:5000/", 5, 15), (config.Server, config.TimeBetweenTransactions, config.TipValues.TipMiddle));
    }

    [Fact]
    public void Without_a_licence_refunds_and_collected_data_are_refused()
    {
        using var host = new TestHost();
        // The second call runs host.Pay() only when it is invoked. The card Sale still goes
        // through, because paying is not gated by the licence, and only the refund is refused.
        // That is why Requests holds exactly one Sale at the end.
        var calls = new List<Action>
        {
            () => host.Card.CollectData(host.Order.Id, Guid.Empty, null!, null!, null!, new PaymentDataContext(null!)),
            () => host.Card.ReturnPayment(40m, host.Order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, null!, host.Pay()),
            () => host.Card.ReturnPaymentWithoutOrder(40m, host.Order.Id, Guid.Empty, null!, null!, null!, null!),
        };
        // Skip(1) passes over the card processor, so this loop covers the tip and fee processors.
        foreach (var processor in host.Operations.PaymentSystems.Skip(1))
        {
            calls.Add(() => processor.CollectData(host.Order.Id, Guid.Empty, null!, null!, null!, new PaymentDataContext("{\"Amount\":6}")));
            calls.Add(() => processor.ReturnPayment(6m, host.Order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, null!, null!));
        }
        // The expected text comes from LicenseService itself, so the test does not depend on its
        // wording.
        var noLicense = new LicenseService(new LicensingService(), Log.Logger).GetNoLicenseMessage();
        Assert.All(calls, call => Assert.Equal(noLicense, Assert.Throws<PaymentActionFailedException>(call).Message));
        Assert.Equal(["Sale"], host.Proxy.Requests.Select(request => request.Action));
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", false)]
    [InlineData(" \t", false)]
    [InlineData("{\"Amount\":6}", true)]
    public void Tip_and_fee_lines_need_custom_data(string? customData, bool accepted)
    {
        // With ActiveLicense only the custom data check is left. Null, empty and whitespace are
        // refused, and any other text is accepted.
        IPaymentProcessor[] processors = [new TipPaymentProcessor(new ActiveLicense(), Log.Logger), new FeePaymentProcessor(new ActiveLicense(), Log.Logger)];
        foreach (var processor in processors)
        {
            var collect = () => processor.CollectData(Guid.NewGuid(), Guid.Empty, null!, null!, null!, new PaymentDataContext(customData!));
            if (accepted)
            {
                collect();
            }
            else
            {
                Assert.Equal("This payment type cannot be added manually.", Assert.Throws<PaymentActionFailedException>(collect).Message);
            }
        }
    }
}
