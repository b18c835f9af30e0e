/*
 * Lets the user lay several photos over each other by touch and then merge them into one bitmap.
 * Pictures marked Selected in Daten.Me.Pictures or taken with the camera become semi-transparent
 * ContentControls, each with a MultiTouchBehavior, and are kept in the static openPictures list.
 * Held direction and zoom buttons drive DispatcherTimers that shift or scale the transforms of all
 * open pictures together, and the application bar locks or removes the last touched picture.
 * Saving renders each picture to a WriteableBitmap and calls WriteTo to merge them onto a canvas
 * sized by the union of their bounds. The result goes to Daten.Me.Image before navigating to
 * PageTestView, and the quality slider times the smallest picture Factor sets the output size
 * shown in tbSize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;

using Microsoft.Phone.Shell;

using MultiTouch.Behaviors.WP7; 
using System.Windows.Interactivity;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using System.Windows.Input;

namespace WPA_PanoramaImage
{
    public partial class PanoramaCreatorPage : PhoneApplicationPage
    {
        #region Properties

        /// <summary>
        /// Static, so the open pictures outlive a page instance; the Loaded handler moves their
        /// controls into the new instance's mainGrid.
        /// </summary>
        private static List<myPicture> openPictures=new List<myPicture>();
        /// <summary>
        /// Opacity of each picture while arranging, so overlapping areas show through each other;
        /// saveCreatedImageFast raises it to 1 only while rendering a picture.
        /// </summary>
        private double opacity = 0.5;
        /// <summary>
        /// Tells menuOpen which of the two storyboards to run on the next toggle.
        /// </summary>
        private bool IsMenuOpen = true;
		// the last clicked or used control (image)
		private MultiTouchBehavior lastTouch;
        /// <summary>
        /// Direction button currently held; dt_Tick polls its IsPressed to decide whether to keep
        /// moving.
        /// </summary>
        private Button clickedButton;
        /// <summary>
        /// Timer for direction moves, created on the first press and reused after that.
        /// </summary>
        private DispatcherTimer dt;
        /// <summary>
        /// Time of the last direction press; ticks keep moving for at least 200 ms after it, so a
        /// quick tap still moves the pictures.
        /// </summary>
        private DateTime translateStarted;
        /// <summary>
        /// Output scale, set by setQuality to the smallest picture Factor times the slider value
        /// and read by saveCreatedImageFast; it is 2 until setQuality first runs.
        /// </summary>
        private double factor = 2;
        /// <summary>
        /// Timer for zoom steps, created on the first zoom press and reused.
        /// </summary>
        private DispatcherTimer zooming;
        private Button zoomingButton;
        /// <summary>
        /// Time of the last zoom press, giving zoom the same 200 ms minimum run as moves.
        /// </summary>
        private DateTime zoomStarted;	
        /// <summary>
        /// Digit at the end of the pressed direction button's name (1 to 4), or -1 while no move
        /// runs; together with zoomingNumber it decides when EnabledOld may be overwritten.
        /// </summary>
        private int clickedNumber=-1;
        /// <summary>
        /// Digit at the end of the pressed zoom button's name (1 in, 2 out), or -1 while no zoom
        /// runs.
        /// </summary>
        private int zoomingNumber=-1;
        /// <summary>
        /// Cleared while an image is generated, so setQuality, which Delta events also call, does
        /// not recompute points while pictures are reset.
        /// </summary>
        private bool updateQuality = true;



        #endregion
        
       
        
	
        #region init
        public PanoramaCreatorPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PanoramaCreatorPage_Loaded);
 

            
            this.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(PanoramaCreatorPage_OrientationChanged);
            
            

            //register the event handler
         	MultiTouchParentHandler.LastUsedChanged += new MultiTouchParentHandler.ChangedEventHandler(MultiTouchParentHandler_LastUsedChanged);


            // OrientationChanged only reports later changes, so the starting orientation has to be
            // applied here.
            if (Orientation == PageOrientation.Portrait || 
                Orientation == PageOrientation.PortraitDown || 
                Orientation == PageOrientation.PortraitUp)
            {
                setPortrait();
            }

        }

        /// <summary>
        /// Portrait places grid1 at top 656, where landscape uses 408.
        /// </summary>
        public void setPortrait()
        {
            this.grid1.SetValue(Canvas.LeftProperty, 0.0);
            this.grid1.SetValue(Canvas.TopProperty, 656.0);
        }

        private void PanoramaCreatorPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation == PageOrientation.Portrait ||
                e.Orientation == PageOrientation.PortraitDown ||
                e.Orientation == PageOrientation.PortraitUp)
            {
                setPortrait();
            }
            else
            {
                //Landscape:
                this.grid1.SetValue(Canvas.LeftProperty, 0.0);
                this.grid1.SetValue(Canvas.TopProperty, 408.0);
                // Only landscape clears grid1's render transform; portrait leaves it as it is.
                this.grid1.RenderTransform = null;
            }
        }

        private void PanoramaCreatorPage_Loaded(object sender, RoutedEventArgs e)
        {

            // Pictures that stayed open from an earlier visit still sit in the old page's Canvas;
            // each control is detached first because it can have only one parent, and the cast
            // requires that parent to be a Canvas.
            foreach (myPicture p in openPictures)
            {
                ((Canvas)p.Control.Parent).Children.Remove(p.Control);
                mainGrid.Children.Add(p.Control);
            }

            foreach (myPicture p in Daten.Me.Pictures)
            {
                if (p.Selected)
                {
                    // Marked as coming from the library, so removePicture does not offer to save
                    // it.
                    p.LoadedFromLibrary = true;
                    Add(p);
                    // Clearing Selected keeps the next Loaded from adding it again, which would
                    // show Add's duplicate message.
                    p.Selected = false;
                }
            }

            // Kamera Funktion
            _cameraCaptureTask = new Microsoft.Phone.Tasks.CameraCaptureTask();
            // A new task and handler are made on every load of the page.
            _cameraCaptureTask.Completed += new EventHandler<Microsoft.Phone.Tasks.PhotoResult>(_cameraCaptureTask_Completed);
            // Enables the result button when pictures are open and sets lock and remove for the
            // current lastTouch.
            updatedMenuResult();
            updateMenu();
        }

        private CameraCaptureTask _cameraCaptureTask;

        void _cameraCaptureTask_Completed(object sender, Microsoft.Phone.Tasks.PhotoResult e)
        {
            if (e.TaskResult != TaskResult.OK)
            {
                // User dismissed the camera UI, or the camera failed.
                // Just rest back and wait until the user chooses what to do next.
                return;
            }

            // From http://create.msdn.com/en-us/education/wiki/begin_unlock_22_using_the_built-in_camera_applications
            BitmapImage photoImage = new BitmapImage();
            // Decoding here only gives the pixel size; the same stream is stored as both Img and
            // ImgLittle, and later readers rewind Position to 0 before using it.
            photoImage.SetSource(e.ChosenPhoto);

           
            myPicture mp = new myPicture();
            // Not from the library, so removing it will ask whether to save it first.
            mp.LoadedFromLibrary = false;
            mp.ImgLittle =e.ChosenPhoto;
            mp.Img = e.ChosenPhoto; 
            mp.Name = "";
            mp.Width = photoImage.PixelWidth;
            mp.Height = photoImage.PixelHeight; 

            Add(mp);

            // At least one picture is now open, so the result button is enabled.
            updatedMenuResult();
        }

        private void takeFoto_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // An InvalidOperationException from Show is swallowed, so the tap then does
                // nothing.
                _cameraCaptureTask.Show();
            }
            catch (System.InvalidOperationException)
            {
                
            }
        }



        void MultiTouchParentHandler_LastUsedChanged(object sender, EventArgs e)
        {
            // The sender of the static LastUsedChanged event becomes the current picture; a sender
            // that is not a MultiTouchBehavior gives null, which disables lock and remove.
            lastTouch = sender as MultiTouchBehavior;
            updateMenu();
        }

        #endregion
        #region methods
	
	
        public void updatedMenuResult()
        {
            // The result button is found by text containing "result"; without such a button
            // nothing changes, otherwise it is enabled only while openPictures is not empty.
            var saveBarButton = base.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>()
                .FirstOrDefault(x => x.Text.Contains("result"));
            if (saveBarButton != null)
            {
                if (openPictures.Count > 0)
                {
                    saveBarButton.IsEnabled = true;
                }
                else
                {
                    saveBarButton.IsEnabled = false;
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Refreshes lock and remove when the page is shown again, since lastTouch may have
            // changed.
            updateMenu();
        }

        private void updateMenu()
        {
            // The lock button's text switches between "lock" and "unlock", so both are matched.
            var lockBarButton = base.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>()
                .FirstOrDefault(x => x.Text == "lock" || x.Text == "unlock");

            var removeBarButton = base.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>()
                .FirstOrDefault(x => x.Text == "remove");

            // With no picture chosen, lock and remove are disabled and their icons left alone.
            if (lastTouch == null)
            {
                if (lockBarButton != null) lockBarButton.IsEnabled = false;
                if (removeBarButton != null) removeBarButton.IsEnabled = false;
                return;
            }

            lockBarButton.IsEnabled = true;
            removeBarButton.IsEnabled = true;

            // The label shows the action available: a movable (Enabled) picture shows "lock" with
            // the closed icon, a frozen one "unlock" with the open icon.
            string url = "icons/locksmallopen.png";
            lockBarButton.Text = "unlock";
            if (lastTouch.Enabled)
            {
                url = "icons/locksmall.png";
                lockBarButton.Text = "lock";
            }

            var iconUri = new Uri(url, UriKind.Relative);
            lockBarButton.IconUri = iconUri;
        }

        /// <summary>
        /// Locks or unlocks the last used picture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lockPicture(object sender, EventArgs e)
        {
            if (lastTouch != null)
            {
                // A disabled behavior freezes the picture against touch; updateMenu then flips the
                // label and icon.
                lastTouch.Enabled = !lastTouch.Enabled;
                updateMenu();
            }
        }

        private void removePicture(object sender, EventArgs e)
        {
            if (lastTouch != null)
            {
                // The picture is found through its behavior, which Add stored on it.
                myPicture p = openPictures.FirstOrDefault(x => x.Behavior == lastTouch);
                if (p != null)
                {
                   

                    // Only camera photos are offered for saving, since library pictures already
                    // exist in the library.
                    if (!p.LoadedFromLibrary)
                    {
                            var response = MessageBox.Show("This photo wasn't loaded from the library, do you want to save it now?", "", MessageBoxButton.OKCancel);

                            if (response == MessageBoxResult.OK)
                            {
                                // Save the image to the camera roll or saved picture album.
                                MediaLibrary library = new MediaLibrary();


                                // The stream has been read before, so it is rewound to make
                                // SavePicture read the whole photo; after saving the picture
                                // counts as from the library.
                                p.Img.Position = 0;
                                library.SavePicture("Photo.jpg", p.Img);
                                p.LoadedFromLibrary = true;
                            }
                    }

                    // lastTouch is cleared before updateMenu so lock and remove become disabled.
                    lastTouch = null;
                    mainGrid.Children.Remove(p.Control);
                    openPictures.Remove(p);

                    updatedMenuResult();
                    updateMenu();
                }
            }
        }


        private void Add(myPicture mp)
        {
            // Adding a picture already in openPictures only shows a message.
            if (!openPictures.Contains(mp))
            {
                openPictures.Add(mp);
                ContentControl control = new ContentControl();
                // The control has hit testing turned off; the behavior attached below is what
                // handles its manipulations.
                control.IsHitTestVisible = false;
                control.Content = mp;
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                control.VerticalAlignment = VerticalAlignment.Stretch;
                // The page resource "DatatemplatePictureControl" renders the myPicture set as
                // Content.
                control.ContentTemplate = this.Resources["DatatemplatePictureControl"] as DataTemplate;
                control.Opacity = opacity; // to get a visible "Intersection point"
                // The behavior is stored on the picture so removePicture and the move and zoom
                // timers can reach its transform and processor.
                mp.Behavior = addBehavior(control);
                mp.Control = control;

                mainGrid.Children.Add(control);
            }
            else
            {
                MessageBox.Show("You can't add the same photo twice at this moment.");
            }
        }

        /// <summary>
        /// Takes a picture off the page without the save prompt or a menu refresh.
        /// </summary>
        private void Remove(myPicture mp)
        {
            mainGrid.Children.Remove(mp.Control);
            openPictures.Remove(mp);
        }

        /// <summary>
        /// Lets a picture move on both axes and scale between 0.01 and 5; each Delta updates the
        /// size shown for the output.
        /// </summary>
        private MultiTouchBehavior addBehavior(DependencyObject obj)
        {
            //Create the behavior
            MultiTouchBehavior behavior = new MultiTouchBehavior();
            behavior.IsTranslateXEnabled = true;
            behavior.IsTranslateYEnabled = true;
            behavior.MinimumScale = 0.01;
            behavior.MaximumScale = 5;
            behavior.Delta += new EventHandler(Processor_Delta);
            //attach it
            BehaviorCollection behaviors = Interaction.GetBehaviors(obj);
            
            behaviors.Add(behavior);

            return behavior;
        }

        private void Processor_Delta(object sender, EventArgs e)
        {
            // Each manipulation step changes a picture's bounds, so the output size is worked out
            // again with the current slider value.
            setQuality(sliderQuality.Value);
        }


        private void add_picture_Click(object sender, RoutedEventArgs e)
        {
            // MainPage is where more pictures are chosen; on return, Loaded adds those left marked
            // Selected.
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Decodes each picture's full photo, resizes and rotates it to match its on-screen
        /// placement, then merges all of them. generatePoints and resetTranslate run on each
        /// picture before rendering and resetTranslateBack after it, and the union bounds are read
        /// only after that.
        /// </summary>
        public void generatePicture()
        {
            MessageBox.Show("This could take some minutes, please be patient.");
            updateQuality = false;

            foreach (myPicture mp in openPictures)
            {
                mp.generatePoints();
                mp.resetTranslate();
            }


            // All coordinates share this smallest Factor; with Factors 2.5 and 1.8 it is 1.8, so a
            // bound span of 400 becomes 720 output pixels.
            double minFac = openPictures.Min(x => x.Factor);



            List<WriteableBitmap> wbs = new List<WriteableBitmap>();


            foreach (myPicture mp in openPictures)
            {
                // Width is the control's actual width times its current behavior scale times
                // minFac, and height keeps the photo's aspect ratio: ActualWidth 480, Scale 0.5,
                // minFac 2 gives 480, and a 3264x2448 photo gives 480*2448/3264 = 360.
                double factor = mp.Behavior.Processor.Scale * minFac;

                int widthPicture = (int)(mp.Control.ActualWidth * factor);
                int heightPicture = (int)((double)widthPicture * mp.Height / mp.Width);

                BitmapImage bi = new BitmapImage();
                // The stream may have been read already, so it is rewound before decoding.
                mp.Img.Position = 0;
                bi.SetSource(mp.Img);

                WriteableBitmap allbm = new WriteableBitmap(bi);
                allbm = allbm.Resize(widthPicture, heightPicture, WriteableBitmapExtensions.Interpolation.Bilinear);

                // Rotate receives the picture's rotation, its bounding box size scaled by minFac
                // and the offset of Points[0] from the box's top-left corner, scaled the same way.
                allbm = Extensions.Rotate(allbm, mp.Behavior.Processor.RotationDegrees, (int)((mp.XMax - mp.XMin) * minFac), (int)((mp.YMax - mp.YMin) * minFac), (int)((mp.Points[0].X - mp.XMin) * minFac), (int)((mp.Points[0].Y - mp.YMin) * minFac));
                wbs.Add(allbm);
            }


            foreach (myPicture mp in openPictures)
            {
                mp.resetTranslateBack();
            }

            // The canvas covers the union of all picture bounds: XMin 10 and 200, XMax 500 and 900
            // with minFac 2 give a width of (900-10)*2 = 1780.
            int SupMinX = openPictures.Min(x => x.XMin);
            int SupMaxX = openPictures.Max(x => x.XMax);

            int SupMinY = openPictures.Min(x => x.YMin);
            int SupMaxY = openPictures.Max(x => x.YMax);


            WriteableBitmap all = new WriteableBitmap((int)(SupMaxX * minFac - SupMinX * minFac), (int)(SupMaxY * minFac - SupMinY * minFac)); 
            

            // Passing the scaled union origin lets WriteTo turn canvas coordinates into each
            // picture's own bitmap coordinates.
            WriteTo(all, wbs, openPictures, (int)(SupMinX * minFac), (int)(SupMinY * minFac), minFac);

            // The result is handed over through Daten.Me.Image, and size updates are turned back
            // on before the view page opens.
            Daten.Me.Image = all;
            updateQuality = true;
            NavigationService.Navigate(new Uri("/PageTestView.xaml", UriKind.RelativeOrAbsolute));

        }

        private void saveCreatedImage(object sender, EventArgs e)
        {
            // With no open pictures nothing is generated; the Min calls in generatePicture would
            // throw on an empty list.
            if (openPictures.Count > 0)
            {
                this.generatePicture();
            }
        }

        /// <summary>
        /// One picture's candidate for an output pixel: its position in that picture's bitmap, its
        /// colour, and the centre of that bitmap, which getColor uses for weighting.
        /// </summary>
        class Pixel
        {
            private int x;
            private int y;
            private int pixelVal;
            private int centerX;
            private int centerY;
            private int indexPic;

            /// <summary>
            /// -1 means the distance is not computed yet; it is computed once from (x, y) to the
            /// centre, e.g. (10, 20) and centre (13, 24) give dx 3, dy 4, distance 5.
            /// </summary>
            private double distance = -1;

            public double Distance
            {
                get
                {
                    if (distance != -1)
                    {
                        return distance;
                    }
                    else
                    {
                        int dx = centerX - x;
                        int dy = centerY - y;

                        distance = Math.Sqrt(dx * dx + dy * dy);
                        return distance;
                    }
                }
            }
            public int X
            {
                get
                {
                    return x;
                }
                set
                {
                    x = value;
                }
            }
            public int Y
            {
                get
                {
                    return y;
                }
                set
                {
                    y = value;
                }
            }
            public int PixelVal
            {
                get
                {
                    return pixelVal;
                }
                set
                {
                    pixelVal = value;
                }
            }
            public int CenterX
            {
                get
                {
                    return centerX;
                }
                set
                {
                    centerX = value;
                }
            }
            public int CenterY
            {
                get
                {
                    return centerY;
                }
                set
                {
                    centerY = value;
                }
            }
            public int IndexPic
            {
                get
                {
                    return indexPic;
                }
                set
                {
                    indexPic = value;
                }
            }


            public Pixel(int x, int y, int pixelVal, int centerX, int centerY, int indexPic)
            {
                X = x;
                Y = y;
                PixelVal = pixelVal;
                CenterX = centerX;
                CenterY = centerY;
                IndexPic = indexPic;
            }
        }

        /// <summary>
        /// Fills the canvas column by column; for each output pixel it collects the matching pixel
        /// of each picture bitmap, copies a single candidate and blends several with getColor. Then
        /// it paints every pixel still 0 with the average colour of the filled ones. The source
        /// bitmaps are changed too: each pixel read is set to 0.
        /// </summary>
        private static void WriteTo(WriteableBitmap all, List<WriteableBitmap> wbs, List<myPicture> mps, int SupMinX, int SupMinY, double minFac)
        {
            for (int x = 0; x < all.PixelWidth; x++)
            {
                for (int y = 0; y < all.PixelHeight; y++)
                {
                    List<Pixel> pixs = new List<Pixel>();

                    int allpixel = y * all.PixelWidth + x;

                    for (int i = 0; i < mps.Count; i++)
                    {
                        WriteableBitmap wb = wbs[i];
                        myPicture mp = mps[i];

                        // Maps the canvas position into the picture's bitmap: with x 0,
                        // XMin*minFac 100 and SupMinX 20, dx is -80, so this picture starts 80
                        // pixels right of the canvas edge and is skipped there.
                        int dx = (int)(x - mp.XMin * minFac + SupMinX);
                        int dy = (int)(y - mp.YMin * minFac + SupMinY);

                        int pixel = dy * wb.PixelWidth + dx;

                        if (dx < 0 || dy < 0 || dx >= wb.PixelWidth || dy >= wb.PixelHeight)
                        {
                            continue;
                        }




                        int col = wb.Pixels[pixel];

                        // A value of 0 (fully transparent black) counts as empty, as does a
                        // position outside the bitmap.
                        if (col == 0)
                        {
                            continue;
                        }

                        wb.Pixels[pixel] = 0;


                        pixs.Add(new Pixel(dx, dy, col, wb.PixelWidth / 2, wb.PixelHeight / 2, pixel));

                    }
                    // An empty list also goes to getColor, which then returns 0, so uncovered
                    // pixels stay 0 until the background fill below.
                    if (pixs.Count == 1)
                    {
                        all.Pixels[allpixel] = pixs[0].PixelVal;
                    }
                    else
                    {
                        all.Pixels[allpixel] = getColor(pixs);
                    }
                }
            }

            double r = 0;
            double b = 0;
            double gr = 0;
            double al = 0;


            int count = 0;
            // Only pixels covered by some picture take part in the average.
            foreach (int p in all.Pixels.Where(x => x != 0))
            {
                count++;
                // BitConverter uses the platform byte order, so on a little-endian device
                // bytes[0..3] are the blue, green, red and alpha channels of the packed ARGB int.
                byte[] bytes = BitConverter.GetBytes(p);
                b += bytes[0];
                gr += bytes[1];
                r += bytes[2];
                al += bytes[3];
            }

            // Reassembles the averaged channels in the same byte order GetBytes produced; this
            // colour is stored in Daten.BackgroundColor and fills the empty pixels.
            int col2 = BitConverter.ToInt32(new byte[4] { (byte)(b / count), (byte)(gr / count), (byte)(r / count), (byte)(al / count) }, 0);

            Daten.BackgroundColor = col2;


            for (int i = 0; i < all.Pixels.Length; i++)
            {
                if (all.Pixels[i] == 0)
                {
                    all.Pixels[i] = col2;
                }
            }
        }

        /// <summary>
        /// Holds a single WriteableBitmap in its Bitmap property.
        /// </summary>
        class DrawPicture
        {
            private WriteableBitmap bitmap;

            public WriteableBitmap Bitmap
            {
                get { return bitmap; }
                set { bitmap = value; }
            }
        }



        /// <summary>
        /// Weights each candidate by the mean, over the other candidates, of their distance to
        /// their own centre divided by its own distance, so a pixel nearer its picture's centre
        /// than the others gets more weight. Weights are normalised to sum 1 and each channel
        /// product is cut to a byte before adding. With distances 10 and 30 the weights are 3 and
        /// 1/3, normalised to 0.9 and 0.1, so channel values 200 and 100 give 180 + 10 = 190.
        /// </summary>
        private static int getColor(List<Pixel> pixs)
        {

            List<double> distances = new List<double>();


            for (int i = 0; i < pixs.Count; i++)
            {
                List<double> d = new List<double>();
                Pixel cur = pixs[i];
                for (int j = 0; j < pixs.Count; j++)
                {
                    if (i != j)
                    {
                        // A pixel exactly at its picture's centre counts as 1 pixel away, so the
                        // division stays finite.
                        d.Add(pixs[j].Distance / Math.Max(cur.Distance, 1));
                    }
                }
                distances.Add(d.Average());
            }


            double sum = distances.Sum();

            byte[] b = new byte[4];
            b[0] = 0;
            b[1] = 0;
            b[2] = 0;
            b[3] = 0;

            for (int i = 0; i < distances.Count; i++)
            {
                byte[] bytes = BitConverter.GetBytes(pixs[i].PixelVal);

                double f = distances[i] / sum;

                b[0] += (byte)(bytes[0] * f);
                b[1] += (byte)(bytes[1] * f);
                b[2] += (byte)(bytes[2] * f);
                b[3] += (byte)(bytes[3] * f);
            }

            return BitConverter.ToInt32(b, 0);
        }




        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own children are
        /// searched, the first Image found is returned, and null if there is none.
        /// </summary>
        private System.Windows.Controls.Image findImage(DependencyObject control)
        {
            int amount = VisualTreeHelper.GetChildrenCount(control);

            for (int i = 0; i < amount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(control, i);

                if (child is System.Windows.Controls.Image)
                {
                    return child as System.Windows.Controls.Image;
                }

                System.Windows.Controls.Image found = findImage(child);

                if (found != null)
                {
                    return found;
                }
            }


            return null;
        }




        /// <summary>
        /// Open or closes the top menu
        /// </summary>
        private void menuOpen(object sender, RoutedEventArgs e)
        {
            // The running storyboard is paused before the other one starts, so only one of them
            // plays at a time.
            if (IsMenuOpen)
            {
                StoryboardOpenBar.Pause();
                StoryboardClose.Begin();
                IsMenuOpen = false;
            }
            else
            {
                StoryboardClose.Pause();
                StoryboardOpenBar.Begin();
                IsMenuOpen = true;
            }
        }

        /// <summary>
        /// Renders each control as it is displayed, with its transform scaled by the quality
        /// factor, instead of decoding the original photos, then merges them with WriteTo as
        /// generatePicture does. Bounds and offsets here are scaled by factor.
        /// </summary>
        private void saveCreatedImageFast(object sender, RoutedEventArgs e)
        {
            if (openPictures.Count > 0)
            {
                
                MessageBox.Show("This could take some minutes (depending on your selected quality), please be patient.");
                updateQuality = false;


                foreach (myPicture mp in openPictures)
                {
                    mp.generatePoints();
                    mp.resetTranslate();
                }


                double minFac = openPictures.Min(x => x.Factor);

                int SupMinX = openPictures.Min(x => x.XMin);
                int SupMaxX = openPictures.Max(x => x.XMax);

                int SupMinY = openPictures.Min(x => x.YMin);
                int SupMaxY = openPictures.Max(x => x.YMax);


                WriteableBitmap all = new WriteableBitmap((int)(SupMaxX * factor - SupMinX * factor), (int)(SupMaxY * factor - SupMinY * factor));

                List<WriteableBitmap> wbs = new List<WriteableBitmap>();

                foreach (myPicture mp in openPictures)
                {
                    // Full opacity while capturing, so the rendered pixels are not
                    // semi-transparent; opacity is restored right after.
                    mp.Control.Opacity = 1;


                    CompositeTransform ct = mp.Control.RenderTransform as CompositeTransform;


                    CompositeTransform ct2 = new CompositeTransform();
                    ct2.Rotation = ct.Rotation;
                    // With factor 2, ScaleX 0.8 and TranslateX 50 render as 1.6 and 100, so
                    // position and size grow together.
                    ct2.ScaleX = ct.ScaleX * factor;
                    ct2.ScaleY = ct.ScaleY * factor;
                    ct2.TranslateX = ct.TranslateX * factor;
                    ct2.TranslateY = ct.TranslateY * factor;

                    WriteableBitmap wb = new WriteableBitmap(mp.Control, ct2);
                    wbs.Add(wb);


                    mp.Control.Opacity = opacity;
                    // Undoes the resetTranslate done before the bounds were taken.
                    mp.resetTranslateBack();
                }


                WriteTo(all, wbs, openPictures, (int)(SupMinX * factor), (int)(SupMinY * factor), factor);

                Daten.Me.Image = all;
                updateQuality = true;
                NavigationService.Navigate(new Uri("/PageTestView.xaml", UriKind.RelativeOrAbsolute));
            }
        }

        #endregion

        private void verschiebenClickDown(object sender, RoutedEventArgs e)
        {
            // Touch behaviours stay disabled until the timer sees the button released.
            foreach (myPicture p in openPictures)
            {
                // Touch behaviours are disabled during button moves so a finger on the button does
                // not also drag a picture. EnabledOld keeps each lock state to restore on release,
                // saved only when no move or zoom is running yet.
                if (clickedNumber == -1 && zoomingNumber == -1) p.Behavior.EnabledOld = p.Behavior.Enabled;
                p.Behavior.Enabled = false;
            }
            clickedButton = sender as Button;

            string name = clickedButton.Name;

            // The button's name has to end in a digit, which picks the direction: 1 up, 2 left, 3
            // down, 4 right.
            clickedNumber = Convert.ToInt16(name.Substring(name.Length-1));


            if (dt == null)
            {
                dt = new DispatcherTimer();
                dt.Interval = TimeSpan.FromMilliseconds(20);
                dt.Tick += new EventHandler(dt_Tick);
            }

            // Ticks come every 20 ms, and each tick in dt_Tick moves the pictures.
            dt.Start();
            translateStarted = DateTime.Now;


        }

        private void dt_Tick(object sender, EventArgs e)
        {
            // Keeps moving while the button is held or for the first 200 ms; each tick shifts all
            // pictures by 4 pixels, about 200 pixels a second at 50 ticks.
            if ((clickedButton != null && clickedButton.IsPressed) || (DateTime.Now - translateStarted <= TimeSpan.FromMilliseconds(200)))
            {
                switch (clickedNumber)
                {

                    case 1:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;

                            ct.TranslateY -= 4;

                            // The changed transform is passed to the processor with setTranslate.
                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                    case 2:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;

                            ct.TranslateX -= 4;

                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                    case 3:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;

                            ct.TranslateY += 4;

                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                    case 4:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;

                            ct.TranslateX += 4;

                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                }


            }
            else
            {
                // On release the saved lock states come back, the timer stops and the menu is
                // refreshed.
                foreach (myPicture p in openPictures)
                {
                    p.Behavior.Enabled = p.Behavior.EnabledOld;
                }

                clickedButton = null;
                clickedNumber = -1;
                dt.Stop();
                updateMenu();
            }
        }

        /// <summary>
        /// Works like the direction buttons: behaviours are disabled and saved the same way, and
        /// the last digit of the button's name picks 1 for zoom in and 2 for zoom out.
        /// </summary>
        private void zoom(object sender, RoutedEventArgs e)
        {
            foreach (myPicture p in openPictures)
            {
                if (clickedNumber == -1 && zoomingNumber == -1) p.Behavior.EnabledOld = p.Behavior.Enabled;
                p.Behavior.Enabled = false;
            }

            zoomingButton = sender as Button;

            string name = zoomingButton.Name;

            zoomingNumber = Convert.ToInt16(name.Substring(name.Length - 1));

            if (zooming == null)
            {
                zooming = new DispatcherTimer();
                zooming.Interval = TimeSpan.FromMilliseconds(20);
                zooming.Tick += new EventHandler(zooming_Tick);
            }

            zooming.Start();
            zoomStarted = DateTime.Now;
        }

        private void zooming_Tick(object sender, EventArgs e)
        {
            if ((zoomingButton != null && zoomingButton.IsPressed) || (DateTime.Now - zoomStarted <= TimeSpan.FromMilliseconds(200)))
            {
                switch (zoomingNumber)
                {
                    case 1:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;


                            // Scales position and size by 1.02 per tick, then subtracts an offset
                            // that depends on orientation: TranslateX 100 in portrait becomes 102
                            // - 4.8 = 97.2.
                            ct.TranslateX *= 1.02;
                            ct.TranslateY *= 1.02;

                            if (Orientation == PageOrientation.Landscape ||
                            Orientation == PageOrientation.LandscapeRight ||
                            Orientation == PageOrientation.LandscapeLeft)
                            {
                                ct.TranslateX -= 8.0;
                                ct.TranslateY -= 4.8;
                            }
                            else
                            {
                                ct.TranslateX -= 4.8;
                                ct.TranslateY -= 8.0;
                            }

                            ct.ScaleX *= 1.02;
                            ct.ScaleY *= 1.02;

                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                    case 2:
                        foreach (myPicture mp in openPictures)
                        {
                            CompositeTransform ct = mp.Behavior.Transform;

                            // This reverses zoom-in step by step: add back the same
                            // orientation-dependent offsets, then divide by 1.02.
                            if (Orientation == PageOrientation.Landscape ||
                            Orientation == PageOrientation.LandscapeRight ||
                            Orientation == PageOrientation.LandscapeLeft)
                            {
                                ct.TranslateX += 8.0;
                                ct.TranslateY += 4.8;
                            }
                            else
                            {
                                ct.TranslateX += 4.8;
                                ct.TranslateY += 8.0;
                            }

                            // Continuing the zoom-in example: 97.2 + 4.8 = 102, and 102 / 1.02
                            // gives back 100.
                            ct.TranslateX /= 1.02;
                            ct.TranslateY /= 1.02;

                            ct.ScaleX /= 1.02;
                            ct.ScaleY /= 1.02;

                            mp.Behavior.Processor.setTranslate(ct);
                        }
                        break;
                }


            }
            else
            {
                // Once released, saved lock states are restored and the zoom timer is stopped.
                foreach (myPicture p in openPictures)
                {
                    p.Behavior.Enabled = p.Behavior.EnabledOld;
                }

                zoomingButton = null;
                zoomingNumber = -1;
                zooming.Stop();
                updateMenu();
            }
        }

        private void sliderQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Any exception from setQuality while the slider moves is swallowed.
                setQuality(e.NewValue);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works out the output size for a slider value and shows it as "WxH" in tbSize, storing
        /// the scale in factor for saveCreatedImageFast. Nothing runs with no open pictures or
        /// while an image is generated. With minFac 1.5 and slider 2, factor is 3, and bounds from
        /// 10 to 610 give a width of 1800.
        /// </summary>
        public void setQuality(double slider)
        {
            if (openPictures.Count > 0 && updateQuality==true)
            {
                foreach (myPicture mp in openPictures)
                {
                    mp.generatePoints();
                }

                double minFac = openPictures.Min(x => x.Factor);

                factor = minFac * slider;

                int SupMinX = openPictures.Min(x => x.XMin);
                int SupMaxX = openPictures.Max(x => x.XMax);

                int SupMinY = openPictures.Min(x => x.YMin);
                int SupMaxY = openPictures.Max(x => x.YMax);

                int widthPicture = (int)(SupMaxX * factor - SupMinX * factor);
                int heightPicture = (int)(SupMaxY * factor - SupMinY * factor);

                tbSize.Text = widthPicture+"x"+heightPicture;
            }
        }

        /// <summary>
        /// Gives the pictures back the lock states saved when the slider drag began.
        /// </summary>
        private void sliderQuality_LostMouseCapture(object sender, MouseEventArgs e)
        {
            foreach (myPicture p in openPictures)
            {
                p.Behavior.Enabled = p.Behavior.EnabledOld;
            }
        }

        private void sliderQuality_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            foreach (myPicture p in openPictures)
            {
                // Saves each lock state and disables the behaviour, so pictures do not react to
                // touch while the slider is dragged.
                p.Behavior.EnabledOld = p.Behavior.Enabled;
                p.Behavior.Enabled = false;
            }
        }

    }
}
