/*
 * Binding converter that turns a Stream holding encoded image data into a BitmapImage for display.
 * Any value that is not a Stream, including null, becomes an empty BitmapImage. Conversion works
 * one way only: ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Media;

namespace WPA_PanoramaImage
{
    public class ValueConverterStreamImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Stream texture = value as Stream;

            if (texture != null)
            {
                BitmapImage img = new BitmapImage();
                // SetSource reads from the stream's current position, so the stream is rewound to
                // decode it again.
                texture.Position = 0;
                img.SetSource(texture);

                return img;
            }

            // An empty image rather than null leaves the bound target showing nothing while no
            // stream is available.
            return new BitmapImage();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
