/*
 * Drives the creator page through the simulated phone in Device. Each test starts the app with its
 * own picture folder through the base class helpers, then taps named controls and application bar
 * buttons and feeds in touches, slider moves and waits. It then checks the overlays on the
 * mainGrid canvas, their CompositeTransform values and the bar button states. Overlays are read
 * back by position, so each index refers to the order in which the pictures were added.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using PhoneHost;
using WPA_PanoramaImage;
using Xunit;

public class CreatorTests : PhoneTest
{
    /// <summary>
    /// The cast throws if an overlay's render transform is not a CompositeTransform, so a change
    /// there fails the test at once.
    /// </summary>
    static CompositeTransform Transform(int overlay)
    {
        return (CompositeTransform)Overlays[overlay].RenderTransform;
    }

    static myPicture Picture(int overlay)
    {
        return (myPicture)Overlays[overlay].Content;
    }

    [Fact]
    public void CheckedPicturesBecomeOverlaysOnceAndMoreCanBeAdded()
    {
        Photo("a.jpg", 60, 40, Red);
        Photo("b.jpg", 60, 40, Blue);
        Photo("c.jpg", 60, 40, Red);
        Create();
        // Create with no positions opens the creator page empty, and with nothing to render the
        // result button stays disabled.
        Assert.IsType<PanoramaCreatorPage>(Device.Page);
        Assert.False(Bar("result").IsEnabled);

        // addPicture leads back to the list, where positions 0 and 1 (a.jpg and b.jpg, sorted by
        // path) are checked before createButton returns with them as overlays.
        Device.Tap("addPicture");
        Device.Tap("listPictures", 0);
        Device.Tap("listPictures", 1);
        Device.Tap("createButton");
        Assert.Equal(2, Overlays.Length);
        // Every overlay is expected at half opacity, and the image inside the first one keeps the
        // photo's full 60-pixel width.
        Assert.All(Overlays, o => Assert.Equal(0.5, o.Opacity));
        var image = (BitmapSource)((Image)VisualTreeHelper.GetChild(Overlays[0], 0)).Source;
        Assert.Equal(60, image.PixelWidth);
        // Checked marks are cleared on the way back, so the next visit to the list starts with no
        // selection.
        Assert.All(Daten.Me.Pictures, p => Assert.False(p.Selected));
        Assert.True(Bar("result").IsEnabled);

        Device.Tap("addPicture");
        Assert.IsType<MainPage>(Device.Page);
        Device.Tap("listPictures", 2);
        Device.Tap("createButton");
        // Pictures added on a later visit go after the earlier overlays, giving a, b and c in that
        // order.
        Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, Enumerable.Range(0, 3).Select(i => Picture(i).Name));

        // Adding a.jpg again is refused with a logged message and leaves the count at 3.
        Device.Tap("addPicture");
        Device.Tap("listPictures", 0);
        Device.Tap("createButton");
        Assert.Equal("You can't add the same photo twice at this moment.", Device.Log.Last());
        Assert.Equal(3, Overlays.Length);
    }

    [Fact]
    public void TheCameraAddsItsPhotoAndACancelAddsNothing()
    {
        // Without a CameraPhoto set, taking a photo counts as cancelled and adds nothing.
        Create();
        Device.Tap("takeFoto");
        Assert.Empty(Overlays);

        Device.CameraPhoto = Photo("camera.jpg", 80, 60, Blue);
        Device.Tap("takeFoto");
        Assert.Single(Overlays);
        // A camera picture is marked as not from the library, and its width of 80 matches the
        // 80x60 photo written above.
        Assert.False(Picture(0).LoadedFromLibrary);
        Assert.Equal(80, Picture(0).Width);
        Assert.True(Bar("result").IsEnabled);

        Device.CameraPhoto = Path.Combine(Folder, "missing.jpg"); // the camera fails
        Device.Tap("takeFoto");
        Assert.Single(Overlays);
    }

    [Fact]
    public void GesturesAndTheMoveAndZoomButtonsArrangeThePictures()
    {
        Photo("a.jpg", 60, 40, Red);
        Photo("b.jpg", 60, 40, Blue);
        Create(0, 1);

        // The asserts read the touch arguments as x shift, y shift, scale and rotation. A
        // requested scale of 100 comes back as 5 and one of 0.0001 as 0.01, so the scale is held
        // between 0.01 and 5.
        Device.Touch(Overlays[0], 10, 20, 100, 30);
        Assert.Equal((10.0, 20.0, 5.0, 30.0), (Transform(0).TranslateX, Transform(0).TranslateY, Transform(0).ScaleX, Transform(0).Rotation));
        Assert.Equal("35x32", Find<TextBlock>("tbSize").Text);
        Device.Touch(Overlays[0], 0, 0, 0.0001, -30);
        Assert.Equal(0.01, Transform(0).ScaleX, 6);

        // Touching the second overlay makes it the last touched one, so lock applies to it and not
        // to the first.
        Device.Touch(Overlays[1], 0, 0, 1, 0);
        Device.Tap("lock");
        Device.Tap("move4");
        Device.Tap("move4"); // pressed again while the pictures still move
        // After 400 ms the first overlay has moved right by at least 8 from its x of 10, in whole
        // steps of 4, while y stays at 20. The double press must not break this.
        Device.Wait(TimeSpan.FromMilliseconds(400));
        Assert.True(Transform(0).TranslateX >= 10 + 8 && (Transform(0).TranslateX - 10) % 4 == 0);
        Assert.Equal(20, Transform(0).TranslateY);
        Assert.True(Picture(0).Behavior.Enabled);
        Assert.False(Picture(1).Behavior.Enabled);

        Device.Tap("move1");
        Device.Wait(TimeSpan.FromMilliseconds(400));
        Assert.True(Transform(0).TranslateY < 20);

        double scale = Transform(1).ScaleX;
        Device.Tap("move3"); // zoom pressed while a move runs, then again
        Device.Tap("zoom1");
        Device.Tap("zoom1");
        Device.Wait(TimeSpan.FromMilliseconds(400));
        // After two zoom1 presses the second overlay must be larger than 1.02 squared (about
        // 1.0404) times its sampled scale. zoom2 then has to bring it below 1.3 times that scale.
        Assert.True(Transform(1).ScaleX > scale * 1.02 * 1.02);
        Device.Tap("zoom2");
        Device.Wait(TimeSpan.FromMilliseconds(400));
        Assert.True(Transform(1).ScaleX < scale * 1.3);
        Assert.False(Picture(1).Behavior.Enabled);
        Assert.True(Picture(0).Behavior.Enabled);
    }

    [Fact]
    public void TheLastTouchedPictureLocksAndUnlocks()
    {
        Photo("a.jpg", 60, 40, Red);
        Create(0);
        // With no picture touched yet, neither lock nor remove is enabled.
        Assert.False(Bar("lock").IsEnabled);
        Assert.False(Bar("remove").IsEnabled);

        Device.Touch(Overlays[0], 0, 0, 1, 0);
        Device.Tap("lock");
        // Locking swaps the button to read unlock with the open-lock icon, and a touch with a
        // shift of 50 then leaves TranslateX at 0.
        Assert.Equal("icons/locksmallopen.png", Bar("unlock").IconUri.OriginalString);
        Device.Touch(Overlays[0], 50, 0, 1, 0);
        Assert.Equal(0, Transform(0).TranslateX);

        // Unlocking swaps the button back, and the same touch now moves the picture by 50.
        Device.Tap("unlock");
        Assert.Equal("icons/locksmall.png", Bar("lock").IconUri.OriginalString);
        Device.Touch(Overlays[0], 50, 0, 1, 0);
        Assert.Equal(50, Transform(0).TranslateX);
    }

    [Fact]
    public void RemoveOffersToSaveACameraPhotoFirst()
    {
        Photo("a.jpg", 60, 40, Red);
        Create(0);
        Device.CameraPhoto = Photo("camera.jpg", 80, 60, Blue);
        Device.Tap("takeFoto");

        // The camera photo is the second overlay, and touching it makes it the one that remove
        // acts on.
        Device.Touch(Overlays[1], 0, 0, 1, 0);
        Device.Tap("remove");
        Assert.Equal("This photo wasn't loaded from the library, do you want to save it now?", Device.Log.Last());
        // Besides the logged prompt, the camera file must appear unchanged, byte for byte, as
        // Saved Pictures/Photo.jpg, and only a.jpg must remain.
        Assert.Equal(File.ReadAllBytes(Device.CameraPhoto), File.ReadAllBytes(Path.Combine(Folder, "Saved Pictures", "Photo.jpg")));
        Assert.Equal("a.jpg", Picture(0).Name);
        // After a removal no picture is the current one, so remove is disabled again.
        Assert.False(Bar("remove").IsEnabled);

        Device.Touch(Overlays[0], 0, 0, 1, 0);
        Device.Tap("remove");
        // Removing the last overlay empties the canvas and disables result.
        Assert.Empty(Overlays);
        Assert.False(Bar("result").IsEnabled);
    }

    [Fact]
    public void TheQualitySliderGivesTheOutputSizeAndKeepsTheLocks()
    {
        Photo("a.jpg", 60, 40, Red);
        Photo("b.jpg", 60, 40, Blue);
        Create(0, 1);
        Assert.Equal(0.5, Find<Slider>("sliderQuality").Value);
        Device.Touch(Overlays[0], 0, 0, 1, 0);
        Device.Tap("lock");

        Device.Slide("sliderQuality", 0.4);
        // The sizes equal the 60x40 photos times the slider value: 60 * 0.4 = 24 and 40 * 0.4 =
        // 16, while 0.8 gives 48x32.
        Assert.Equal("24x16", Find<TextBlock>("tbSize").Text);
        Device.Slide("sliderQuality", 0.8);
        Assert.Equal("48x32", Find<TextBlock>("tbSize").Text);
        Assert.Equal(0.8, Daten.Me.QualityValue);
        // Moving the slider must not reset the lock set earlier on the first overlay.
        Assert.False(Picture(0).Behavior.Enabled);
        Assert.True(Picture(1).Behavior.Enabled);
    }

    [Fact]
    public void TheMenuClosesAndOpensAndGrid1FollowsTheOrientation()
    {
        Create();
        // menuToggle flips the menu panel between collapsed and visible.
        Device.Tap("menuToggle");
        Assert.Equal(Visibility.Collapsed, Find<StackPanel>("menu").Visibility);
        Device.Tap("menuToggle");
        Assert.Equal(Visibility.Visible, Find<StackPanel>("menu").Visibility);

        Device.Rotate(PageOrientation.LandscapeRight);
        Assert.Equal(408.0, Find<Grid>("grid1").GetValue(Canvas.TopProperty));
        Device.Rotate(PageOrientation.Portrait);
        Assert.Equal(656.0, Find<Grid>("grid1").GetValue(Canvas.TopProperty));
    }

    [Fact]
    public void ATapOnAMenuPanelClicksItsEnabledButton()
    {
        Create();
        // panelTakeFoto clicks takeFoto only while that button is enabled, so CameraCaptureTask is
        // logged once for the two taps.
        Device.Tap("panelTakeFoto");
        Find<Button>("takeFoto").IsEnabled = false;
        Device.Tap("panelTakeFoto");
        Assert.Single(Device.Log, "CameraCaptureTask");

        // In the same way, a disabled addPicture keeps the creator page, and an enabled one
        // navigates to MainPage.
        Find<Button>("addPicture").IsEnabled = false;
        Device.Tap("panelAddPicture");
        Assert.IsType<PanoramaCreatorPage>(Device.Page);

        Find<Button>("addPicture").IsEnabled = true;
        Device.Tap("panelAddPicture");
        Assert.IsType<MainPage>(Device.Page);
    }
}
