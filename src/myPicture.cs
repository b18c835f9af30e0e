/*
 * Bindable wrapper for one picture, either taken from the phone's media library or filled in by
 * hand. It exposes name, album, date, size, thumbnail and full image, each with change notices.
 * The thumbnail is read when a library picture is wrapped, while the full image is fetched on
 * first access to Img. It also carries layout state for a multi-touch control. generatePoints must
 * run before resetTranslate, and resetTranslate before resetTranslateBack.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.ComponentModel;
using MultiTouch.Behaviors.WP7;
using System.Windows;
using System.Windows.Controls;

namespace WPA_PanoramaImage {
    public class myPicture : INotifyPropertyChanged {
        Picture picture;
        bool loadedFromLibrary;



       


        string name;
        PictureAlbum album;
        Stream imgLittle;
        Stream img;
        DateTime date;
        bool selected;
        int height;
        int width;


        public myPicture() { }
        /// <summary>
        /// Copies the library picture's fields and keeps the picture for the later full-image load;
        /// only the thumbnail stream is opened here.
        /// </summary>
        public myPicture(Picture p) {
            this.Name = p.Name;
            this.Album = p.Album;
            this.ImgLittle = p.GetThumbnail();
            this.Date = p.Date;
            this.Height = p.Height;
            this.Width = p.Width;
            picture = p;
        }

        
        public bool LoadedFromLibrary {
            get { return loadedFromLibrary; }
            set { loadedFromLibrary = value; 
            NotifyPropertyChanged("LoadedFromLibrary");}
        }

        public string Name {
            get { 
                return name;
            }
            set { name = value; 
            NotifyPropertyChanged("Name");}
        }


        public PictureAlbum Album {
            get { return album; }
            set { album = value; 
            NotifyPropertyChanged("Album");}
        }
        public Stream ImgLittle {
            get { return imgLittle; }
            set { 
                imgLittle = value;
                NotifyPropertyChanged("ImgLittle");
            }
        }
        public Stream Img {
            get { 
                // The full image is loaded lazily and kept once set. If the fetch throws, a
                // message box is shown, null is returned and the next read tries again. Setting
                // through the property raises the Img notice from inside this getter.
                if (img == null) {
                    try {
                        this.Img = picture.GetImage();
                    }
                    catch {
                        MessageBox.Show("Couldn't get Image from storage.");
                    }
                }
                return img;
            }
            set { 
                img = value;
                NotifyPropertyChanged("Img");
            }
        }

        public DateTime Date {
            get { return date; }
            set { date = value; 
            NotifyPropertyChanged("Date");
            // DateString is computed from Date, so its notice is raised here as well.
            NotifyPropertyChanged("DateString");}
        }

        public bool Selected {
            get { return selected; }
            set { 
                selected = value;
                NotifyPropertyChanged("Selected");
            }
        }

        public string DateString {
            // The short date format follows the current culture.
            get { return Date.ToShortDateString(); }
        }

        public int Height {
            get { return height; }
            set { height = value; 
            NotifyPropertyChanged("Height"); }
        }

        public int Width {
            get { return width; }
            set { width = value; 
            NotifyPropertyChanged("Width"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }



        MultiTouchBehavior behavior;

        /// <summary>
        /// Each assignment subscribes to the new behavior's Delta event, which marks the stored
        /// points as stale.
        /// </summary>
        public MultiTouchBehavior Behavior {
            get { return behavior; }
            set { 
                behavior = value;
                behavior.Processor.Delta += new EventHandler(Processor_Delta);
            }
        }

        void Processor_Delta(object sender, EventArgs e) {
            changed = true;
        }

        public FrameworkElement Control { get; set; }
        public Point[] Points { get; set; }

        public int XMin { get; set; }
        public int YMin { get; set; }
        public int XMax { get; set; }
        public int YMax { get; set; }

        public double Factor { get; set; }

        /// <summary>
        /// Starts true, so the first generatePoints call always computes.
        /// </summary>
        bool changed = true;
        internal void generatePoints() {
            // Skips the work unless the behavior reported a Delta since the last run. Indices 0 to
            // 3 are read, so getPoints must return at least four points.
            if (!changed) return;
            changed = false;
            Point[] pts = MultiTouchParent.getPoints(this.Behavior);
            // This is the bounding box of the four points, each bound truncated to int. For
            // example, points (10.7, 5), (50, 5.9), (50, 40) and (10.7, 40) give XMin 10, XMax 50,
            // YMin 5 and YMax 40.
            int xMax = (int)Math.Max(pts[0].X, Math.Max(pts[1].X, Math.Max(pts[2].X, pts[3].X)));
            int yMax = (int)Math.Max(pts[0].Y, Math.Max(pts[1].Y, Math.Max(pts[2].Y, pts[3].Y)));

            int xMin = (int)Math.Min(pts[0].X, Math.Min(pts[1].X, Math.Min(pts[2].X, pts[3].X)));
            int yMin = (int)Math.Min(pts[0].Y, Math.Min(pts[1].Y, Math.Min(pts[2].Y, pts[3].Y)));


            this.Points = pts;

            this.XMin = xMin;
            this.YMin = yMin;
            this.XMax = xMax;
            this.YMax = yMax;

            // Ratio of the picture's pixel width to its scaled on-screen width: Width 2000,
            // ActualWidth 200 and Scale 2 give 5.
            this.Factor = ((double)Width) / (Control.ActualWidth * Behavior.Processor.Scale);

        }

        double left;
        double top;

        double translateX;
        double translateY;

        internal void resetTranslate() {
            // Saves the current canvas position and translation so resetTranslateBack can restore
            // them. The Canvas.Left and Canvas.Top values must be doubles for these casts.
            left = (double)Control.GetValue(Canvas.LeftProperty);
            top = (double)Control.GetValue(Canvas.TopProperty);
            translateX = Behavior.Processor.Translation.X;
            translateY = Behavior.Processor.Translation.Y;
            Control.SetValue(Canvas.LeftProperty, (double)XMin);
            Control.SetValue(Canvas.TopProperty, (double)YMin);
            // Moves the control to the box's top-left corner and passes the first point's offset
            // from that corner to the processor's resetTranslate.
            Behavior.Processor.resetTranslate(new Point(Points[0].X - XMin, Points[0].Y - YMin));
                      
        }
        /// <summary>
        /// Restores only what the last resetTranslate saved; without an earlier call, the fields
        /// still hold their default of zero.
        /// </summary>
        internal void resetTranslateBack() {
            Control.SetValue(Canvas.LeftProperty, left);
            Control.SetValue(Canvas.TopProperty, top);
            Behavior.Processor.resetTranslate(new Point(translateX, translateY));
        }
    }
}
