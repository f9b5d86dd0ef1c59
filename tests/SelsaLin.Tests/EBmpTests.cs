/*
 * Checks bitmap conversions to and from color, gray and black-and-white matrices indexed [x, y],
 * strict thresholds and size checks, conversion to 32-bit, rotations and flips, and resizing.
 * Sample stores x and y in each pixel's red and green, so At can tell where a pixel came from
 * after a transform.
 */
using System.Drawing;
using System.Drawing.Imaging;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class EBmpTests
    {
        // Картинка 3x2: в каждой точке свой цвет (R = x, G = y)
        static Bitmap Sample()
        {
            Color[,] m = new Color[3, 2];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 2; j++)
                    m[i, j] = Color.FromArgb(255, i * 100, j * 100, 7);
            return EBmp.ClrMtrToBmp(m);
        }

        static string At(Bitmap b, int x, int y)
        {
            Color c = b.GetPixel(x, y);
            return c.R / 100 + "," + c.G / 100;
        }

        [Fact]
        public void BitmapToMatricesAndBack()
        {
            // A [2, 1] matrix gives a 2-by-1 image: dark (10,20,30) at x = 0 and white at x = 1.
            Bitmap bmp = EBmp.ClrMtrToBmp(new Color[,] { { Color.FromArgb(10, 20, 30) }, { Color.White } });
            Color[,] clr = EBmp.BmpToClrMtr(bmp);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), clr[0, 0].ToArgb());
            byte[,] gray = EBmp.BmpToGrayMtr(bmp);
            // The default gray is a weighted mix giving 18, while the evenly mode gives the plain
            // average (10 + 20 + 30) / 3 = 20.
            Assert.Equal(new byte[,] { { 18 }, { 255 } }, gray);
            Assert.Equal(new byte[,] { { 20 }, { 255 } }, EBmp.BmpToGrayMtr(bmp, EBmp.Sposob.evenly));
            bool[,] bw = EBmp.BmpToBWMtr(bmp);
            // true marks black: the dark pixel is true and white is false.
            Assert.Equal(new bool[,] { { true }, { false } }, bw);
            Assert.Equal(Color.FromArgb(18, 18, 18).ToArgb(), EBmp.GrayMtrToBmp(gray).GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), EBmp.BWMtrToBmp(bw).GetPixel(0, 0).ToArgb());

            byte[,] g2 = new byte[2, 1];
            Assert.True(EBmp.ColorToGray(clr, g2));
            Assert.Equal(gray, g2);
            bool[,] bw2 = new bool[2, 1];
            // With threshold 19, gray 18 becomes true and 255 false.
            Assert.True(EBmp.GrayToBW(g2, bw2, 19));
            Assert.Equal(bw, bw2);
            Assert.True(EBmp.BWToGray(bw2, g2));
            // true becomes 0 and false becomes 255.
            Assert.Equal(new byte[,] { { 0 }, { 255 } }, g2);
        }

        [Fact]
        public void MatrixConversionsRefuseOtherSizesAndThresholdIsStrict()
        {
            byte[,] g = new byte[2, 2];
            // Size mismatches return false.
            Assert.False(EBmp.ColorToGray(new Color[2, 3], g));
            Assert.False(EBmp.GrayToBW(g, new bool[3, 2], 128));
            g[0, 0] = 5;
            Assert.False(EBmp.BWToGray(new bool[2, 1], g));
            // A refused conversion leaves the target untouched.
            Assert.Equal(5, g[0, 0]);

            bool[,] bw = new bool[1, 2];
            EBmp.GrayToBW(new byte[,] { { 99, 100 } }, bw, 100);
            // The threshold is strict: 99 < 100 is black, 100 is not.
            Assert.Equal(new bool[,] { { true, false } }, bw);
            Bitmap bmp = EBmp.GrayMtrToBmp(new byte[,] { { 100 } });
            Assert.False(EBmp.BmpToBWMtr(bmp, 100)[0, 0]);
            // Gray 100 is not below 100 but is below 101.
            Assert.True(EBmp.BmpToBWMtr(bmp, EBmp.Sposob.evenly, 101)[0, 0]);
        }

        [Fact]
        public void ConvertTo32bitGrayAndBW()
        {
            Bitmap src = new Bitmap(2, 1, PixelFormat.Format24bppRgb);
            src.SetPixel(0, 0, Color.FromArgb(10, 20, 30));
            src.SetPixel(1, 0, Color.FromArgb(200, 200, 200));
            Bitmap b32 = EBmp.ConvertBMPTo32bit(src);
            Assert.Equal(PixelFormat.Format32bppArgb, b32.PixelFormat);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), b32.GetPixel(0, 0).ToArgb());
            // A bitmap that is already 32-bit comes back as the same instance, not a copy.
            Assert.Same(b32, EBmp.ConvertBMPTo32bit(b32));

            Assert.Equal(Color.FromArgb(18, 18, 18).ToArgb(), EBmp.ConvertToGray(b32).GetPixel(0, 0).ToArgb());
            Bitmap bw = EBmp.ConvertToBW(b32);
            Assert.Equal(Color.Black.ToArgb(), bw.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bw.GetPixel(1, 0).ToArgb());
            // Raising the threshold to 201 turns the gray-200 pixel black.
            Assert.Equal(Color.Black.ToArgb(), EBmp.ConvertToBW(b32, 201).GetPixel(1, 0).ToArgb());
        }

        [Fact]
        public void RotationsAndFlipsMoveCorners()
        {
            Bitmap s = Sample();
            Bitmap r = EBmp.Rotate180(s);
            Assert.Equal("2,1", At(r, 0, 0));
            r = EBmp.Rotate90Clockwise(s);
            Assert.Equal(new Size(2, 3), r.Size);
            Assert.Equal("0,1", At(r, 0, 0)); // левый нижний угол стал левым верхним
            // The bottom-right corner (1,2) of the 2-by-3 result holds the source's top-right
            // (2,0).
            Assert.Equal("2,0", At(r, 1, 2));
            r = EBmp.Rotate90Anticlockwise(s);
            Assert.Equal(new Size(2, 3), r.Size);
            Assert.Equal("2,0", At(r, 0, 0)); // правый верхний угол стал левым верхним
            Assert.Equal("0,1", At(r, 1, 2));
            // FlipVert brings the bottom-left (0,1) to the top; FlipHorz brings the top-right
            // (2,0) to the left.
            Assert.Equal("0,1", At(EBmp.FlipVert(s), 0, 0));
            Assert.Equal("2,0", At(EBmp.FlipHorz(s), 0, 0));
        }

        [Fact]
        public void ResizeKeepsProportionsWhereAsked()
        {
            Bitmap s = new Bitmap(333, 200);
            Assert.Equal(new Size(10, 20), EBmp.Resize(s, 10, 20).Size);
            // 50 percent of 333x200 is 166.5x100, truncated to 166x100.
            Assert.Equal(new Size(166, 100), EBmp.Resize(s, 50d).Size);
            // Height 200 * 111 / 333 = 66.7, truncated to 66; ResizeH gives 333 * 100 / 200 =
            // 166.5, truncated to 166.
            Assert.Equal(new Size(111, 66), EBmp.ResizeW(s, 111).Size);
            Assert.Equal(new Size(166, 100), EBmp.ResizeH(s, 100).Size);
            // The limit on width gives a scale of 300 / 333, so the height becomes 180.
            Assert.Equal(new Size(300, 180), EBmp.ResizeMax(s, 300, 300).Size);
            // Resizing returns new images and leaves the source size alone.
            Assert.Equal(new Size(333, 200), s.Size);
        }
    }
}
