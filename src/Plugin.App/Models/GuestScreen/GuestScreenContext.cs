/*
 * Defines the JSON context for a guest-facing screen: terminal, greeting text and images, the
 * currently shown screen, whether an order is open, the order itself, a rounding rule and app
 * settings. Order nests its items, loyalty data and client. Each OrderItem has primary and
 * secondary products and modifiers, and ProductItem can carry its own modifiers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Plugin.App.Enums;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Models.GuestScreen;

public class GuestScreenContext
{
    [JsonProperty("terminalId")]
    public Guid TerminalId { get; set; }
    
    [JsonProperty("greetingText")]
    public string GreetingText { get; set; }
 
    [JsonProperty("greetingLogoImage")]
    public string GreetingLogoImage { get; set; }
    
    [JsonProperty("greetingPromoImages")]
    public List<string> GreetingPromoImages { get; set; }

    [JsonProperty("currentIikoScreen")]
    public string CurrentIikoScreen { get; set; }
    
    [JsonProperty("orderOpened")]
    public bool OrderOpened { get; set; }
    
    [JsonProperty("order")]
    public Order Order { get; set; }

    /// <summary>
    /// Unlike most keys here, rounding_rule and session_expiration_time_minutes use snake case, so
    /// renaming them changes the wire format.
    /// </summary>
    [JsonProperty("rounding_rule")]
    public RoundingRule RoundingRule { get; set; }
    
    [JsonProperty("settings")]
    public ContextAppSettings AppSettings { get; set; }
}

public class ContextAppSettings
{
    /// <summary>
    /// Nullable; with Newtonsoft's default null handling an unset value is written as null, not
    /// dropped.
    /// </summary>
    [JsonProperty("session_expiration_time_minutes")]
    public int? SessionExpirationTimeMinutes { get; set; }
}

public class ModifierItem
{
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Whole units, while ProductItem.Quantity is decimal and can hold fractions such as 0.5.
    /// </summary>
    [JsonProperty("quantity")]
    public int Quantity { get; set; }

    [JsonProperty("price")]
    public decimal Price { get; set; }

    [JsonProperty("cost")]
    public decimal Cost { get; set; }
}

public class Order
{
    [JsonProperty("orderItems")]
    public List<OrderItem> OrderItems { get; set; }

    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("number")]
    public string Number { get; set; }

    [JsonProperty("resultSum")]
    public decimal ResultSum { get; set; }
    
    /// <summary>
    /// StringEnumConverter writes the status by member name instead of its number; ItemType on
    /// OrderItem has no converter and is written as a number.
    /// </summary>
    [JsonProperty("status")]
    [JsonConverter(typeof(StringEnumConverter))]
    public OrderStatus Status { get; set; }

    [JsonProperty("loyaltyEnabled")]
    public bool LoyaltyEnabled { get; set; }

    [JsonProperty("loyalty")]
    public LoyaltyData Loyalty { get; set; }

    [JsonProperty("client")]
    public Client Client { get; set; }
    
    [JsonProperty("discountAmount")]
    public decimal DiscountAmount { get; set; }
}

public class OrderItem
{
    [JsonProperty("itemType")]
    public OrderItemType ItemType { get; set; }

    [JsonProperty("primary")]
    public ProductItem Primary { get; set; }

    [JsonProperty("secondary")]
    public ProductItem Secondary { get; set; }

    [JsonProperty("modifiers")]
    public List<ModifierItem> Modifiers { get; set; }
}

public class ProductItem
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("quantity")]
    public decimal Quantity { get; set; }

    [JsonProperty("price")]
    public decimal Price { get; set; }

    [JsonProperty("cost")]
    public decimal Cost { get; set; }

    [JsonProperty("modifiers")]
    public List<ModifierItem> Modifiers { get; set; }
}
