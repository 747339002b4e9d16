/*
 * Defines the JSON sent for an electronic queue display, split into a dynamic part and a static
 * part. ElectronicQueueDynamicContext carries the terminal, component key, generation, version,
 * StaticContextHash and the current queue of in-progress and ready orders.
 * ElectronicQueueStaticContext carries banners, visual styling, loyalty, order sources and card
 * options. QueueOrderItem keeps KitchenOrderId and ClientId out of the JSON, so they exist only in
 * memory. The sealed QueueOrderSummary, SimplifiedKitchenOrder and SimplifiedBaseOrder types have
 * no JSON attributes; they pair kitchen item timings with base order fields such as number, origin
 * and guest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.App.Enums;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Models.ElectronicQueue;

public class ElectronicQueueDynamicContext
{
    [JsonProperty("terminalId")]
    public Guid TerminalId { get; set; }

    [JsonProperty("componentKey")]
    public string ComponentKey { get; set; }

    [JsonProperty("generation")]
    public string Generation { get; set; }

    [JsonProperty("version")]
    public int Version { get; set; }

    /// <summary>
    /// A string field for a hash of the static context; nothing in these types computes or checks
    /// it.
    /// </summary>
    [JsonProperty("staticContextHash")]
    public string StaticContextHash { get; set; }

    [JsonProperty("queue")]
    public ElectronicQueueState Queue { get; set; } = new();
}

public class ElectronicQueueState
{
    [JsonProperty("inProgress")]
    public List<QueueOrderItem> InProgress { get; set; } = new();

    [JsonProperty("ready")]
    public List<QueueOrderItem> Ready { get; set; } = new();

    /// <summary>
    /// Lists in-progress IDs first, then ready ones; a null Ready list adds nothing. Example: two
    /// in-progress items and one ready item give a three-element array. JsonIgnore keeps it out of
    /// the payload.
    /// </summary>
    [JsonIgnore]
    public Guid[] KitchenOrderIds => InProgress?
        .Select(x => x.KitchenOrderId)
        .Concat(Ready?.Select(x => x.KitchenOrderId) ?? [])
        .ToArray();
}

public class QueueOrderItem
{
    /// <summary>
    /// Id and KitchenOrderId are separate values; only Id goes into the JSON.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("number")]
    public string Number { get; set; }

    [JsonProperty("orderSource")]
    public string OrderSource { get; set; }

    [JsonProperty("guestName")]
    public string GuestName { get; set; }

    [JsonProperty("loyaltyTag")]
    public string LoyaltyTag { get; set; }

    /// <summary>
    /// Written with Newtonsoft's default DateTime handling, so the value's Kind decides whether an
    /// offset, a Z or nothing follows the time.
    /// </summary>
    [JsonProperty("statusChangedAt")]
    public DateTime StatusChangedAt { get; set; }

    /// <summary>
    /// Read by ElectronicQueueState.KitchenOrderIds, its only use in these types.
    /// </summary>
    [JsonIgnore]
    public Guid KitchenOrderId { get; set; }

    [JsonIgnore]
    public Guid? ClientId { get; set; }
}

public class ElectronicQueueStaticContext
{
    [JsonProperty("banners")]
    public ElectronicQueueBanners Banners { get; set; } = new();

    [JsonProperty("visual")]
    public ElectronicQueueVisual Visual { get; set; } = new();

    [JsonProperty("loyalty")]
    public ElectronicQueueLoyaltyContext Loyalty { get; set; } = new();

    [JsonProperty("orderSources")]
    public Dictionary<string, OrderSourceItem> OrderSources { get; set; } = new();

    [JsonProperty("orderCard")]
    public ElectronicQueueOrderCard OrderCard { get; set; } = new();
}

public class ElectronicQueueLoyaltyContext
{
    [JsonProperty("joinQr")]
    public LoyaltyJoinQr JoinQr { get; set; } = new();

    [JsonProperty("tags")]
    public Dictionary<string, LoyaltyTagItem> Tags { get; set; } = new();
}

public class ElectronicQueueBanners
{
    /// <summary>
    /// Whole seconds per banner; this type sets no minimum, so zero or negative values pass through
    /// unchanged.
    /// </summary>
    [JsonProperty("rotationIntervalSec")]
    public int RotationIntervalSec { get; set; }

    [JsonProperty("items")]
    public List<BannerItem> Items { get; set; } = new();
}

public class BannerItem
{
    [JsonProperty("url")]
    public string Url { get; set; }

    /// <summary>
    /// Kept as a string, not a DateTime, so this type neither parses nor validates the date format;
    /// ValidTo likewise.
    /// </summary>
    [JsonProperty("validFrom")]
    public string ValidFrom { get; set; }

    [JsonProperty("validTo")]
    public string ValidTo { get; set; }
}

public class ElectronicQueueVisual
{
    [JsonProperty("stubImageUrl")]
    public string StubImageUrl { get; set; }

    /// <summary>
    /// Defaults to an empty AppFont, so font is written as an object with null fields rather than
    /// omitted.
    /// </summary>
    [JsonProperty("font")]
    public AppFont Font { get; set; } = new();

    [JsonProperty("queueBlocks")]
    public ElectronicQueueBlocks QueueBlocks { get; set; } = new();
}

public class AppFont
{
    [JsonProperty("fontFamily")]
    public string FontFamily { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }
}

public class ElectronicQueueBlocks
{
    [JsonProperty("inProgress")]
    public QueueBlockStyle InProgress { get; set; } = new();

    [JsonProperty("ready")]
    public QueueBlockStyle Ready { get; set; } = new();
}

public class QueueBlockStyle
{
    [JsonProperty("header")]
    public QueueBlockHeader Header { get; set; } = new();

    [JsonProperty("background")]
    public QueueBlockBackground Background { get; set; } = new();

    [JsonProperty("content")]
    public QueueBlockContent Content { get; set; } = new();
}

public class QueueBlockHeader
{
    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("iconUrl")]
    public string IconUrl { get; set; }

    [JsonProperty("fontColor")]
    public string FontColor { get; set; }

    [JsonProperty("backgroundColor")]
    public string BackgroundColor { get; set; }
}

public class QueueBlockBackground
{
    /// <summary>
    /// A free string with no enum behind it; Value is paired with Type and carried as given.
    /// </summary>
    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}

public class QueueBlockContent
{
    [JsonProperty("fontColor")]
    public string FontColor { get; set; }

    [JsonProperty("backgroundColor")]
    public string BackgroundColor { get; set; }
}

public class LoyaltyJoinQr
{
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("downloadLabel")]
    public string DownloadLabel { get; set; }

    [JsonProperty("line1")]
    public string Line1 { get; set; }

    [JsonProperty("line2")]
    public string Line2 { get; set; }

    /// <summary>URL, который фронтенд кодирует в QR. Пустая строка ⇒ сгенерированного QR нет.</summary>
    [JsonProperty("qrLink")]
    public string QrLink { get; set; }

    [JsonProperty("backgroundColor")]
    public string BackgroundColor { get; set; }

    [JsonProperty("fontColor")]
    public string FontColor { get; set; }
}

/// <summary>
/// Base for LoyaltyTagSettingsItem; used directly in the static context's tag map.
/// </summary>
public class LoyaltyTagItem
{
    /// <summary>Иконка-сегмент; пустая строка ⇒ фронтенд рисует текстовое название.</summary>
    [JsonProperty("iconUrl")]
    public string IconUrl { get; set; }

    [JsonProperty("borderColor")]
    public string BorderColor { get; set; }
}

public class OrderSourceItem
{
    /// <summary>Аватар-иконка; пустая строка ⇒ фронтенд рисует текстовое описание.</summary>
    [JsonProperty("iconUrl")]
    public string IconUrl { get; set; }
}

public class ElectronicQueueOrderCard
{
    [JsonProperty("showGuestName")]
    public bool ShowGuestName { get; set; }

    [JsonProperty("showOrderSource")]
    public bool ShowOrderSource { get; set; }
}

/// <summary>
/// Упрощённое представление заказа ОП для кухонной очереди.
/// </summary>
public sealed class QueueOrderSummary
{
    /// <summary>
    /// Either part may be null; the class sets no defaults for them.
    /// </summary>
    public SimplifiedKitchenOrder KitchenOrder { get; set; }

    public SimplifiedBaseOrder BaseOrder { get; set; }
}

/// <summary>
/// Упрощённый заказ кухонного модуля.
/// </summary>
public sealed class SimplifiedKitchenOrder
{
    public Guid Id { get; set; }

    /// <summary>
    /// Starts as an empty list, so enumerating Items on a new instance does not throw.
    /// </summary>
    public List<SimplifiedKitchenOrderItem> Items { get; set; } = [];
}

/// <summary>
/// Позиция упрощённого заказа кухонного модуля.
/// </summary>
public sealed class SimplifiedKitchenOrderItem
{
    public bool Deleted { get; set; }

    public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }

    /// <summary>
    /// Four numbered stage start times, each null while unset; together with
    /// EstimatedCookingBeginTime and ProcessingCompleteTime they record item timing.
    /// </summary>
    public DateTime? Processing1BeginTime { get; set; }

    public DateTime? Processing2BeginTime { get; set; }

    public DateTime? Processing3BeginTime { get; set; }

    public DateTime? Processing4BeginTime { get; set; }

    public DateTime? EstimatedCookingBeginTime { get; set; }

    public DateTime? ProcessingCompleteTime { get; set; }
}

/// <summary>
/// Базовые данных по заказу.
/// </summary>
public sealed class SimplifiedBaseOrder
{
    public Guid Id { get; set; }

    public string Number { get; set; }

    /// <summary>
    /// Названию источника/сценария заказа.
    /// </summary>
    public string OriginName { get; set; }

    public DateTime OpenTime { get; set; }

    /// <summary>
    /// Nullable, unlike OpenTime, so an order without a bill time holds null.
    /// </summary>
    public DateTime? BillTime { get; set; }

    public Guid? ClientId { get; set; }

    /// <summary>
    /// GuestName and LoyaltyTag are plain strings matching the like-named fields of QueueOrderItem.
    /// </summary>
    public string GuestName { get; set; }

    public string LoyaltyTag { get; set; }
}
