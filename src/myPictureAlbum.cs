/*
 * Bindable tree of picture albums built from a library album. The constructor wraps every
 * sub-album recursively and every picture as a myPicture, then fills FirstImage. FirstImage holds
 * the full-image stream of the first picture found, and an album with no pictures of its own looks
 * into its first sub-album. The Albums and Pictures setters raise a FirstImage notice but leave
 * the stored stream unchanged; only updateFirstImage recomputes it.
 */
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;


namespace WPA_PanoramaImage {
    public class myPictureAlbum : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        Stream firstImage;
        PictureAlbum album;
        string name;
        ObservableCollection<myPictureAlbum> albums = new ObservableCollection<myPictureAlbum>();
        ObservableCollection<myPicture> pictures = new ObservableCollection<myPicture>();
        public myPictureAlbum() {
        }

        public myPictureAlbum(PictureAlbum pa) {
            album = pa;
            Name = pa.Name;
            foreach (PictureAlbum a in pa.Albums) {
                albums.Add(new myPictureAlbum(a));
            }
            foreach (Picture p in pa.Pictures) {
                pictures.Add(new myPicture(p));
            }
            // The sub-album constructors have already set their own first images, and this call
            // recomputes theirs once more before its own.
            updateFirstImage();
        }



        public void updateFirstImage() {
            foreach (myPictureAlbum a in albums) {
                // Recurses depth first, so children are current before the parent reads them. The
                // check only skips an album that is listed inside itself.
                if (a != this)
                    a.updateFirstImage();
            }
            FirstImage = getFirstPicture();
        }

        private Stream getFirstPicture() {
            // Only the first sub-album is followed at each level, so an album whose first
            // sub-album is empty gets null even if a later one has pictures.
            if (albums.Count == 0 && pictures.Count == 0) return null;
            if (pictures.Count == 0) return albums[0].getFirstPicture();
            // Img loads the full image on first access, so this reads the picture's stream from
            // the library.
            return pictures[0].Img;

        }


        public Stream FirstImage {
            get { return firstImage; }
            set { 
                firstImage = value;
                NotifyPropertyChanged("FirstImage");
            }
        }
        

        public PictureAlbum Album {
            get { return album; }
            set { 
                album = value;
                NotifyPropertyChanged("Album");
            }
        }
        public ObservableCollection<myPictureAlbum> Albums {
            get { return albums; }
            set { 
                albums = value;
                NotifyPropertyChanged("Albums");
                NotifyPropertyChanged("FirstImage");
            }
        }

        public string Name {
            get { return name; }
            set { name = value;
            NotifyPropertyChanged("Name");
            }
        }
        public ObservableCollection<myPicture> Pictures {
            get { return pictures; }
            set { pictures = value;
            NotifyPropertyChanged("Pictures");
            NotifyPropertyChanged("FirstImage");
            }
        }
        
    }
}
