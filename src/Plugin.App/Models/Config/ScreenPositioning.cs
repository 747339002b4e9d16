/*
 * Names a target screen; WindowWithoutFront defaults to true when unset.
 */
namespace Plugin.App.Models.Config;

public class ScreenPositioning
{
    public string ScreenName { get; set; }

    public bool WindowWithoutFront { get; set; } = true;
}
