/*
 * Defines the two cards shown in loyalty data: Recomendation, which holds weight and weight type
 * as strings, and Promotion. Promotion.Tags starts as an empty list, whereas Recomendation.Tags is
 * null until set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Plugin.App.Models.GuestScreen;

public class Recomendation
{
    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("tags")]
    public List<string> Tags { get; set; }
    
    [JsonProperty("imageUrl")]
    public string ImageUrl { get; set; }
    
    [JsonProperty("price")]
    public decimal Price { get; set; }
    
    /// <summary>
    /// Weight is a string, so no numeric unit conversion happens here.
    /// </summary>
    [JsonProperty("weight")]
    public string Weight { get; set; }
    
    [JsonProperty("weightType")]
    public string WeightType { get; set; }
}

public class Promotion
{
    [JsonProperty("name")]
    public string Name { get; set; }
    
    [JsonProperty("imageUrl")]
    public string ImageUrl { get; set; }
    
    [JsonProperty("price")]
    public decimal Price { get; set; }

    [JsonProperty("tags")]
    public List<string> Tags { get; set; } = new();
}
