/*
 * Code-behind for the connection view; its constructor only loads the XAML.
 */
namespace Plugin.App.Views;

public partial class GuestScreenConnectionView
{
    public GuestScreenConnectionView()
    {
        InitializeComponent();
    }
}
