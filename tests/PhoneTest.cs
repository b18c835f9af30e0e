using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using PhoneHost;
using WPA_PanoramaImage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test gets its own picture library folder and a freshly started app.</summary>
public abstract class PhoneTest : IDisposable
{
    protected const int Red = unchecked((int)0xFFFF0000), Blue = unchecked((int)0xFF0000FF);
    protected readonly string Folder = Directory.CreateTempSubdirectory("pano").FullName;

    /// <summary>A one-colour JPEG in the library folder.</summary>
    protected string Photo(string name, int width, int height, int argb)
    {
        string path = Path.Combine(Folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var bitmap = new WriteableBitmap(width, height);
        Array.Fill(bitmap.Pixels, argb);
        using (var file = File.Create(path)) bitmap.SaveJpeg(file, width, height, 0, 100);
        return path;
    }

    protected void Start()
    {
        // The creator page keeps its pictures in a static list, which on the phone lives as long as the
        // app's process; every test here starts the app anew in the same process.
        ((IList)typeof(PanoramaCreatorPage).GetField("openPictures", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Device.PicturesFolder = Folder;
        Device.CameraPhoto = null;
        Device.Answers.Clear();
        Device.Start(new App(), "/MainPage.xaml");
    }

    /// <summary>Starts, checks the pictures at these list positions and opens the creator page.</summary>
    protected void Create(params int[] items)
    {
        Start();
        foreach (int i in items) Device.Tap("listPictures", i);
        Device.Tap("createButton");
    }

    protected static T Find<T>(string name)
    {
        return (T)Device.Page.FindName(name);
    }

    protected static ContentControl[] Overlays
    {
        get { return Find<Canvas>("mainGrid").Children.Cast<ContentControl>().ToArray(); }
    }

    protected static ApplicationBarIconButton Bar(string text)
    {
        return Device.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == text);
    }

    protected static bool Near(int argb, int expected)
    {
        return Enumerable.Range(0, 3).All(i => Math.Abs(((argb >> (8 * i)) & 255) - ((expected >> (8 * i)) & 255)) < 40);
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
