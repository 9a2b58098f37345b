/*
 * Builds a fresh environment for each test. It opens a SpinProxy on a free loopback port that
 * knows T1/K1 and T2/K2, writes a temporary config naming that URL and the given terminals, and
 * sets the PluginContext statics before it constructs DejavooPlugin. Because those statics are
 * shared, test parallelization is turned off for the assembly. Dispose stops the plugin first and
 * then the proxy.
 */
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services.Configs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.InMemory;
using Serilog;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests;

/// <summary>The in-memory host with DejavooPlugin started in it, an order of 40.00, and SpinProxy on a free loopback port.</summary>
sealed class TestHost : IDisposable
{
    /// <summary>
    /// Tests pass a different AuthKey for a terminal when they want the proxy to refuse it.
    /// </summary>
    public const string OneTerminal = "<DejavooTerminal><Name>Bar</Name><Tpn>T1</Tpn><AuthKey>K1</AuthKey></DejavooTerminal>";
    public const string TwoTerminals = OneTerminal + "<DejavooTerminal><Name>Patio</Name><Tpn>T2</Tpn><AuthKey>K2</AuthKey></DejavooTerminal>";
    public readonly StringWriter Printed = new();
    public readonly OperationService Operations;
    public readonly SpinProxy.SpinProxy Proxy;
    /// <summary>
    /// The order's sum of 40.00 is what the tests pay and what the tip suggestions are based on.
    /// </summary>
    public readonly Order Order = new(1, 40m);
    private readonly DejavooPlugin _plugin;

    public TestHost(string terminals = OneTerminal, string settings = "")
    {
        // The invariant culture makes decimals print with a point, as in the asserted "8.00" and
        // "[SUM:40]".
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Binding to port 0 lets the OS choose a free port. The listener is stopped again so the
        // proxy can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // These keys stay the same whatever terminals argument is given.
        Proxy = new(url, new() { ["T1"] = "K1", ["T2"] = "K2" });
        var integration = new IntegrationService(Directory.CreateTempSubdirectory().FullName);
        // The settings fragment goes inside DejavooConfig, after Terminals.
        File.WriteAllText(Path.Combine(integration.GetConfigsDirectoryPath(), "dejavoo_config.xml"),
            $"<DejavooConfig><Server>{url}</Server><Terminals>{terminals}</Terminals>{settings}</DejavooConfig>");
        Operations = new(Printed);
        Operations.Orders.Add(Order);
        // These have to be set before the plugin is constructed. The first card test finds the
        // payment types already registered as soon as the constructor returns.
        PluginContext.Operations = Operations;
        PluginContext.Integration = integration;
        PluginContext.Licensing = new LicensingService();
        _plugin = new DejavooPlugin();
    }

    public IPaymentProcessor Card => Operations.PaymentSystems[0];

    public IChequeTaskProcessor Cheque => Operations.ChequeTaskProcessors.Single();

    /// <summary>
    /// A new cache on each access means the config file is read again.
    /// </summary>
    public DejavooConfigurationService Settings => new(PluginContext.Integration, new CachingService(), Log.Logger);

    /// <summary>The front's card payment of the whole order; the view manager answers every choice with the given index.</summary>
    public IPaymentDataContext Pay(int choice = 0)
    {
        var context = new PaymentDataContext(null!);
        // The ViewManager answers every chooser with the given choice. The plugin leaves the
        // resulting sale in the context.
        Card.Pay(40m, Order, new PaymentItem(40m, null!, null!), Guid.NewGuid(), null!, null!, Operations, null!, new ViewManager((_, _) => choice), context);
        return context;
    }

    public void Dispose()
    {
        _plugin.Dispose();
        Proxy.Dispose();
    }
}

/// <summary>
/// A licence service that reports an active licence, with an empty message.
/// </summary>
sealed class ActiveLicense : ILicenseService
{
    public bool IsLicenseActive() => true;

    public string GetNoLicenseMessage() => "";
}
