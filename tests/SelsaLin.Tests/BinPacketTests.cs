/*
 * Checks the binary packet writer and reader: every value type is written across two writers, the
 * writers are joined with +, and the values are read back in the same order. Further tests check
 * that bad length prefixes or too few bytes raise the packet-parse error without moving the read
 * position, and that a short bit array comes back as null.
 */
using System;
using System.Drawing;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class BinPacketTests
    {
        [Fact]
        public void WrittenAndJoinedValuesReadBack()
        {
            BinWriter w1 = new BinWriter();
            w1.WriteByte(7);
            w1.WriteShort(-3);
            w1.WriteInt(123456);
            w1.WriteLong(1L << 40);
            w1.WriteFloat(1.5f);
            BinWriter w2 = new BinWriter();
            w2.WriteDouble(2.25);
            w2.WriteDateTime(new DateTime(2020, 5, 6));
            w2.WriteString("Привет");
            w2.WriteStringASCII("abc");
            w2.WriteMas(new byte[] { 1, 2, 3 });
            bool[] bits = { true, false, true, true, false, false, false, false, true, true };
            w2.WriteBitMas(bits);
            Bitmap bmp = new Bitmap(2, 2);
            bmp.SetPixel(1, 0, Color.Red);
            w2.WriteBmp(bmp);
            // 24-битный рисунок, как загруженный из файла
            Bitmap bmp24 = new Bitmap(3, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmp24.SetPixel(2, 0, Color.Lime);
            w2.WriteBmp(bmp24);

            BinReader r = new BinReader(new byte[0]);
            // New points the reader at a fresh buffer; w1 + w2 yields w1's bytes followed by w2's,
            // so the reads below go through w1's values first.
            r.New((w1 + w2).buf);
            Assert.Equal(7, r.ReadByte());
            Assert.Equal(-3, r.ReadShort());
            Assert.Equal(123456, r.ReadInt());
            Assert.Equal(1L << 40, r.ReadLong());
            Assert.Equal(1.5f, r.ReadFloat());
            Assert.Equal(2.25, r.ReadDouble());
            Assert.Equal(new DateTime(2020, 5, 6), r.ReadDateTime());
            Assert.Equal("Привет", r.ReadString());
            Assert.Equal("abc", r.ReadStringASCII());
            Assert.Equal(new byte[] { 1, 2, 3 }, r.ReadMas());
            Assert.Equal(bits, r.ReadBitMas());
            Bitmap back = r.ReadBmp();
            Assert.Equal(Color.Red.ToArgb(), back.GetPixel(1, 0).ToArgb());
            // The unset pixel of the default 32-bit image comes back fully transparent, ARGB 0.
            Assert.Equal(0, back.GetPixel(0, 0).ToArgb());
            back = r.ReadBmp();
            Assert.Equal(Color.Lime.ToArgb(), back.GetPixel(2, 0).ToArgb());
            // The 24-bit format has no alpha, so an unset pixel reads back as opaque black.
            Assert.Equal(Color.Black.ToArgb(), back.GetPixel(0, 0).ToArgb());
            // Reading past the end of the buffer must throw the packet-parse error rather than
            // return a value.
            Exception e = Assert.ThrowsAny<Exception>(() => r.ReadByte());
            Assert.StartsWith("Ошибка разбора пакета", e.Message);
        }

        [Fact]
        public void TruncatedOrBadLengthsThrowPacketError()
        {
            BinWriter w = new BinWriter();
            // A negative length prefix must be rejected by ReadMas.
            w.WriteInt(-1);
            BinWriter tooLong = new BinWriter();
            // The prefix claims 10 bytes of string but only one byte follows.
            tooLong.WriteInt(10);
            tooLong.WriteByte(1);
            BinWriter three = new BinWriter();
            // Three bytes in all, one short of an int.
            three.WriteShort(1);
            three.WriteByte(1);

            BinReader r = new BinReader(w.buf);
            Assert.StartsWith("Ошибка разбора пакета", Assert.ThrowsAny<Exception>(() => r.ReadMas()).Message);
            r.New(tooLong.buf);
            Assert.StartsWith("Ошибка разбора пакета", Assert.ThrowsAny<Exception>(() => r.ReadString()).Message);
            r.New(three.buf);
            Assert.StartsWith("Ошибка разбора пакета", Assert.ThrowsAny<Exception>(() => r.ReadInt()).Message);
            // позиция не сдвинулась после ошибки
            Assert.Equal(1, r.ReadShort());
        }

        [Fact]
        public void BitArrayOnTooShortBufferGivesNull()
        {
            BinWriter w = new BinWriter();
            w.WriteInt(9); // 9 бит требуют 2 байта
            w.WriteByte(0xFF);
            // Unlike the other reads, a bit array that does not fit gives null instead of
            // throwing.
            Assert.Null(new BinReader(w.buf).ReadBitMas());
        }
    }
}
