/*
 * Checks the start page against a picture folder: which files become list entries, how they are
 * ordered and shown, and how the title reacts to rotation.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using PhoneHost;
using WPA_PanoramaImage;
using Xunit;

public class MainPageTests : PhoneTest
{
    [Fact]
    public void StartListsTheLibrarysPicturesAndSkipsABrokenOne()
    {
        Photo("b.jpg", 40, 30, Red);
        Photo("Album/a.jpg", 30, 40, Blue);
        // This .jpg holds text, so reading its size in the media stub throws, yet the start must
        // succeed without it.
        File.WriteAllText(Path.Combine(Folder, "broken.jpg"), "no image");
        Start();

        Assert.IsType<MainPage>(Device.Page);
        // The stub sorts by full path with ordinal comparison, so Album/a.jpg comes before b.jpg
        // because 'A' (65) sorts before 'b' (98).
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, Daten.Me.Pictures.Select(p => p.Name));
        Assert.True(Daten.Me.Trial);
        Assert.Equal(2, VisualTreeHelper.GetChildrenCount(Find<ListBox>("listPictures")));
        string screen = Device.Screen();
        Assert.Contains("TextBlock PageTitle: panorama image", screen);
        Assert.Contains("CheckBox: [ ]", screen);
        Assert.Contains("TextBlock: b.jpg", screen);
        // 30x40 is the size of Album/a.jpg.
        Assert.Contains("image 30x40", screen);
    }

    [Fact]
    public void AnEmptyLibraryGivesAnEmptyList()
    {
        Start();
        Assert.Equal(0, VisualTreeHelper.GetChildrenCount(Find<ListBox>("listPictures")));
        Assert.Contains("(create panorama)", Device.Screen());
    }

    [Fact]
    public void LandscapeHidesTheTitleAndPortraitShowsIt()
    {
        Start();
        Device.Rotate(PageOrientation.LandscapeLeft);
        Assert.Equal(Visibility.Collapsed, Find<TextBlock>("PageTitle").Visibility);
        Device.Rotate(PageOrientation.PortraitUp);
        Assert.Equal(Visibility.Visible, Find<TextBlock>("PageTitle").Visibility);
    }
}
