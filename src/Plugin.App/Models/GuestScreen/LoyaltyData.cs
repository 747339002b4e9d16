/*
 * Carries the loyalty block of a guest-screen order: recommendations, promotions, texts for
 * anonymous and identified guests, client point balances, bonus spend and earn figures, feature
 * switches and applied promotion names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

public class LoyaltyData
{
    [JsonProperty("recommendations")]
    public List<Recomendation> Recomendations { get; set; }
    
    [JsonProperty("promotions")]
    public List<Promotion> Promotions { get; set; }
    
    [JsonProperty("anonymousGreetingText")]
    public string AnonymousGreetingText { get; set; }

    [JsonProperty("anonymousLoyaltyText")]
    public string AnonymousLoyaltyText { get; set; }

    [JsonProperty("anonymousQrData")]
    public string AnonymousQrData { get; set; }

    [JsonProperty("clientGreetingMessage")]
    public string ClientGreetingMessage { get; set; }

    /// <summary>
    /// Point balances are int, while amounts spent are decimal; the earned count at
    /// orderPointsEarned is int too.
    /// </summary>
    [JsonProperty("clientPointsTotal")]
    public int ClientPointsTotal { get; set; }

    [JsonProperty("clientPointsAvailable")]
    public int ClientPointsAvailable { get; set; }

    /// <summary>
    /// Added to IikoCardBonusPayment to form orderPointsSpent. The card bonus part is JsonIgnore,
    /// so the JSON shows only this part and the total. Example: 150 here and 50 card bonus give
    /// orderPointsSpent 200. The total has no setter, so reading the JSON back does not restore it.
    /// </summary>
    [JsonProperty("externalLoyaltyBonusSpent")]
    public decimal ExternalLoyaltyBonusSpent { get; set; }

    /// <summary>Списано иико-бонусов по карточной схеме (IikoBonus), ₽.</summary>
    [JsonIgnore]
    public decimal IikoCardBonusPayment { get; set; }

    /// <summary>Всего списано со счёта клиента (внешняя лояльность + карточный бонус iiko).</summary>
    [JsonProperty("orderPointsSpent")]
    public decimal OrderPointsSpent => ExternalLoyaltyBonusSpent + IikoCardBonusPayment;
    
    [JsonProperty("orderPointsEarned")]
    public int OrderPointsEarned { get; set; }

    [JsonProperty("promotionsApplied")]
    public int PromotionsApplied { get; set; }

    [JsonProperty("loyaltyEnabled")]
    public bool LoyaltyEnabled { get; set; }

    [JsonProperty("bonusSpendEnabled")]
    public bool BonusSpendEnabled { get; set; }

    [JsonProperty("bonusEarnEnabled")]
    public bool BonusEarnEnabled { get; set; }

    [JsonProperty("promotionsAppliedNames")]
    public List<string> PromotionsAppliedNames { get; set; }
    
    [JsonProperty("exceptedDiscount")]
    public decimal ExceptedDiscount { get; set; }

    /// <summary>
    /// A list of product Guids; null when unset, as no default is assigned.
    /// </summary>
    [JsonProperty("ignoredProductsIds")]
    public List<Guid> IgnoredProductsIds { get; set; }
}

public class Client
{
    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("surname")]
    public string Surname { get; set; }
    
    [JsonProperty("phoneNumber")]
    public string PhoneNumber { get; set; }
    
    [JsonProperty("cardNumber")]
    public string CardNumber { get; set; }
}
