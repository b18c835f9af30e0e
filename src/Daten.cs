/*
 * Holds the app's shared, bindable state: the picture list shown to the user, the current album,
 * working bitmaps, a quality value and the trial flag. The constructor stores the instance in a
 * static field reached through Me and reads the trial state from the marketplace license. It then
 * fills Pictures from the phone's media library or, inside the designer, from sample files on
 * disk. Every settable property except the static BackgroundColor raises PropertyChanged through
 * NotifyPropertyChanged, so bound views update.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.ComponentModel;

namespace WPA_PanoramaImage {
    public class Daten : INotifyPropertyChanged {

        /// <summary>
        /// Set by the constructor, so Me returns the most recently constructed instance, and null
        /// before any exists.
        /// </summary>
        private static Daten me = null;
        public static Daten Me {
            get {
                return me;
            }
        }

        private bool trial = false;
        public bool Trial {
            get {
                return trial;
            }
            // notTrial is computed from the same field and has no setter, so its change notice is
            // raised here as well.
            set {
                trial = value;
                NotifyPropertyChanged("Trial");
                NotifyPropertyChanged("notTrial");

            }
        }
        public bool notTrial {
            get {
                return !trial;
            }
        }


        MediaLibrary ml = new MediaLibrary();
        Random r = new Random();

        myPictureAlbum pictureAlbum;


        public myPictureAlbum PictureAlbum {
            get { return pictureAlbum; }
            set { 
                pictureAlbum = value;
                NotifyPropertyChanged("PictureAlbum");
            }
        }

        /// <summary>
        /// Quality stays at 0.5 until QualityValue is set.
        /// </summary>
        double qualityValue = 0.5;
        ObservableCollection<WriteableBitmap> images = new ObservableCollection<WriteableBitmap>();
        ObservableCollection<myPicture> pictures = new ObservableCollection<myPicture>();
        
        /// <summary>
        /// The trial field is set directly in here, so no change notice is raised for the initial
        /// license state.
        /// </summary>
        public Daten() {

            //Check Store for Trial
            trial = new Microsoft.Phone.Marketplace.LicenseInformation().IsTrial();

            me = this;
            // Outside the designer every media library picture is wrapped in a myPicture. A
            // picture whose wrapping throws is skipped, so one bad entry does not stop the rest.
            // Pictures already holds an empty collection from its field initializer, so Add works
            // here.
            if (!DesignerProperties.IsInDesignTool) {


                //Use Global PictureLibrary
                foreach (Picture pic in ml.Pictures) {
                    try {                        
                    Pictures.Add(new myPicture(pic));
                    } catch (Exception) {
                    }
                }
                

                
            } else {
                generateTestDaten();
            }
            
        }


        

        /// <summary>
        /// Designer-only sample data: each .jpg or .png file in the sample folder becomes a
        /// myPicture with a fixed 200 x 100 size, its file name and its creation time as date. The
        /// one opened file stream serves as both thumbnail and full image.
        /// </summary>
        private void generateTestDaten() {
            foreach (string file in Directory.GetFiles(@"C:\Users\Public\Pictures\Sample Pictures")) {
                if (file.EndsWith(".jpg") || file.EndsWith(".png")) {
                    FileStream compressed = File.OpenRead(file);                                        
                    FileInfo fi = new FileInfo(file);

                    myPicture bm = new myPicture();
                    bm.ImgLittle = compressed;
                    bm.Img = compressed;
                    bm.Name = file.Replace(@"C:\Users\Public\Pictures\Sample Pictures", "");
                    bm.Name = fi.Name;
                    bm.Width = 200;
                    bm.Height = 100;
                    bm.Date = fi.CreationTime;                    

                    // PNG files go to the front and JPG files to the back, so files enumerated as
                    // a.jpg, b.png, c.png end up as c.png, b.png, a.jpg.
                    if (file.EndsWith(".png")) {
                        Pictures.Insert(0,bm);
                    } else {
                        Pictures.Add(bm);
                    }
                }
            }
        }

        WriteableBitmap image;

        public WriteableBitmap Image {
            get { return image; }
            set { 
                image = value;
                NotifyPropertyChanged("Image");
            }
        }
        

        /// <summary>
        /// Static and without change notice, so one value is shared by all instances and bindings
        /// are not told when it changes.
        /// </summary>
        static int backgroundColor = 0;

        public static int BackgroundColor {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        WriteableBitmap image2;

        public WriteableBitmap Image2 {
            get { return image2; }
            set { 
                image2 = value;
                NotifyPropertyChanged("Image2");
            }
        }

        public double QualityValue {
            get { return qualityValue; }
            set { 
                qualityValue = value;
                NotifyPropertyChanged("QualityValue");
            }
        }


        public ObservableCollection<WriteableBitmap> Images {
            get { return images; }
            set {
                images = value;
                NotifyPropertyChanged("Images"); }
        }



        public ObservableCollection<myPicture> Pictures {
            get { return pictures; }
            set { 
                pictures = value;
                NotifyPropertyChanged("Pictures");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the name passed must match the
        /// bound property's name.
        /// </summary>
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        
    }
}
