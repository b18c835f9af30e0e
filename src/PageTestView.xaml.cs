/*
 * Shows the image held in Daten.Me, saves it as a JPEG to the media library, and lets the user
 * crop it with a movable, scalable and rotatable rectangle. changeCrop switches crop mode on and
 * off: it adds the semi-transparent rectangle with its multi-touch behavior and relabels the
 * application bar buttons. Each touch change goes through Processor_Delta to setSize, which
 * restarts a 100 ms DispatcherTimer. After 5 seconds with no change, dt_Tick calls draw, which
 * writes the cut-out region to Daten.Me.Image2. Confirming swaps Image and Image2, so the crop
 * becomes the current image. The timer is created in the Loaded handler, which must run before
 * crop or save is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using MultiTouch.Behaviors.WP7;

using Microsoft.Phone.Tasks;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace WPA_PanoramaImage
{
    public partial class PageTestView : PhoneApplicationPage
    {
        /// <summary>
        /// Inverted at the end of changeCrop; it decides whether the save button saves the image or
        /// confirms a crop.
        /// </summary>
        bool cropEnabled = false;
        Rectangle rect;
        /// <summary>
        /// Target width-to-height ratio of the crop rectangle, used by updateRectangle.
        /// </summary>
        double proportion = 1.0f;
        private ApplicationBarIconButton addedButton;
        MultiTouchBehavior cropBehavior;
        /// <summary>
        /// Time of the last rectangle change; dt_Tick measures its 5-second countdown from here.
        /// </summary>
        DateTime lastChange;
        DispatcherTimer dt;

        public PageTestView()
        {
            InitializeComponent();
            Loaded+=new RoutedEventHandler(PageTestView_Loaded);
        }

        private void goBack(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/PanoramaCreatorPage.xaml", UriKind.Relative));
        }

        private void savePicture(object sender, EventArgs e)
        {
            if(!cropEnabled)
            {
                Focus();
                // Focus moves to the page and away from the file-name box before saving.
                Save(previewImage.Source as WriteableBitmap);
            }
            else {
                // A countdown still running means Image2 does not match the current rectangle yet,
                // so the crop is drawn right away.
                if(dt.IsEnabled)
                {
                    draw();
                }
                // Image2 now holds the previous image, and changeCrop clears it when it leaves
                // crop mode.
                var x = Daten.Me.Image;
                Daten.Me.Image = Daten.Me.Image2;
                Daten.Me.Image2 = x;
                changeCrop();
            }
        }

        private void Save(WriteableBitmap wb){
            if(!Daten.Me.Trial){
                 string File = fileNameTextBox.Text;
                // An empty name lets the user cancel, or continue with the default
                // "PanoramaImage".
                if (fileNameTextBox.Text == "")
                {
                    if (MessageBox.Show("Please enter a filename. Do you want to continue without? (standard: PanoramaImage)", "", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        return;
                    else
                        File = "PanoramaImage";
                }
                File += ".jpg";
                var mediaLibrary = new Microsoft.Xna.Framework.Media.MediaLibrary();
                var stream = new MemoryStream();
                // Encodes at the bitmap's full size with quality 100.
                wb.SaveJpeg(stream, wb.PixelWidth, wb.PixelHeight, 0, 100);
                // SaveJpeg leaves the stream positioned at its end, so it is rewound before
                // SavePicture reads it.
                stream.Position = 0;
                mediaLibrary.SavePicture(File, stream);
                stream.Close();
                MessageBox.Show("Saved as " + File);
            }
            else {
                if(MessageBox.Show("You need to buy the app, that you can save pictures.", "Purchase", MessageBoxButton.OKCancel)==MessageBoxResult.OK)
                {
                    MarketplaceDetailTask task = new MarketplaceDetailTask();
                    task.Show();
                }
            }
        }

        void PageTestView_Loaded(object sender, RoutedEventArgs e)
        {
            PhoneApplicationService phoneAppService = PhoneApplicationService.Current;
            phoneAppService.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            // Ticks every 100 ms only to refresh the countdown text; the 5-second delay itself is
            // counted in dt_Tick.
            dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(100);
            dt.Tick += new EventHandler(dt_Tick);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A box that does not parse falls back to 16 or 10. For example, "abc" by "9" gives a
            // proportion of 16/9, about 1.78.
            double x = 16;
            try
            {
                x = Convert.ToDouble(tbWidth.Text);
            }
            catch { }
            double y = 10;
            try{
            y = Convert.ToDouble(tbHeight.Text);
            }
            catch
            {
            }
            proportion = x / y;
            updateRectangle();
        }

        public ApplicationBarIconButton getButton(string text)
        {
            // Matches a button by a case-insensitive substring of its label and returns null if
            // none matches. The labels change with the mode, so callers look buttons up by their
            // current text.
            return ApplicationBar.Buttons.Cast<ApplicationBarIconButton>()
                .FirstOrDefault(x => x.Text.ToLower().Contains(text.ToLower()));
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            changeCrop();
        }

        private void changeCrop()
        {
            if (cropEnabled)
            {
                // Leaving crop mode throws away any crop that was drawn and not confirmed.
                Daten.Me.Image2 = null;
                stackCrop.Visibility = System.Windows.Visibility.Collapsed;
                rect.Visibility = System.Windows.Visibility.Collapsed;
                previewBorder.Visibility = System.Windows.Visibility.Collapsed;
                if(dt.IsEnabled)
                    dt.Stop();
                resetButtons();
            }
            else
            {
                if(!dt.IsEnabled){
                    lastChange = DateTime.Now;
                    dt.Start();
                }
                previewBorder.Visibility = System.Windows.Visibility.Visible;
                stackCrop.Visibility = System.Windows.Visibility.Visible;
                rect = new Rectangle();
                rect.Opacity = 0.5f;
                rect.Margin = new Thickness(0d, 0d, 0d, 0d);
                rect.Fill = new SolidColorBrush(Colors.White);
                rect.Stroke = new SolidColorBrush(Colors.Black);
                rect.StrokeThickness = 2;
                // The rectangle's top-left corner starts a quarter of the grid's width and height
                // in from its origin.
                rect.SetValue(Canvas.LeftProperty, cropGrid.ActualWidth / 4d);
                rect.SetValue(Canvas.TopProperty, cropGrid.ActualHeight / 4d);
                // The behavior is attached before the rectangle enters the grid, and it replaces
                // cropBehavior, which later code reads.
                addBehavior(rect);
                cropGrid.Children.Add(rect);
                updateRectangle();
                setButtons();
            }
            cropEnabled = !cropEnabled;
        }

        private void setButtons()
        {
            ApplicationBarIconButton save = getButton("save");
            ApplicationBarIconButton crop = getButton("crop");
            // This extra button exists only during crop mode; resetButtons removes it and clears
            // the field.
            addedButton = new ApplicationBarIconButton(new Uri("icons/appbar.refresh.rest.png", UriKind.Relative));
            addedButton.Text = "redraw";
            addedButton.Click += new EventHandler(redrawButton_Click);
            ApplicationBar.Buttons.Add(addedButton);
            save.IconUri = new Uri("icons/appbar.check.rest.png", UriKind.Relative);
            crop.IconUri = new Uri("icons/appbar.cancel.rest.png", UriKind.Relative);
            save.Text = "ok";
            crop.Text = "cancel";
        }

        void redrawButton_Click(object sender, EventArgs e)
        {
            draw();
        }

        private void resetButtons()
        {
            ApplicationBarIconButton save = getButton("ok");
            ApplicationBarIconButton crop = getButton("cancel");
            save.IconUri = new Uri("icons/appbar.save.rest.png", UriKind.Relative);
            crop.IconUri = new Uri("icons/crop.png", UriKind.Relative);
            save.Text = "save it";
            crop.Text = "crop";
            ApplicationBar.Buttons.Remove(addedButton);
            addedButton = null;
        }

        private MultiTouchBehavior addBehavior(DependencyObject obj)
        {
            // Allows dragging on both axes and scaling from 0.01 to 5 times the original size.
            MultiTouchBehavior multiTouchBehavior = new MultiTouchBehavior()
            {
                IsTranslateXEnabled = true,
                IsTranslateYEnabled = true,
                MinimumScale = 0.01,
                MaximumScale = 5.0,
                Enabled = true
            };
            multiTouchBehavior.Delta += new EventHandler(Processor_Delta);

            BehaviorCollection behaviors = Interaction.GetBehaviors(obj);
            behaviors.Add(multiTouchBehavior);
            this.cropBehavior = multiTouchBehavior;
            return multiTouchBehavior;
        }

        void Processor_Delta(object sender, EventArgs e)
        {
            setSize();
        }

        public void setSize()
        {
            // x is image pixels per on-screen unit. For an image 2000 px wide shown 400 wide, x is
            // 5, so a 200×112 rectangle at scale 1.5 reads 1500x840.
            double x = Daten.Me.Image.PixelWidth / previewImage.ActualWidth;
            tbNewSize.Text = (int)(rect.ActualWidth * cropBehavior.Processor.Scale*x) + "x" + (int)(rect.ActualHeight * cropBehavior.Processor.Scale * x);
            // Each change restarts the countdown from the full 5 seconds.
            if(!dt.IsEnabled)
               dt.Start(); 
            lastChange = DateTime.Now;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Stopping the timer keeps a pending redraw from firing after the page is left.
            dt.Stop();
        }

        /// <summary>
        /// Copies the axis-aligned bounding box of the rectangle's corners out of Daten.Me.Image,
        /// rotates it back by the rectangle's angle, and then cuts the rectangle's scaled size from
        /// the centre.
        /// </summary>
        public WriteableBitmap getBitmapFromRect()
        {
           WriteableBitmap wb = Daten.Me.Image;
            double x = wb.PixelWidth / previewImage.ActualWidth;
            Point[] arr=MultiTouchParent.getPoints(cropBehavior);
            // The bounding box covers the rotated rectangle's four corners, scaled from screen
            // units to image pixels.
            int maxx=(int)(Math.Max(arr[0].X, Math.Max(arr[1].X, Math.Max(arr[2].X, arr[3].X)))*x),
                maxy = (int)(Math.Max(arr[0].Y, Math.Max(arr[1].Y, Math.Max(arr[2].Y,arr[3].Y))) * x);
            int minx = (int)(Math.Min(arr[0].X, Math.Min(arr[1].X, Math.Min(arr[2].X, arr[3].X))) * x),
                miny = (int)(Math.Min(arr[0].Y, Math.Min(arr[1].Y, Math.Min(arr[2].Y, arr[3].Y))) * x);
            int w =  (maxx - minx),
                h = (maxy - miny);
            WriteableBitmap newW = new WriteableBitmap(w, h);
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    int k = j + minx, l = i + miny;
                    int n = l * wb.PixelWidth + k;
                    // Positions outside the source image are skipped, so those pixels stay 0.
                    if (l < wb.PixelHeight && l >= 0 && k >= 0 && k < wb.PixelWidth)
                    {
                        int z = wb.Pixels[n];
                        newW.Pixels[i * w + j] = z;
                    }
                }
            }
            //remove empty
            for (int i = 0; i < newW.Pixels.Length; i++)
            {
                // Every pixel still 0 is replaced, which includes any source pixel whose value was
                // 0.
                if (newW.Pixels[i] == 0)
                    newW.Pixels[i] = Daten.BackgroundColor;//depend on app background
            }
            
            // Reuses w and h as the rectangle's own size in image pixels, which for a rotated
            // rectangle is smaller than the bounding box.
            w = (int)(rect.ActualWidth * x * cropBehavior.Processor.Scale);
            h = (int)(rect.ActualHeight * x * cropBehavior.Processor.Scale);

            if (cropBehavior.Processor.RotationDegrees != 0)
                newW = newW.Rotate(-cropBehavior.Processor.RotationDegrees);

            // After rotating back, the rectangle's content sits in the middle of the box. With an
            // upright rectangle, the box and the rectangle match, so a and b are 0.
            double a = (newW.PixelWidth - w) / 2,
                b = (newW.PixelHeight - h) / 2;

            newW = newW.Crop((int)a, (int)b, (int)w, (int)h);

            Daten.Me.Image2 = newW;
            return newW;
        }

        void dt_Tick(object sender, EventArgs e)
        {
            // Remaining time is 5 seconds minus the time since lastChange, rounded to one decimal
            // and never below 0. For example, 3.26 s after a change it shows 1.7.
            double x = Math.Max(0, Math.Round(TimeSpan.FromMilliseconds(5000).TotalSeconds - (DateTime.Now - lastChange).TotalSeconds, 1));
            remainingTime.Text = x + "s until redraw";
            if(x<=0)
                draw();
        }

        public void draw()
        {
            getBitmapFromRect();
            // The timer stays stopped until the next setSize or changeCrop starts it again.
            dt.Stop();
            remainingTime.Text = "0s until redraw";
            lastChange = DateTime.Now;
        }

        private void updateRectangle()
        {
            // rect is null until crop mode is first entered.
            if (rect == null)
                return;
            // A wide ratio fixes the width at half the grid, and a tall ratio fixes the height at
            // half the grid. For a grid 480 wide at 16:9, the rectangle is 240×135.
            if (proportion >= 1)
            {
                rect.Width = (cropGrid.ActualWidth) / 2;
                rect.Height = rect.Width / proportion;
            }
            else
            {
                rect.Height = (cropGrid.ActualHeight) / 2;
                rect.Width = rect.Height * proportion;
            }
        }
    }
}
