/*
 * Tests two app helpers directly. The first is the Rotate extensions on WriteableBitmap, checked
 * by planting one red pixel and finding where it lands. The second is how myPictureAlbum picks its
 * FirstImage. Pixel indexes are row * width + column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PhoneHost;
using WPA_PanoramaImage;
using Xunit;

public class HelperTests : PhoneTest
{
    [Fact]
    public void RotateShiftsIntoAMarginedCanvasAndTurnsClockwise()
    {
        var bm = new WriteableBitmap(4, 2);
        bm.Pixels[1] = Red; // (1,0)

        // The asserts fit a 5-pixel margin on every side. With a 4x2 canvas and delta (1,0), the
        // output is 4 + 10 by 2 + 10 = 14x12, and (1,0) lands at (1+1+5, 0+0+5) = (7,5).
        var shifted = bm.Rotate(0, 4, 2, 1, 0);
        Assert.Equal(14, shifted.PixelWidth);
        Assert.Equal(12, shifted.PixelHeight);
        Assert.Equal(Red, shifted.Pixels[5 * 14 + 7]);
        // The Point overload gives the same pixels when its first two points span 4 by 2 and its
        // third point is the same delta.
        Assert.Equal(shifted.Pixels, bm.Rotate(0, new Point(10, 20), new Point(14, 22), new Point(1, 0)).Pixels);
        Assert.DoesNotContain(Red, bm.Rotate(0, 4, 2, 9, 0).Pixels); // (1,0) falls right of the canvas

        // A 90 degree turn onto a 2x4 canvas with delta (2,0) yields width 2 + 10 = 12, and the
        // pixel lands at (0+2+5, 1+0+5) = (7,6).
        var turned = bm.Rotate(90, 2, 4, 2, 0);
        Assert.Equal(Red, turned.Pixels[6 * 12 + 7]); // (1,0) goes to (0,1), plus delta and margin

        var square = new WriteableBitmap(5, 5);
        square.Pixels[2 * 5 + 3] = Red; // (3,2)
        var rotated = square.Rotate(90);
        Assert.Equal(5, rotated.PixelWidth);
        Assert.Equal(Red, rotated.Pixels[3 * 5 + 2]); // (2,3)

        var tall = new WriteableBitmap(6, 12);
        tall.Pixels[10 * 6 + 2] = Red; // (2,10)
        // The one-argument form turns a 6x12 bitmap into one 12 pixels wide and keeps the red
        // pixel.
        var lying = tall.Rotate(90);
        Assert.Equal(12, lying.PixelWidth);
        Assert.Contains(Red, lying.Pixels);

        // Refresh and the short wait carry no assert, so they only have to complete without
        // throwing.
        new TextBlock().Refresh();
        Device.Wait(TimeSpan.FromMilliseconds(10));
    }

    [Fact]
    public void AlbumTakesItsFirstPictureOrItsFirstSubAlbums()
    {
        Photo("Holiday/a.jpg", 20, 10, Red);
        Photo("Holiday/b.jpg", 20, 10, Blue);
        Start();

        var album = new myPictureAlbum(Daten.Me.Pictures.First(p => p.Name == "a.jpg").Album);
        Assert.Equal("Holiday", album.Name);
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, album.Pictures.Select(p => p.Name));
        // An album's FirstImage is the same object as its first picture's Img.
        Assert.Same(album.Pictures[0].Img, album.FirstImage);

        var parent = new myPictureAlbum();
        // An album with neither pictures nor sub-albums has a null FirstImage, and after a
        // sub-album is added it takes that album's FirstImage.
        parent.updateFirstImage();
        Assert.Null(parent.FirstImage);
        parent.Albums.Add(album);
        parent.updateFirstImage();
        Assert.Same(album.FirstImage, parent.FirstImage);
    }
}
