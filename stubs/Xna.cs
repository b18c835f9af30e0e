// Stand-in for the XNA media library (Microsoft.Xna.Framework.Media) over a folder of the machine,
// Device.PicturesFolder: its .jpg, .jpeg and .png files are the phone's pictures, each folder an album.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using PhoneHost;

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        /// <summary>Every picture of the folder and its subfolders, sorted by path.</summary>
        public IEnumerable<Picture> Pictures
        {
            get { return PictureAlbum.Files(Directory.GetFiles(Device.PicturesFolder, "*", SearchOption.AllDirectories)); }
        }

        /// <summary>Writes the stream from its current position to "Saved Pictures/name".</summary>
        public Picture SavePicture(string name, Stream source)
        {
            string folder = Path.Combine(Device.PicturesFolder, "Saved Pictures");
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, name)))
            {
                source.CopyTo(file);
            }
            return new Picture(Path.Combine(folder, name));
        }
    }

    public class Picture
    {
        readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public string Name { get { return Path.GetFileName(path); } }
        public PictureAlbum Album { get { return new PictureAlbum(Path.GetDirectoryName(path)); } }
        public DateTime Date { get { return File.GetLastWriteTime(path); } }
        public int Width { get { return Info().Width; } }
        public int Height { get { return Info().Height; } }

        /// <summary>Read from the file's header; a file that is no image throws here.</summary>
        StbImageSharp.ImageInfo Info()
        {
            using (var file = File.OpenRead(path))
            {
                return StbImageSharp.ImageInfo.FromStream(file).Value;
            }
        }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>The picture scaled to at most 100 pixels wide, as a JPEG.</summary>
        public Stream GetThumbnail()
        {
            var image = new BitmapImage();
            image.SetSource(GetImage());
            var thumbnail = new MemoryStream();
            int width = Math.Min(Width, 100);
            new WriteableBitmap(image).SaveJpeg(thumbnail, width, Math.Max(1, Height * width / Width), 0, 85);
            thumbnail.Position = 0;
            return thumbnail;
        }
    }

    public class PictureAlbum
    {
        readonly string folder;

        internal PictureAlbum(string folder)
        {
            this.folder = folder;
        }

        public string Name { get { return Path.GetFileName(folder); } }

        public IEnumerable<PictureAlbum> Albums
        {
            get { return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(d => new PictureAlbum(d)); }
        }

        public IEnumerable<Picture> Pictures { get { return Files(Directory.GetFiles(folder)); } }

        internal static IEnumerable<Picture> Files(string[] files)
        {
            string[] kinds = { ".jpg", ".jpeg", ".png" };
            return files.Where(f => kinds.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).Select(f => new Picture(f));
        }
    }
}
