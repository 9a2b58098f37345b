// Stand-in for the plug-in maker's SDK (Plugin.Sdk): settings kept as XML files in the host's configs folder.
using LazyCache;
using Resto.Front.Api;
using System.IO;
using System.Xml.Serialization;

namespace Plugin.Sdk.Services
{
    public abstract class BaseConfigurationService<T>(IPluginIntegrationService integrationService, IAppCache appCache, Serilog.ILogger logger)
        where T : class
    {
        protected abstract string BaseConfigFileName { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        /// <summary>
        /// The settings cached under the file's path; on a miss ConfigFileName is read, else BaseConfigFileName, else the defaults.
        /// </summary>
        public virtual T Load() => appCache.GetOrAdd(PathOf(ConfigFileName), () => Read(ConfigFileName) ?? Read(BaseConfigFileName) ?? GetDefaultConfig());

        public void Save(T config)
        {
            using (var stream = File.Create(PathOf(ConfigFileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }
            appCache.Add(PathOf(ConfigFileName), config);
        }

        private T Read(string fileName)
        {
            var path = PathOf(fileName);
            if (!File.Exists(path))
            {
                return null;
            }
            logger.Information("Reading settings from {Path}", path);
            using var stream = File.OpenRead(path);
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        private string PathOf(string fileName) => Path.Combine(integrationService.GetConfigsDirectoryPath(), fileName);
    }
}
