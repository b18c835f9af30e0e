/*
 * Extension methods for UI elements and WriteableBitmap. Refresh queues an empty action on an
 * element's dispatcher. Three Rotate overloads each build a new bitmap and only read the source.
 * The first copies source pixels at truncated positions into a canvas of a given size with a fixed
 * 5-pixel margin, and the second takes that size and offset from points. The third sizes its
 * output to the rotated bounding box and blends four source pixels per output pixel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interactivity;
using Microsoft.Phone.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace WPA_PanoramaImage {
    public static class Extensions {

        /// <summary>
        /// BeginInvoke only queues the empty action and returns; the element itself is not changed.
        /// </summary>
        public static void Refresh(this UIElement uiElement) {
            uiElement.Dispatcher.BeginInvoke(EmptyDelegate);
        }
        /// <summary>
        /// One empty action is created once and reused by every Refresh call.
        /// </summary>
        private static Action EmptyDelegate = delegate() { };


        /// <summary>
        /// Rotiert ein WriteableBitmap
        /// </summary>
        /// <param name="bm">Bitmap an dem gedreht werden soll</param>
        /// <param name="Degrees">Winkel in Grad</param>
        /// <returns>Neues gedrehtes Bitmap</returns>        
        public static WriteableBitmap Rotate(this WriteableBitmap bm, double Degrees, int width, int height, int deltaX, int deltaY) {
            // The target is 10 pixels larger than asked in each direction, and the offset grows by
            // 5, leaving a 5-pixel margin on every side. Pixels that are never written keep their
            // initial value.
            WriteableBitmap bmTarget = new WriteableBitmap(width + 10, height + 10);

            deltaX += 5;
            deltaY += 5;

            // Degrees is negated and turned into radians. The loops below map each target pixel
            // back to a source pixel, rotating about the source's top-left corner. At 0 degrees
            // sin is 0 and cos is 1, so target (x + deltaX, y + deltaY) simply takes source (x,
            // y).
            Degrees = -Degrees * Math.PI / 180;

            double SinOfAngle = Math.Sin(Degrees);
            double CosOfAngle = Math.Cos(Degrees);

            // Loops start at minus the offset so that target index (y + deltaY, x + deltaX) begins
            // at 0, and end where it reaches the canvas's width, so no row wraps into the next.
            for (int y = -deltaY; y < bmTarget.PixelHeight; y++)
                for (int x = -deltaX; x < bmTarget.PixelWidth - deltaX; x++) {
                    // The casts truncate toward zero rather than rounding, so -0.7 becomes 0 and
                    // reads column 0.
                    int xOriginal = (int)((x) * CosOfAngle - (y) * SinOfAngle);
                    int yOriginal = (int)((x) * SinOfAngle + (y) * CosOfAngle);

                    int indexTarget = (y + deltaY) * bmTarget.PixelWidth + (x + deltaX);
                    int indexOriginal = yOriginal * (bm.PixelWidth) + xOriginal;

                    // The first check keeps the read inside the source. The second keeps the write
                    // inside the target, because rows run up to PixelHeight + deltaY - 1 and would
                    // pass its end.
                    if (yOriginal >= 0 && xOriginal >= 0 && yOriginal < bm.PixelHeight && xOriginal < bm.PixelWidth) {
                        if (indexTarget >= 0 && indexTarget < bmTarget.Pixels.Length)
                            bmTarget.Pixels[indexTarget] = bm.Pixels[indexOriginal];
                    }
                }

            return bmTarget;
        }

        /// <summary>
        /// Width and height come from the span between max and min, and the offset from delta, each
        /// truncated to int. For example, min (10, 20) and max (110, 70) give a 100 x 50 area
        /// before the 10-pixel margin is added.
        /// </summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bm, double Degrees, Point min, Point max, Point delta) {
            return bm.Rotate(Degrees, (int)(max.X - min.X), (int)(max.Y - min.Y), (int)delta.X, (int)delta.Y);
        }

        /// <summary>
        /// Rotates an image by the specified amount of degrees.
        /// </summary>
        /// <param name="bm">The WriteableBitmap.</param>
        /// <param name="Degrees">Degree of clockwise rotation</param>
        /// <returns>The rotated image.</returns>
        public static WriteableBitmap Rotate(this WriteableBitmap bm, double Degrees) {
            // Get the new size of the image so borders can be added
            double radangle = (-0.017453292519943295) * Degrees;

            // radangle above is the angle in radians with its sign flipped, and the divisor in the
            // size formulas below also converts degrees to radians.
            int originalWidth = bm.PixelWidth, originalHeight = bm.PixelHeight;
            int centerX = originalWidth / 2, centerY = originalHeight / 2;

            // The output is the rotated image's bounding box, e.g. 100 x 50 at 45 degrees gives
            // ceil(106.07) = 107 on each side.
            int newWidth = (int)Math.Ceiling((Math.Abs(Math.Sin(Degrees / 57.29577951308232) * originalHeight) + Math.Abs(Math.Cos(Degrees / 57.29577951308232) * originalWidth)));
            int newHeight = (int)Math.Ceiling((Math.Abs(Math.Sin(Degrees / 57.29577951308232) * originalWidth) + Math.Abs(Math.Cos(Degrees / 57.29577951308232) * originalHeight)));

            int newCenterX = newWidth / 2, newCenterY = newHeight / 2;

            // The output starts fully zeroed, so any pixel whose source neighbours fall outside
            // the original stays transparent black.
            WriteableBitmap rotatedImage = new WriteableBitmap(newWidth, newHeight);
            for (int i = 0; i < rotatedImage.Pixels.Length; i++) rotatedImage.Pixels[i] = 0;

            // Each output pixel is mapped back into the source. Its offset from the output center
            // becomes a distance and an angle with y pointing up. The angle is shifted by the
            // rotation, and the point is placed around the source center again.
            for (int cy = 0; cy < newHeight; cy++) {
                for (int cx = 0; cx < newWidth; cx++) {
                    //Cache the difference between the center of the bitmap and the current x and y coordinates.
                    //These values get used a lot in subsequent calculations.
                    int cysubcenterY = newCenterY - cy;
                    int cxsubcenterX = cx - newCenterX;

                    double distance = Math.Sqrt(cxsubcenterX * cxsubcenterX + cysubcenterY * cysubcenterY);
                    double pointAngle = 0.0;
                    // On the vertical center line the angle is set directly. The exact center
                    // pixel copies the source center pixel and skips the blend. 3 * (0.5 * pi) is
                    // the same direction Atan2 gives as -pi/2.
                    if (cxsubcenterX == 0) {
                        if (cysubcenterY == 0) {
                            rotatedImage.SetPixel(cx, cy, bm.GetPixel(centerX, centerY));
                            continue;
                        } else if (cysubcenterY < 0)
                            pointAngle = 3 * (0.5 * Math.PI);
                        else
                            pointAngle = (0.5 * Math.PI);

                    } else pointAngle = Math.Atan2(cysubcenterY, cxsubcenterX);

                    // radangle is the negated angle, so subtracting it adds the rotation.
                    pointAngle -= radangle;

                    double actualX = distance * Math.Cos(pointAngle);
                    double actualY = distance * Math.Sin(pointAngle);

                    actualX += centerX;
                    // y is flipped back to screen direction, where rows grow downward.
                    actualY = centerY - actualY;

                    //The next 4 lines of code perform a bilinear interpolation to get smooth results.
                    int tX = (int)Math.Floor(actualX);
                    int tY = (int)Math.Floor(actualY);

                    int tX1 = (int)Math.Ceiling(actualX);
                    int tY1 = (int)Math.Ceiling(actualY);


                    // All four neighbours must lie inside the source, otherwise the pixel stays
                    // zero; a fractional position at the right or bottom edge fails this. When a
                    // coordinate is whole, floor and ceiling are equal and the blend reduces to
                    // one column or row.
                    if (tX >= 0 && tX1 >= 0 && tX < (originalWidth) && tX1 < (originalWidth) && tY >= 0 && tY1 >= 0 && tY < (originalHeight) && tY1 < (originalHeight)) {
                        double xPercent = actualX - tX;
                        double yPercent = actualY - tY;

                        Color c00 = bm.GetPixel(tX, tY);
                        Color c10 = bm.GetPixel(tX1, tY);
                        Color c01 = bm.GetPixel(tX, tY1);
                        Color c11 = bm.GetPixel(tX1, tY1);

                        double avgTop1 = ((1 - xPercent) * c00.R) + (xPercent * c10.R);
                        double avgTop2 = ((1 - xPercent) * c00.G) + (xPercent * c10.G);
                        double avgTop3 = ((1 - xPercent) * c00.B) + (xPercent * c10.B);

                        double avgTop4 = ((1 - xPercent) * c00.A) + (xPercent * c10.A);

                        double avgBot1 = ((1 - xPercent) * c01.R) + (xPercent * c11.R);
                        double avgBot2 = ((1 - xPercent) * c01.G) + (xPercent * c11.G);
                        double avgBot3 = ((1 - xPercent) * c01.B) + (xPercent * c11.B);

                        double avgBot4 = ((1 - xPercent) * c01.A) + (xPercent * c11.A);

                        // Worked example: c00.R = 100, c10.R = 200 and xPercent = 0.25 give
                        // avgTop1 = 75 + 50 = 125; if avgBot1 is also 125, any yPercent yields
                        // 125.
                        int avg1 = (int)Math.Round(((1 - yPercent) * avgTop1) + (yPercent * avgBot1));
                        int avg2 = (int)Math.Round(((1 - yPercent) * avgTop2) + (yPercent * avgBot2));
                        int avg3 = (int)Math.Round(((1 - yPercent) * avgTop3) + (yPercent * avgBot3));
                        int avg4 = (int)Math.Round(((1 - yPercent) * avgTop4) + (yPercent * avgBot4));

                        // The blends are weighted averages of values in 0..255, so these clamps
                        // only catch rounding at the ends before the byte casts.
                        if (avg1 < 0) avg1 = 0;
                        if (avg1 > 255) avg1 = 255;

                        if (avg2 < 0) avg2 = 0;
                        if (avg2 > 255) avg2 = 255;

                        if (avg3 < 0) avg3 = 0;
                        if (avg3 > 255) avg3 = 255;

                        if (avg4 < 0) avg4 = 0;
                        if (avg4 > 255) avg4 = 255;

                        // FromArgb takes alpha first, so the alpha blend avg4 leads here.
                        rotatedImage.SetPixel(cx, cy, Color.FromArgb((byte)avg4, (byte)avg1, (byte)avg2, (byte)avg3));
                        
                    }
                }
                
            }

            return rotatedImage;
        }






    }
}
