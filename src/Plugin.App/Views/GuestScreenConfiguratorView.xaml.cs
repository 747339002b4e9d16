/*
 * Code-behind for the configurator view; its constructor only loads the XAML.
 */
namespace Plugin.App.Views;

public partial class GuestScreenConfiguratorView
{
    public GuestScreenConfiguratorView()
    {
        InitializeComponent();
    }
}
