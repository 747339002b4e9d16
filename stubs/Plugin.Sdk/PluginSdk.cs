// Stand-in for Plugin.Sdk, the maker's plug-in SDK: the precreation mark, the org structure context, the general
// constants, the remote configuration (kept here as JSON in the plug-in's data folder) and small extensions.
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;

namespace Plugin.Sdk.Attributes
{
    /// <summary>Marks a class that the plug-in creates at start and keeps until it is disposed.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler : IDisposable
    {
    }

    public interface IOrgStructureContext
    {
        OrgStructureSnapshot Current { get; }
    }

    public interface IGeneralConstantsService
    {
        /// <summary>prod, test or dev.</summary>
        string ReleaseType { get; }
    }
}

namespace Plugin.Sdk.Models
{
    public class OrgStructureSnapshot
    {
        public bool IsAvailable { get; set; }
        public OrgStructureNode TerminalGroup { get; set; }
        public OrgStructureNode Unit { get; set; }
    }

    public class OrgStructureNode
    {
        public Guid Id { get; set; }
    }
}

namespace Plugin.Sdk.Services
{
    /// <summary>The org structure of this till as the file orgstructure.json of the data folder holds it; no file: not available.</summary>
    public sealed class OrgStructureContext(string dataFolder) : Plugin.Sdk.Interfaces.IOrgStructureContext
    {
        public OrgStructureSnapshot Current
        {
            get
            {
                var path = Path.Combine(dataFolder, "orgstructure.json");
                if (!File.Exists(path))
                {
                    return new OrgStructureSnapshot();
                }

                var snapshot = JsonConvert.DeserializeObject<OrgStructureSnapshot>(File.ReadAllText(path));
                snapshot.IsAvailable = true;
                return snapshot;
            }
        }
    }

    /// <summary>The release type comes from the environment variable PLUGIN_RELEASE_TYPE (default prod).</summary>
    public sealed class GeneralConstantsService : Plugin.Sdk.Interfaces.IGeneralConstantsService
    {
        public string ReleaseType => Environment.GetEnvironmentVariable("PLUGIN_RELEASE_TYPE") is { Length: > 0 } type ? type : "prod";
    }

    /// <summary>Keeps the configuration T as JSON in the file T.json of the plug-in's data folder.</summary>
    public class RemoteConfigurationService<T>(string dataFolder) where T : class, new()
    {
        private readonly string _path = Path.Combine(dataFolder, typeof(T).Name + ".json");
        private T _current;

        /// <summary>The configuration as last loaded or saved.</summary>
        public T Get() => _current ?? Load();

        /// <summary>Reads the configuration anew; no file: the defaults.</summary>
        public T Load()
        {
            _current = File.Exists(_path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path)) : new T();
            return _current;
        }

        /// <summary>Stores the configuration; null stores the defaults.</summary>
        public void Save(T config)
        {
            _current = config ?? new T();
            File.WriteAllText(_path, JsonConvert.SerializeObject(_current, Formatting.Indented));
        }
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class SdkExtensions
    {
        /// <summary>A logger whose events are not sent on to Sentry.</summary>
        public static ILogger WithoutSentry(this ILogger logger) => logger.ForContext("WithoutSentry", true);

        public static TimeSpan Seconds(this int value) => TimeSpan.FromSeconds(value);

        public static TimeSpan Minutes(this int value) => TimeSpan.FromMinutes(value);
    }
}
