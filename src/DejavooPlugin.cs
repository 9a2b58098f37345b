/*
 * Builds one set of services and hands the same terminal and print services to both the card
 * processor and the cheque processor, so they share settings and request spacing. The constructor
 * first routes Serilog to a file under the host's data folder so every service built afterwards
 * logs there, then loads the settings before any processor is registered. Each registration handle
 * and the licence service go into one list; Dispose releases them in that order and only then
 * flushes the log.
 */
using LazyCache;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.App.Services.Configs;
using Resto.Front.Api;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace Plugin.App
{
    /// <summary>
    /// The class the host creates: builds the services and registers the payment systems and the
    /// cheque processor. Dispose undoes the registrations.
    /// </summary>
    public sealed class DejavooPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the host registrations followed by the licence service, released in insertion
        /// order.
        /// </summary>
        private readonly List<IDisposable> _registrations = [];

        public DejavooPlugin()
        {
            // Set as the global logger before any service is built, so each service receives this
            // file logger.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "logs", "dejavoo.log"))
                .CreateLogger();
            var logger = Log.Logger;
            var operations = PluginContext.Operations;
            var configurationService = new DejavooConfigurationService(PluginContext.Integration, new CachingService(), logger);
            configurationService.Load();
            var licenseService = new LicenseService(PluginContext.Licensing, logger);
            var printService = new PrintService(operations, configurationService, logger);
            var terminalService = new TerminalService(configurationService, logger);
            _registrations.Add(operations.RegisterPaymentSystem(new CardPaymentProcessor(logger, operations.GetCredentials(), terminalService, printService, licenseService, operations)));
            _registrations.Add(operations.RegisterPaymentSystem(new TipPaymentProcessor(licenseService, logger)));
            _registrations.Add(operations.RegisterPaymentSystem(new FeePaymentProcessor(licenseService, logger)));
            _registrations.Add(operations.RegisterChequeTaskProcessor(new ChequeTaskProcessor(logger, operations, terminalService, printService)));
            // Added last, so the licence slot is released only after every registration has been
            // undone.
            _registrations.Add(licenseService);
        }

        public void Dispose()
        {
            _registrations.ForEach(registration => registration.Dispose());
            // Flushed after disposal so anything logged while unregistering still reaches the
            // file.
            Log.CloseAndFlush();
        }
    }
}
