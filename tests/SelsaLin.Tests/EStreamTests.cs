/*
 * Checks that each value saved to a file stream loads back in the same order, including null and
 * surrogate-pair strings and a bitmap. It also checks that a hand-built bitmap record with too
 * little pixel data throws. Each test instance works on its own temporary file, deleted in
 * Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class EStreamTests : IDisposable
    {
        readonly string f = Path.GetTempFileName();

        public void Dispose() { File.Delete(f); }

        EStream Load()
        {
            EStream st = new EStream(f);
            st.OpenLoad();
            return st;
        }

        [Fact]
        public void SavedValuesLoadBackInOrder()
        {
            Bitmap bmp = new Bitmap(3, 2);
            bmp.SetPixel(2, 1, Color.Blue);
            EStream st = new EStream(f);
            st.OpenSave();
            st.SaveStr("Имя");
            // A null string is saved and loads back as "".
            st.SaveStr(null);
            // The emoji is a surrogate pair and has to survive the round trip.
            st.SaveStr("смайл \U0001F600");
            st.SaveInt(-5);
            st.SaveDouble(0.5);
            st.SaveByte(200);
            st.SaveBool(true);
            st.SaveLong(long.MaxValue);
            st.SaveDate(new DateTime(2001, 2, 3));
            st.SaveBuf(new byte[] { 9, 8 });
            st.SaveBmp(bmp);
            st.Close();

            st = Load();
            Assert.Equal("Имя", st.LoadStr());
            Assert.Equal("", st.LoadStr());
            Assert.Equal("смайл \U0001F600", st.LoadStr());
            Assert.Equal(-5, st.LoadInt());
            Assert.Equal(0.5, st.LoadDouble());
            Assert.Equal(200, st.LoadByte());
            Assert.True(st.LoadBool());
            Assert.Equal(long.MaxValue, st.LoadLong());
            Assert.Equal(new DateTime(2001, 2, 3), st.LoadDate());
            Assert.Equal(new byte[] { 9, 8 }, st.LoadBuf());
            Bitmap back = st.LoadBmp();
            st.Close();
            Assert.Equal(new Size(3, 2), back.Size);
            Assert.Equal(Color.Blue.ToArgb(), back.GetPixel(2, 1).ToArgb());
        }

        [Fact]
        public void BitmapWithTooShortBufferThrows()
        {
            EStream st = new EStream(f);
            st.OpenSave();
            // Hand-built record: sizes 4 and 4 and a 32-bit format, followed by a 10-byte buffer,
            // far short of the 64 bytes a 4x4 32-bit image holds.
            st.SaveInt(4);
            st.SaveInt(4);
            st.SaveInt((int)System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            st.SaveBuf(new byte[10]);
            st.Close();
            st = Load();
            Assert.Throws<InvalidDataException>(() => st.LoadBmp());
            st.Close();
        }
    }
}
