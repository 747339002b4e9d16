/*
 * Each run gets a fresh temp data folder and an in-memory host with one till and an administrator
 * PIN. Start points the console and the static PluginContext at them, then constructs the plug-in.
 * Tests hand it tasks, read the JSON lines it prints and read its log file. Dispose disposes the
 * plug-in and puts the console back. Because the console and PluginContext are process-wide, test
 * parallelisation is turned off for the assembly.
 */
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using TerminalService.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests;

/// <summary>
/// A till of the in-memory host with its own data folder, running the plug-in as iikoFront starts it;
/// what the plug-in prints on standard output is kept.
/// </summary>
public sealed class PluginRun : IDisposable
{
    /// <summary>
    /// Captured at construction so Dispose can restore whatever writer was active before Start.
    /// </summary>
    private readonly TextWriter _console = Console.Out;
    private readonly StringWriter _output = new();

    /// <summary>
    /// Static so FullOrgStructure and the tests compare against the same ids.
    /// </summary>
    public static readonly Guid TerminalGroupId = Guid.NewGuid();
    public static readonly Guid UnitId = Guid.NewGuid();

    public PluginRun(string orgStructure = null)
    {
        Directory.CreateDirectory(DataFolder);
        if (orgStructure != null)
        {
            // Written before Start so the plug-in finds the snapshot when it starts.
            File.WriteAllText(Path.Combine(DataFolder, "orgstructure.json"), orgStructure);
        }
    }

    /// <summary>An org structure that knows the terminal group and the restaurant.</summary>
    public static string FullOrgStructure => $"{{\"terminalGroup\":{{\"id\":\"{TerminalGroupId}\"}},\"unit\":{{\"id\":\"{UnitId}\"}}}}";

    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "plugin-tests", Guid.NewGuid().ToString("N"));

    public InMemoryHost Host { get; } = new()
    {
        Terminal = new Terminal { Id = Guid.NewGuid(), Name = "Касса 1" },
        TerminalsGroup = new TerminalsGroup { Id = Guid.NewGuid(), Name = "Зал" },
        Restaurant = new Restaurant { DepartmentId = Guid.NewGuid(), Name = "Ресторан", CompanyName = "ООО", Address = "ул. 1" },
        AdministratorPins = { "1111" }
    };

    public GuestScreenPlugin Plugin { get; private set; }

    public string ConfigPath => Path.Combine(DataFolder, "GuestScreenConfig.json");

    public PluginRun Start()
    {
        // Output is redirected and the context set before the plug-in is built, so it sees this
        // host and folder and anything it prints while starting is captured.
        Console.SetOut(_output);
        PluginContext.Operations = Host;
        PluginContext.Notifications = Host;
        PluginContext.DataStoragePath = DataFolder;
        Plugin = new GuestScreenPlugin();
        return this;
    }

    public void HandTask(string method, string payloadJson) => InProcessTerminalService.Current.HandTask(method, payloadJson);

    public string Output => _output.ToString();

    /// <summary>The JSON lines printed so far, then forgotten.</summary>
    public List<JObject> TakeLines()
    {
        // Only lines starting with { are parsed, so plain text such as notifications is skipped;
        // clearing the buffer also empties Output.
        var lines = Output.Split('\n').Where(x => x.StartsWith("{")).Select(JObject.Parse).ToList();
        _output.GetStringBuilder().Clear();
        return lines;
    }

    public string Log()
    {
        // FileShare.ReadWrite lets the log be read while the logger still holds it open;
        // FileMode.Open throws if no log exists yet.
        using var stream = new FileStream(Path.Combine(DataFolder, "logs", "plugin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    public void Dispose()
    {
        // Plugin stays null when Start was never called.
        Plugin?.Dispose();
        Console.SetOut(_console);
    }
}
