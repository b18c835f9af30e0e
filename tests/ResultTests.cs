/*
 * Checks the pages reached from the creator: the blended panorama from result, the slider-scaled
 * one from fastResult, cropping, saving and going back. Shown reads the bitmap in previewImage,
 * and BarTexts reads the application bar labels, which change with the page's mode. Colour checks
 * use Near, which allows a per-channel difference below 40, because the pictures pass through
 * JPEG.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PhoneHost;
using WPA_PanoramaImage;
using Xunit;

public class ResultTests : PhoneTest
{
    static WriteableBitmap Shown
    {
        get { return (WriteableBitmap)Find<Image>("previewImage").Source; }
    }

    static string[] BarTexts
    {
        get { return Device.Page.ApplicationBar.Buttons.Cast<Microsoft.Phone.Shell.ApplicationBarIconButton>().Select(b => b.Text).ToArray(); }
    }

    /// <summary>Red and blue 60x40 photos, the blue one moved right by half its overlay's width.</summary>
    void Arrange()
    {
        Photo("a.jpg", 60, 40, Red);
        Photo("b.jpg", 60, 40, Blue);
        Create(0, 1);
        Device.Touch(Overlays[1], 120, 0, 1, 0);
    }

    void AssertRedLeftBlueRight(WriteableBitmap panorama)
    {
        // Row 20 is the middle of the 40-pixel height. Column 15 lies only in the red photo, and
        // the tenth column from the right lies only in the blue one.
        Assert.True(Near(panorama.Pixels[20 * panorama.PixelWidth + 15], Red));
        Assert.True(Near(panorama.Pixels[20 * panorama.PixelWidth + panorama.PixelWidth - 10], Blue));
    }

    [Fact]
    public void ResultBlendsTheRotatedAndResizedPictures()
    {
        Arrange();
        Device.Tap("result");
        Assert.Contains("This could take some minutes, please be patient.", Device.Log);
        Assert.IsType<PageTestView>(Device.Page);
        var panorama = Shown;
        // 90 = 60 + 30: the blue photo starts 30 pixels right of the red one, so the two overlap
        // in columns 30 to 59.
        Assert.Equal((90, 40), (panorama.PixelWidth, panorama.PixelHeight));
        AssertRedLeftBlueRight(panorama);
        // Column 50 lies in that overlap, so both the red and the blue channel must exceed 40.
        int blend = panorama.Pixels[20 * 90 + 50];
        Assert.True(((blend >> 16) & 255) > 40 && (blend & 255) > 40);
        Assert.Equal(Daten.BackgroundColor, panorama.Pixels[90 + 1]);
        // The background must differ clearly from both photo colours, or uncovered areas could not
        // be told apart from the pictures.
        Assert.False(Near(Daten.BackgroundColor, Red) || Near(Daten.BackgroundColor, Blue));

        Device.Tap("back");
        // Turning the blue overlay by 90 degrees changes the result to 70x60, and row 50, column
        // 10 is then expected to be blue.
        Device.Touch(Overlays[1], 0, 0, 1, 90);
        Device.Tap("result");
        Assert.Equal((70, 60), (Shown.PixelWidth, Shown.PixelHeight));
        Assert.True(Near(Shown.Pixels[50 * 70 + 10], Blue));
    }

    [Fact]
    public void FastResultRendersTheOverlaysAtTheSlidersQuality()
    {
        Arrange();
        Device.Slide("sliderQuality", 0.5);
        Device.Tap("fastResult");
        Assert.Contains("This could take some minutes (depending on your selected quality), please be patient.", Device.Log);
        // At slider 0.5 the 90x40 result is halved to 45x20, while at 1 it keeps its full size.
        Assert.Equal((45, 20), (Shown.PixelWidth, Shown.PixelHeight));

        Device.Tap("back");
        Device.Slide("sliderQuality", 1);
        Device.Tap("fastResult");
        Assert.Equal((90, 40), (Shown.PixelWidth, Shown.PixelHeight));
        AssertRedLeftBlueRight(Shown);
        Device.Tap("back");
        // Rendering must leave the overlays at half opacity once the page returns.
        Assert.All(Overlays, o => Assert.Equal(0.5, o.Opacity));
    }

    [Fact]
    public void CropKeepsOrDropsTheRectangleAtTheRatioTyped()
    {
        Photo("a.jpg", 60, 40, Red);
        Create(0);
        Device.Tap("result");
        var panorama = Shown;
        Device.Tap("crop");
        var rect = Find<Canvas>("cropGrid").Children.OfType<Rectangle>().Single();
        // The crop rectangle starts at a width-to-height ratio of 1.6. Typing 1 and 1 makes it
        // square, and a non-number or an empty box brings back 1.6.
        Assert.Equal(1.6, rect.Width / rect.Height, 6);
        Assert.Equal(new[] { "back", "ok", "cancel", "redraw" }, BarTexts);
        Device.Type("tbWidth", "1");
        Device.Type("tbHeight", "1");
        Assert.Equal(rect.Width, rect.Height);
        Device.Type("tbWidth", "wide");
        Device.Type("tbHeight", "");
        Assert.Equal(1.6, rect.Width / rect.Height, 6);

        // Halving the rectangle reports a 15x9 crop. After the wait the countdown reads 0s, and
        // the crop is rendered into Image2 and the side preview.
        Device.Touch(rect, 0, 0, 0.5, 0);
        Assert.Equal("15x9", Find<TextBlock>("tbNewSize").Text);
        Device.Wait(TimeSpan.FromSeconds(5.3));
        Assert.Equal("0s until redraw", Find<TextBlock>("remainingTime").Text);
        var crop = Daten.Me.Image2;
        Assert.Equal((15, 9), (crop.PixelWidth, crop.PixelHeight));
        Assert.Same(crop, Find<Image>("previewImage_Copy").Source);

        // ok makes the crop the shown result and restores the normal bar. cancel after a redraw
        // keeps the earlier crop, clears Image2 and hides the crop panel.
        Device.Tap("ok");
        Assert.Same(crop, Shown);
        Assert.Equal(new[] { "back", "save it", "crop" }, BarTexts);

        Device.Tap("crop");
        Device.Tap("redraw");
        Assert.NotNull(Daten.Me.Image2);
        Device.Tap("cancel");
        Assert.Same(crop, Shown);
        Assert.Null(Daten.Me.Image2);
        Assert.Equal(Visibility.Collapsed, Find<StackPanel>("stackCrop").Visibility);
        Assert.Equal(new[] { "back", "save it", "crop" }, BarTexts);
    }

    [Fact]
    public void SaveAsksTheTrialToBuyAndSavesTheBoughtAppsJpeg()
    {
        Photo("a.jpg", 60, 40, Red);
        Create(0);
        Device.Tap("result");
        string saved = Path.Combine(Folder, "Saved Pictures");

        // In trial mode, saving only asks the user to buy and opens the store task, so no folder
        // is created.
        Device.Tap("save it");
        Assert.Equal(new[] { "You need to buy the app, that you can save pictures.", "MarketplaceDetailTask" }, Device.Log.Skip(Device.Log.Count - 2));
        Assert.False(Directory.Exists(saved));

        Daten.Me.Trial = false;
        Device.Answers.Enqueue(MessageBoxResult.Cancel);
        // The queued Cancel answers the filename prompt and nothing is written, while the next tap
        // saves under the default PanoramaImage.jpg.
        Device.Tap("save it");
        Assert.StartsWith("Please enter a filename.", Device.Log.Last());
        Assert.False(Directory.Exists(saved));
        Device.Tap("save it");
        Assert.True(File.Exists(Path.Combine(saved, "PanoramaImage.jpg")));

        // A typed name gets .jpg appended, and the file must decode to the shown result's size,
        // with red where the photo lies.
        Device.Type("fileNameTextBox", "pano");
        Device.Tap("save it");
        Assert.Equal("Saved as pano.jpg", Device.Log.Last());
        var jpeg = new BitmapImage();
        jpeg.SetSource(File.OpenRead(Path.Combine(saved, "pano.jpg")));
        Assert.Equal((Shown.PixelWidth, Shown.PixelHeight), (jpeg.PixelWidth, jpeg.PixelHeight));
        Assert.True(Near(new WriteableBitmap(jpeg).Pixels[20 * jpeg.PixelWidth + 30], Red));
    }

    [Fact]
    public void BackReturnsToTheSameOverlays()
    {
        Arrange();
        // The arrays hold controls, so the check compares references: back must bring the same
        // overlay objects with their transforms, not rebuilt ones.
        var overlays = Overlays;
        Device.Tap("result");
        Device.Tap("back");
        Assert.IsType<PanoramaCreatorPage>(Device.Page);
        Assert.Equal(overlays, Overlays);
        Assert.Equal(120, ((System.Windows.Media.CompositeTransform)Overlays[1].RenderTransform).TranslateX);
        Assert.True(Bar("result").IsEnabled);
    }
}
