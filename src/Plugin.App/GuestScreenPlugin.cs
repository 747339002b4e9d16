/*
 * Builds the plug-in's Autofac container from the host services and data folder held in
 * PluginContext, so PluginContext must be filled before the constructor runs. Right after the
 * build, it resolves every type in this assembly that carries PrecreationAttribute, so those
 * objects exist from startup rather than on first use. Concrete types that were never registered
 * can still be resolved through AnyConcreteTypeNotAlreadyRegisteredSource. Dispose first disposes
 * the precreated objects that implement IDisposable, then the container.
 */
using System.IO;
using System.Reflection;
using Autofac;
using Autofac.Features.ResolveAnything;
using Clients.Payload;
using Clients.Payload.Interfaces;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Services;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Serilog;
using TerminalService.Sdk;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App;

/// <summary>
/// Плагин гостевого экрана и электронной очереди: его создаёт iikoFront
/// </summary>
public sealed class GuestScreenPlugin : IFrontPlugin
{
    private readonly IContainer _container;
    private readonly List<object> _precreated;

    public GuestScreenPlugin()
    {
        var dataFolder = PluginContext.DataStoragePath;
        // CreateDirectory does nothing when the folder already exists; it runs first so the folder
        // is in place for the services given it below.
        Directory.CreateDirectory(dataFolder);

        var builder = new ContainerBuilder();
        // This lets Resolve build any unregistered concrete type, such as the view models
        // ViewService asks for.
        builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());

        // ExternallyOwned keeps the container's Dispose from disposing the host's own objects.
        builder.RegisterInstance(PluginContext.Operations).ExternallyOwned();
        builder.RegisterInstance(PluginContext.Notifications).ExternallyOwned();

        builder.RegisterInstance(new RemoteConfigurationService<GuestScreenConfig>(dataFolder));
        builder.RegisterInstance(new OrgStructureContext(dataFolder)).As<IOrgStructureContext>();
        builder.RegisterInstance(new TerminalServiceConfiguration(dataFolder)).As<ITerminalServiceConfiguration>();
        builder.RegisterType<GeneralConstantsService>().As<IGeneralConstantsService>().SingleInstance();
        builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
        builder.RegisterType<InProcessTerminalService>().As<ITerminalService>().SingleInstance();
        builder.RegisterType<PayloadClient>().As<IPayloadClient>().SingleInstance();

        builder.RegisterInstance(new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())))).As<IAppCache>();
        builder.RegisterInstance(new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(dataFolder, "logs", "plugin.log"))
            .CreateLogger()).As<ILogger>();

        builder.RegisterType<EqContextService>().As<IEqContextService>().SingleInstance();
        builder.RegisterType<GsContextService>().As<IGsContextService>().SingleInstance();
        builder.RegisterType<ViewService>().As<IViewService>().SingleInstance();
        // A string parameter can't be resolved by type, so the constructor argument named
        // dataFolder is supplied by name.
        builder.RegisterType<FlatterApplicationService>().As<IFlatterApplicationService>()
            .WithParameter("dataFolder", dataFolder).SingleInstance();

        _container = builder.Build();
        // ToList forces the resolves to happen here; a deferred query would create nothing until
        // enumerated.
        _precreated = LoadedTypes()
            .Where(type => type.IsDefined(typeof(PrecreationAttribute)))
            .Select(type => _container.Resolve(type))
            .ToList();
    }

    /// <summary>
    /// Типы сборки; там, где WPF нет, — те, что загрузились
    /// </summary>
    private static IEnumerable<Type> LoadedTypes()
    {
        try
        {
            return typeof(GuestScreenPlugin).Assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // When some types can't load, for example where WPF is absent, the exception's Types
            // array has null in their places, so only the loaded types are kept.
            return ex.Types.Where(type => type != null);
        }
    }

    public void Dispose()
    {
        foreach (var handler in _precreated.OfType<IDisposable>())
        {
            handler.Dispose();
        }

        _container.Dispose();
    }
}
