/*
 * Plain holder for one screen's device name, primary flag, and resolution, position and location
 * as text.
 */
namespace Plugin.App.Models.Tasks;

public class ScreenInfo
{
    public string DeviceName { get; set; }
    public bool Primary { get; set; }
    public string Resolution { get; set; }
    public string Position { get; set; }
    public string Location { get; set; }
}
