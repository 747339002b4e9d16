/*
 * JSON body naming a terminal by id, a component key and a device name, using snake_case property
 * names.
 */
using System;
using Newtonsoft.Json;

namespace Plugin.App.Models.Tasks;

public class AppSubscribePayload
{
    [JsonProperty("terminal_id")]
    public Guid TerminalId { get; set; }

    [JsonProperty("component_key")]
    public string ComponentKey { get; set; }

    [JsonProperty("device_name")]
    public string DeviceName { get; set; }
}
