namespace Plugin.App.Enums;

/// <summary>
/// Правило округления сумм на гостевом экране
/// </summary>
public enum RoundingRule
{
    /// <summary>
    /// Underlying values follow declaration order: None 0, Up 1, Down 2, Nearest 3.
    /// </summary>
    None,
    Up,
    Down,
    Nearest
}
