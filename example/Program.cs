// The start: does the phone's part. The folder given is the phone's picture library; the host creates
// the app, navigates to its start page and prints the screen.
using System;
using PhoneHost;
using WPA_PanoramaImage;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <pictures folder>");
            return;
        }
        Device.PicturesFolder = args[0];
        Device.Start(new App(), "/MainPage.xaml");
        Console.Write(Device.Screen());
    }
}
