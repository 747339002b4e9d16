/*
 * Builds the connection payload a terminal component sends. Connection identity comes from the
 * service configuration, and terminal, terminal group and restaurant details come from the
 * operation service. An optional org_structure block is added as well. Callers can obtain the org
 * terminal group id with TryReadTerminalGroupId and pass it to the constructor; when it is null or
 * empty, OrgStructure stays null and the org_structure key is omitted.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Models.Payload;

public class ConnectionPayload
{
    [JsonProperty("connection")]
    public PayloadConnectionInfo Connection { get; set; }
    
    [JsonProperty("terminal_info")]
    public PayloadIIkoInfo Iiko { get; set; }

    /// <summary>
    /// Only this property ignores nulls; a null Connection or Iiko would still be written as null.
    /// </summary>
    [JsonProperty("org_structure", NullValueHandling = NullValueHandling.Ignore)]
    public PayloadOrgStructure OrgStructure { get; set; }

    /// <summary>
    /// Newtonsoft.Json picks this public parameterless constructor when deserializing, leaving
    /// every property null until filled from the JSON.
    /// </summary>
    public ConnectionPayload()
    {
    }
    
    /// <summary>
    /// Читает id группы терминалов из снимка обработчика оргструктуры.
    /// Пустой/недоступный снимок трактуется как «не передавать org_structure».
    /// </summary>
    public static Guid? TryReadTerminalGroupId(IOrgStructureContext context)
    {
        var snapshot = context?.Current;
        // Returns null in any of these cases: the context, its snapshot or its terminal group is
        // null; IsAvailable is false or null; or the id is Guid.Empty. The "!= true" test covers
        // both false and null.
        if (snapshot?.IsAvailable != true || snapshot.TerminalGroup == null || snapshot.TerminalGroup.Id == Guid.Empty)
        {
            return null;
        }

        return snapshot.TerminalGroup.Id;
    }

    public ConnectionPayload(ITerminalServiceConfiguration configuration, IOperationService operationService,
        Guid? orgTerminalGroupId = null)
    {
        // The three host lookups feed Iiko; the restaurant Id is taken from DepartmentId.
        var terminal = operationService.GetHostTerminal();
        var terminalGroup = operationService.GetHostTerminalsGroup();
        var restaurant = operationService.GetHostRestaurant();

        // TerminalId comes from DeviceGuid in the configuration, not from the host terminal id
        // written under terminal_info.
        Connection = new PayloadConnectionInfo()
        {
            TerminalId = configuration.DeviceGuid,
            ComponentName = configuration.ComponentKey
        };

        Iiko = new PayloadIIkoInfo()
        {
            Terminal = new PayloadTerminalInfo()
            {
                Id = terminal.Id,
                Name = terminal.Name
            },
            TerminalGroup = new PayloadTerminalGroupInfo()
            {
                Id = terminalGroup.Id,
                Name = terminalGroup.Name
            },
            Restaurant = new PayloadRestaurantInfo()
            {
                Id = restaurant.DepartmentId,
                Name = restaurant.Name,
                CompanyName = restaurant.CompanyName,
                Address = restaurant.Address
            }
        };

        // Repeats the Guid.Empty check, so an id passed directly, not via TryReadTerminalGroupId,
        // is filtered the same way.
        if (orgTerminalGroupId.HasValue && orgTerminalGroupId.Value != Guid.Empty)
        {
            OrgStructure = new PayloadOrgStructure()
            {
                TerminalGroupId = orgTerminalGroupId.Value
            };
        }
    }
}

public class PayloadConnectionInfo
{
    [JsonProperty("terminal_id")]
    public Guid TerminalId { get; set; }

    [JsonProperty("component_name")]
    public string ComponentName { get; set; }
}

public class PayloadIIkoInfo
{
    [JsonProperty("terminal")]
    public PayloadTerminalInfo Terminal { get; set; }

    [JsonProperty("terminal_group")]
    public PayloadTerminalGroupInfo TerminalGroup { get; set; }

    [JsonProperty("restaurant")]
    public PayloadRestaurantInfo Restaurant { get; set; }
}

public class PayloadOrgStructure
{
    [JsonProperty("terminal_group_id")]
    public Guid TerminalGroupId { get; set; }
}

public class PayloadTerminalInfo
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public class PayloadTerminalGroupInfo
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

public class PayloadRestaurantInfo
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("company_name")]
    public string CompanyName { get; set; }

    [JsonProperty("address")]
    public string Address { get; set; }
}
