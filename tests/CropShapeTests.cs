/*
 * Crops a 120-pixel square out of a 200 × 200 image with each cutter shape and checks the alpha of
 * chosen pixels. It then saves an elliptical crop of the whole image in four formats and reads
 * back the top-left corner. Each test opens its own Form1, sets shape, radius and selection on the
 * canvas, and crops through the miCrop menu item, so the form's crop handler is what runs.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static PaperCutter.TestUi;

namespace PaperCutter
{
    /// <summary>
    /// Each cutter shape through Form1's Crop: what lies outside the shape turns transparent, and
    /// the saved file keeps it or flattens it by format.
    /// </summary>
    public class CropShapeTests
    {
        /// <summary>
        /// Side of the square selection: the cropped bitmap must come out exactly this size, so
        /// point coordinates run from 0 to 119.
        /// </summary>
        private const int Size = 120;

        // Points of a 120 × 120 crop: x, y, and whether they stay opaque.
        [Theory]
        [InlineData(CropShape.Rectangle, 30f, new[] { 0, 0, 1, 119, 119, 1, 60, 60, 1 })]
        [InlineData(CropShape.RoundedRectangle, 30f, new[] { 1, 1, 0, 118, 118, 0, 60, 1, 1, 1, 60, 1 })]
        [InlineData(CropShape.RoundedRectangle, 0f, new[] { 1, 1, 1, 118, 118, 1 })]
        [InlineData(CropShape.Ellipse, 30f, new[] { 3, 3, 0, 116, 116, 0, 60, 60, 1 })]
        [InlineData(CropShape.Triangle, 30f, new[] { 3, 3, 0, 116, 3, 0, 60, 116, 1 })]
        public void Crop_MakesPixelsOutsideTheShapeTransparent(CropShape shape, float radius, int[] points)
        {
            using (Form1 form = ShowWithImage("a.png", 200, 200))
            {
                ImageCanvas canvas = Canvas(form);
                canvas.SetShape(shape);
                canvas.SetCornerRadius(radius);
                canvas.SetSelection(new RectangleF(20, 20, Size, Size));
                Get<ToolStripMenuItem>(form, "miCrop").PerformClick();

                var cropped = (Bitmap)canvas.Image;
                Assert.Equal(new System.Drawing.Size(Size, Size), cropped.Size);
                // The array is read in triples of x, y and expected opacity. For example, with
                // radius 30 the rounded-rectangle row expects 1,1 to be cut away by the corner,
                // while 60,1 on the top edge stays opaque.
                for (int i = 0; i < points.Length; i += 3)
                {
                    int alpha = cropped.GetPixel(points[i], points[i + 1]).A;
                    // Only alpha 255 or alpha 0 passes, so a partly transparent edge pixel at a
                    // tested point fails.
                    Assert.True(points[i + 2] == 1 ? alpha == 255 : alpha == 0,
                        shape + " at " + points[i] + ", " + points[i + 1] + ": alpha " + alpha);
                }
            }
        }

        [Fact]
        public void Save_KeepsTransparencyInPng_AndFlattensItOntoWhiteElsewhere()
        {
            using (Form1 form = ShowWithImage("a.png", 100, 100))
            {
                ImageCanvas canvas = Canvas(form);
                canvas.SetShape(CropShape.Ellipse);
                canvas.SelectAll();
                Get<ToolStripMenuItem>(form, "miCrop").PerformClick();

                string dir = Path.GetDirectoryName(Get<string>(form, "_sourcePath"));
                foreach (var format in new[] { ImageFormat.Png, ImageFormat.Jpeg, ImageFormat.Bmp, ImageFormat.Gif })
                {
                    string path = Path.Combine(dir, "out." + format);
                    Call(form, "SaveBitmap", canvas.Image, path, format);
                    using (var saved = new Bitmap(path))
                    {
                        Color corner = saved.GetPixel(0, 0);
                        // PNG must keep the transparent corner outside the ellipse. JPEG, BMP and
                        // GIF must show it as opaque near-white, and the bound of 245 leaves room
                        // for JPEG compression.
                        if (format == ImageFormat.Png)
                            Assert.Equal(0, corner.A);
                        else
                            Assert.True(corner.A == 255 && corner.R > 245 && corner.G > 245 && corner.B > 245,
                                format + " corner: " + corner);
                    }
                }
            }
        }
    }
}
