/*
 * Loads DejavooConfig through BaseConfigurationService and repairs it before use. A missing,
 * relative or non-HTTP(S) server falls back to the default server, missing tip values take the
 * defaults, and a time between transactions below 2 is raised to 2. The repaired settings are
 * saved back on every load, so the stored file matches the values returned.
 */
using LazyCache;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using System;

namespace Plugin.App.Services.Configs
{
    public sealed class DejavooConfigurationService(IPluginIntegrationService integrationService,
        IAppCache appCache,
        Serilog.ILogger logger) 
        : BaseConfigurationService<DejavooConfig>(integrationService, appCache, logger)
    {
        private readonly Serilog.ILogger _logger = logger;

        protected override string BaseConfigFileName => "base.dejavoo_config.xml";

        protected override string ConfigFileName => "dejavoo_config.xml";

        public override DejavooConfig Load()
        {
            var config = base.Load();
            if (!Uri.TryCreate(config.Server, UriKind.Absolute, out Uri? serverUri)
                || (serverUri?.Scheme != Uri.UriSchemeHttp && serverUri?.Scheme != Uri.UriSchemeHttps))
            {
                config.Server = GetDefaultConfig().Server;
                _logger.Information("Server had an incorrect value, the default value will be applied");
            }
            if (config.TipValues == null)
            {
                config.TipValues = GetDefaultConfig().TipValues;
            }
            // Example: 0 or 1 becomes 2, while 5 is kept.
            if (config.TimeBetweenTransactions < 2)
            {
                config.TimeBetweenTransactions = 2;
            }

            Save(config);

            return config;
        }

        /// <summary>
        /// Each call builds a new object, so Load copies fresh defaults and no two configs share
        /// one ChequeTipValues instance.
        /// </summary>
        protected override DejavooConfig GetDefaultConfig()
        {
            var config = new DejavooConfig();
            config.Server = "https://api.spinpos.net";
            config.TimeBetweenTransactions = 2;
            config.Terminals = [];
            config.TipValues = new ChequeTipValues { TipLowest = 20, TipMiddle = 22, TipHighest = 25 };
            return config;
        }
    }
}
