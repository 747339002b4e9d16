// Stand-in for Clients.Payload, the client of the payload server that keeps a payload under a short key for a
// while. Here the payloads are kept in memory.
using Clients.Payload.Models;

namespace Clients.Payload.Models
{
    public class SetPayloadModel
    {
        /// <summary>Minutes the payload is kept.</summary>
        public int Expiration { get; set; }

        public object Payload { get; set; }
    }
}

namespace Clients.Payload.Interfaces
{
    public interface IPayloadClient
    {
        /// <summary>Stores the payload under the key; null when the key is still in use.</summary>
        Task<SetPayloadModel> SetInfoAsync(string key, SetPayloadModel model);
    }
}

namespace Clients.Payload
{
    public sealed class PayloadClient : Interfaces.IPayloadClient
    {
        private readonly Dictionary<string, (DateTime Until, SetPayloadModel Model)> _payloads = new();

        public Task<SetPayloadModel> SetInfoAsync(string key, SetPayloadModel model)
        {
            lock (_payloads)
            {
                if (_payloads.TryGetValue(key, out var stored) && stored.Until > DateTime.UtcNow)
                {
                    return Task.FromResult<SetPayloadModel>(null);
                }

                _payloads[key] = (DateTime.UtcNow.AddMinutes(model.Expiration), model);
                return Task.FromResult(model);
            }
        }
    }
}
