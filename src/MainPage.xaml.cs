/*
 * Start page of the app: its button navigates to the panorama creator page, and its title is
 * visible only in portrait orientations and collapsed otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

//WP7 Silverlight App Panorama Images

namespace WPA_PanoramaImage
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            NavigationService.Navigate(new Uri("/PanoramaCreatorPage.xaml", UriKind.RelativeOrAbsolute));
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, Microsoft.Phone.Controls.OrientationChangedEventArgs e) {
            // Any orientation not matched by these three portrait values counts as landscape and
            // hides the title.
            if (e.Orientation == PageOrientation.Portrait || 
                e.Orientation == PageOrientation.PortraitDown ||
                e.Orientation == PageOrientation.PortraitUp) {
                PageTitle.Visibility = System.Windows.Visibility.Visible;
            } else {
                PageTitle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
