/*
 * Describes the electronic queue configuration read from JSON: banners, visual styling, loyalty
 * display, per-channel order-source icons and order-card switches. Its top-level keys match
 * ElectronicQueueStaticContext. The loyalty section here also carries a font and per-tag Active
 * and SortOrder, which the context's loyalty types lack.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.App.Models.ElectronicQueue;

namespace Plugin.App.Models.Config;

public class ElectronicQueueSettings
{
    [JsonProperty("banners")]
    public ElectronicQueueBanners Banners { get; set; } = new();

    [JsonProperty("visual")]
    public ElectronicQueueVisual Visual { get; set; } = new();

    [JsonProperty("loyalty")]
    public ElectronicQueueLoyaltySettings Loyalty { get; set; } = new();

    /// <summary>Ключ — каноничное имя внешнего канала из настроек (<c>ExternalSourceName</c>).</summary>
    [JsonProperty("orderSources")]
    public Dictionary<string, OrderSourceItem> OrderSources { get; set; } = new();

    [JsonProperty("orderCard")]
    public ElectronicQueueOrderCard OrderCard { get; set; } = new();
}

public class ElectronicQueueLoyaltySettings
{
    [JsonProperty("font")]
    public AppFont Font { get; set; }

    [JsonProperty("joinQr")]
    public LoyaltyJoinQr JoinQr { get; set; } = new();

    /// <summary>Ключ — имя карточной группы или рангового уровня, отображаемое в касса-сегменте.</summary>
    [JsonProperty("tags")]
    public Dictionary<string, LoyaltyTagSettingsItem> Tags { get; set; } = new();
}

public class LoyaltyTagSettingsItem : LoyaltyTagItem
{
    /// <summary>
    /// Defaults to true, so a tag entry without an "active" key stays enabled.
    /// </summary>
    [JsonProperty("active")]
    public bool Active { get; set; } = true;

    /// <summary>Порядок показа; меньше — выше.</summary>
    [JsonProperty("sortOrder")]
    public int SortOrder { get; set; }
}
