/*
 * Reads values back, one after another, from a byte array in the layout that BinWriter produces:
 * fixed-size numbers in the machine's byte order, and strings, byte arrays, bit arrays and bitmaps
 * preceded by an Int32 length. A single cursor marks the next unread byte, and every successful
 * read moves it past the bytes it consumed, so values must be read in the exact order they were
 * written. Failures surface as Exception with a fixed message prefix, and nested reads chain their
 * messages together with " >> ".
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace SelsaLin
{
    // Класс, для чтения посимвольного буфера
    public class BinReader
    {
        /// <summary>
        /// Cursor: the index of the next unread byte. It is 0 after construction and after New, and
        /// valid reads keep it within 0..buf.Length.
        /// </summary>
        int n;             // Переменная для чтения буфера
        byte[] buf;        // Буфер

        // Конструктор класса
        public BinReader(byte[] buf) { this.buf = buf; }
        // Переопределяем буфер
        public void New(byte[] buf) { this.buf = buf; n = 0; }
        // Метод для чтения байта
        public byte ReadByte()
        {
            // The bounds check comes before the increment, so a failed read leaves the cursor
            // where it was.
            if (n >= buf.Length) throw new Exception("Ошибка разбора пакета: Ошибка чтения байта");
            n++;
            return buf[n - 1];
        }
        // Метод для чтения Short
        public short ReadShort()
        {
            try
            {
                // BitConverter throws when fewer than 2 bytes remain from n, and the exception
                // skips the increment, so the cursor does not move on failure. The Int, Long,
                // Float and Double readers below behave the same way with their own sizes.
                short r = BitConverter.ToInt16(buf, n);
                n += 2;
                return r;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Short >> " + e.Message);
            }
        }
        // Метод для чтения Int
        public int ReadInt()
        {
            try
            {
                int r = BitConverter.ToInt32(buf, n);
                n += 4;
                return r;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Int >> " + e.Message);
            }
        }
        // Метод для чтения Long
        public long ReadLong()
        {
            try
            {
                long r = BitConverter.ToInt64(buf, n);
                n += 8;
                return r;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Long >> " + e.Message);
            }
        }
        // Метод для чтения Float
        public float ReadFloat()
        {
            try
            {
                float r = BitConverter.ToSingle(buf, n);
                n += 4;
                return r;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Float >> " + e.Message);
            }
        }
        // Метод для чтения Double
        public double ReadDouble()
        {
            try
            {
                double r = BitConverter.ToDouble(buf, n);
                n += 8;
                return r;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Double >> " + e.Message);
            }
        }
        // Метод для чтения DateTime
        public DateTime ReadDateTime()
        {
            try
            {
                // Reads 8 bytes as ticks. A tick count outside DateTime's range makes the
                // constructor throw after the cursor has already advanced by 8.
                return new DateTime(ReadLong());
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения DateTime >> " + e.Message);
            }
        }
        // Метод для чтения строки
        public string ReadString()
        {
            try
            {
                // The length prefix counts bytes, not characters: UTF-16 uses two bytes per code
                // unit, so "ab" arrives as length 4 followed by 4 bytes.
                byte[] bl = ReadMas();
                string s = "";
                try
                {
                    s = Encoding.Unicode.GetString(bl);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка разбора пакета: Ошибка чтения строки >> " + e.Message);
                }
                return s;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения строки >> " + e.Message);
            }
        }
        // Метод для чтения строки в ASCII формате
        public string ReadStringASCII()
        {
            try
            {
                // The ASCII decoder turns any byte above 127 into '?' instead of throwing.
                byte[] bl = ReadMas();
                string s = "";
                try
                {
                    s = Encoding.ASCII.GetString(bl);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка разбора пакета: Ошибка чтения строки ASCII >> " + e.Message);
                }
                return s;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения строки ASCII >> " + e.Message);
            }
        }
        // Метод для чтения массива байтов
        public byte[] ReadMas()
        {
            try
            {
                // Layout is an Int32 byte count followed by that many bytes. Example: with a
                // 10-byte buffer and the prefix at 0..3, n is 4, so a count of 6 is accepted and a
                // count of 7 is rejected. A count of 0 yields an empty array.
                int n1 = ReadInt();
                if (n1 < 0) throw new Exception("Ошибка разбора пакета: Ошибка чтения массива байт >> Неверная длина буфера");
                if (n + n1 > buf.Length) throw new Exception("Ошибка разбора пакета: Ошибка чтения массива байт >> Неверная длина буфера");
                byte[] bl = new byte[n1];
                for (int i = 0; i < n1; i++)
                    bl[i] = buf[n + i];

                n += n1;
                return bl;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения массива байт >> " + e.Message);
            }
        }
        // Метод для чтения массива бит
        public bool[] ReadBitMas()
        {
            try
            {
                // L is a bit count, and the bits occupy ceil(L / 8) bytes, so L = 10 needs 2
                // bytes. If those bytes are not all present, the method returns null rather than
                // throwing, and the cursor stays just past the length prefix.
                int L = ReadInt();
                if (L < 0) throw new Exception("Ошибка разбора пакета: Ошибка чтения бит-массива >> Неверная длина буфера");
                if (L % 8 == 0)
                {
                    if (n + (L / 8) > buf.Length) return null;
                }
                else
                {
                    if (n + (L / 8) + 1 > buf.Length) return null;
                }

                bool[] mas = new bool[L];
                int i, b = 1;
                for (i = 0; i < L; i++)
                {
                    // Bits are packed least significant first: bit i is tested with mask 1 << (i %
                    // 8) in byte i / 8, so bit 9 is mask 2 of the second byte. b cycles through 1,
                    // 2, 4 ... 128 and then wraps back to 1.
                    mas[i] = (buf[n + (i / 8)] & b) != 0;
                    b *= 2;
                    if (b == 256) b = 1;
                }

                // Skips the whole last byte even when only some of its bits were used.
                if (L % 8 == 0)
                    n += L / 8;
                else
                    n += (L / 8) + 1;

                return mas;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения бит-массива >> " + e.Message);
            }
        }
        // Метод для чтения битового массива
        public Bitmap ReadBmp()
        {
            try
            {
                // Layout is width and height as Int16, then the pixel bytes as a length-prefixed
                // array.
                int w = ReadShort();
                int h = ReadShort();
                byte[] mas = ReadMas();
                // The new bitmap's default format, 32bpp ARGB, is the one the writer locked with.
                Bitmap bitm = new Bitmap(w, h);
                Rectangle rect = new Rectangle(0, 0, bitm.Width, bitm.Height);
                BitmapData bmpData = bitm.LockBits(rect, ImageLockMode.ReadWrite, bitm.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                // The data may be shorter than stride * height, in which case the remaining pixels
                // keep the new bitmap's initial contents, but it may never be longer. On rejection
                // the lock is released before the bitmap is disposed.
                if (mas != null && mas.Length > Math.Abs(bmpData.Stride) * bitm.Height)
                {
                    bitm.UnlockBits(bmpData);
                    bitm.Dispose();
                    throw new Exception("Неверная длина буфера");
                }
                if (mas != null)
                    System.Runtime.InteropServices.Marshal.Copy(mas, 0, ptr, mas.Length);
                bitm.UnlockBits(bmpData);
                return bitm;
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка разбора пакета: Ошибка чтения Bmp >> " + e.Message);
            }
        }
    }
}
