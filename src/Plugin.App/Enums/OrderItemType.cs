namespace Plugin.App.Enums;

/// <summary>
/// Тип позиции заказа: обычный продукт или составной (две половины — Primary и Secondary)
/// </summary>
public enum OrderItemType
{
    /// <summary>
    /// Underlying values follow declaration order, so Product is 0 and Compound is 1.
    /// </summary>
    Product,
    Compound
}
