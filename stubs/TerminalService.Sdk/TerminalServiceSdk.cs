// Stand-in for TerminalService.Sdk, the client of the terminal service (the server that passes tasks between POS
// terminals and devices). Here the service is in-process: a task handed to InProcessTerminalService.HandTask reaches the
// handler of its method, and what the plug-in sends is printed as one JSON line on standard output.
using Newtonsoft.Json;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Enums
{
    public enum TerminalTaskStatus
    {
        Created,
        Completed,
        Failed
    }
}

namespace TerminalService.Sdk.Models.Terminals
{
    public class TerminalTask<T>
    {
        public Guid Id { get; set; }
        public string Method { get; set; }
        public T Payload { get; set; }
    }

    public class TerminalTaskBody<T>
    {
        public string Method { get; set; }

        /// <summary>Seconds the task lives after it is created.</summary>
        public int RelativeExpiration { get; set; }

        public T Payload { get; set; }
    }

    /// <summary>Selects the devices whose subscription attributes hold all these values.</summary>
    public class TerminalFilter
    {
        public Dictionary<string, string> Attributes { get; set; } = new();
    }
}

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalServiceConfiguration
    {
        /// <summary>This till's device id in the terminal service.</summary>
        Guid DeviceGuid { get; }

        string ComponentKey { get; }
    }

    public interface ITerminalService
    {
        void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler);

        Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result);

        Task BulkCreateTaskAsync(string componentKey, TerminalFilter filter, List<TerminalTaskBody<object>> bodies);

        Task CreateTaskAsync(Guid terminalId, string componentKey, TerminalTaskBody<object> body);
    }
}

namespace TerminalService.Sdk
{
    using TerminalService.Sdk.Interfaces;

    /// <summary>This till's DeviceGuid and ComponentKey, kept in terminal-service.json of the data folder and made on first use.</summary>
    public sealed class TerminalServiceConfiguration : ITerminalServiceConfiguration
    {
        public TerminalServiceConfiguration(string dataFolder)
        {
            var path = Path.Combine(dataFolder, "terminal-service.json");
            if (File.Exists(path))
            {
                JsonConvert.PopulateObject(File.ReadAllText(path), this);
                return;
            }

            DeviceGuid = Guid.NewGuid();
            ComponentKey = "iiko-front-plugin";
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        [JsonProperty]
        public Guid DeviceGuid { get; private set; }

        [JsonProperty]
        public string ComponentKey { get; private set; }
    }

    public sealed class InProcessTerminalService : ITerminalService
    {
        private readonly Dictionary<string, Action<string>> _handlers = new();

        public InProcessTerminalService() => Current = this;

        /// <summary>The service that the plug-in started last.</summary>
        public static InProcessTerminalService Current { get; private set; }

        public void SubscribeTaskCreated<T>(string method, Action<TerminalTask<T>> handler) =>
            _handlers[method] = json => handler(new TerminalTask<T>
            {
                Id = Guid.NewGuid(),
                Method = method,
                Payload = JsonConvert.DeserializeObject<T>(json)
            });

        /// <summary>Hands the plug-in a task of that method with a JSON payload, as a device creates one.</summary>
        public void HandTask(string method, string payloadJson)
        {
            if (!_handlers.TryGetValue(method, out var handler))
            {
                throw new InvalidOperationException($"No handler for the task {method}");
            }

            handler(payloadJson);
        }

        public Task TaskCompleteAsync(Guid taskId, TerminalTaskStatus status, object result) =>
            Print(new { what = "task_complete", task = taskId, status = status.ToString(), body = result });

        public Task BulkCreateTaskAsync(string componentKey, TerminalFilter filter, List<TerminalTaskBody<object>> bodies) =>
            Print(new { what = "bulk_create_task", to = new { component = componentKey, filter.Attributes }, body = bodies });

        public Task CreateTaskAsync(Guid terminalId, string componentKey, TerminalTaskBody<object> body) =>
            Print(new { what = "create_task", to = new { terminal = terminalId, component = componentKey }, body });

        private static Task Print(object line)
        {
            Console.WriteLine(JsonConvert.SerializeObject(line));
            return Task.CompletedTask;
        }
    }
}
