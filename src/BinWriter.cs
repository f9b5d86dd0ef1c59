/*
 * Builds a byte buffer by appending values in the layout BinReader reads. Fixed-size numbers go
 * through BitConverter, while byte arrays, strings, bit arrays and bitmaps go behind an Int32
 * length. Bytes accumulate in one growing list until buf is read or New clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace SelsaLin
{
    // Класс для записи посимвольного буфера
    public class BinWriter
    {
        // Сложение буферов
        public static BinWriter operator +(BinWriter b1, BinWriter b2)
        {
            // Adding two nulls gives null. If only one operand is null, the result is a copy of
            // the other. Both operands stay unchanged, and the result holds b1's bytes followed by
            // b2's.
            if ((b1 == null) & (b2 == null)) return null;
            BinWriter res = new BinWriter();
            if (b1 != null) for (int i = 0; i < b1.bl.Count; i++) res.bl.Add(b1.bl[i]);
            if (b2 != null) for (int i = 0; i < b2.bl.Count; i++) res.bl.Add(b2.bl[i]);
            return res;
        }
        /// <summary>
        /// ToArray creates a new array on each access, so later writes do not affect an array
        /// already taken.
        /// </summary>
        public byte[] buf { get { return bl.ToArray(); } }
        // Дополнение буфера
        public void AddBufWriterMas(Byte[] mas) { for (int i = 0; i < mas.Length; i++) bl.Add(mas[i]); }

        protected List<byte> bl = new List<byte>();

        public BinWriter()
        {
        }

        // Создание нового буфера
        public void New() { bl.Clear(); }

        // Запись байта
        public void WriteByte(byte b) { bl.Add(b); }
        // Запись Short
        public void WriteShort(Int16 n)
        {
            AddBufWriterMas(BitConverter.GetBytes(n));
        }
        // Запись Int
        public void WriteInt(Int32 n)
        {
            AddBufWriterMas(BitConverter.GetBytes(n));
        }
        // Запись Long
        public void WriteLong(Int64 n)
        {
            AddBufWriterMas(BitConverter.GetBytes(n));
        }
        // Запись Float
        public void WriteFloat(Single f)
        {
            AddBufWriterMas(BitConverter.GetBytes(f));
        }
        // Запись Double
        public void WriteDouble(Double d)
        {
            AddBufWriterMas(BitConverter.GetBytes(d));
        }
        // Запись DateTime
        public void WriteDateTime(DateTime dt)
        {
            WriteLong(dt.Ticks);
        }
        // Запись строки
        public void WriteString(String s)
        {
            // A null string throws from GetBytes before anything is appended.
            WriteMas(Encoding.Unicode.GetBytes(s));
        }
        // Запись строки в ASCII формате
        public void WriteStringASCII(String s)
        {
            WriteMas(Encoding.ASCII.GetBytes(s));
        }
        // Запись массива байтов
        public void WriteMas(byte[] b)
        {
            // The prefix is the byte count. A null array throws on b.Length before the prefix is
            // written, so the buffer is left untouched.
            WriteInt(b.Length);
            for (int i = 0; i < b.Length; i++)
                bl.Add(b[i]);
        }
        // Запись массива бит
        public void WriteBitMas(bool[] b)
        {
            WriteInt(b.Length);
            // m is the mask for the next bit and n is the byte being assembled; a byte is appended
            // each time eight bits are filled. Example: {true, false, true} writes length 3 and
            // then one byte with value 5. Exactly 8 values flush inside the loop and leave m at 1,
            // so the final check adds nothing. An empty array writes only the length.
            int m = 1, n = 0;
            for (int i = 0; i < b.Length; i++)
            {
                if (b[i]) n |= m;
                m *= 2;
                if (m == 256)
                {
                    m = 1;
                    bl.Add((byte)n);
                    n = 0;
                }
            }
            if (m > 1) bl.Add((byte)n);
        }
        // Записываем битовый массив
        public void WriteBmp(Bitmap bmp)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Always 32bpp ARGB, the default format of the bitmap BinReader.ReadBmp creates.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            IntPtr ptr = bmpData.Scan0;
            // For 32bpp ARGB the stride is 4 * width, so a 3 x 2 image gives 24 bytes.
            int L = bmpData.Stride * bmp.Height;
            byte[] buf = new byte[L];
            System.Runtime.InteropServices.Marshal.Copy(ptr, buf, 0, L);
            // Width and height are written as Int16 ahead of the length-prefixed pixel array,
            // matching the order ReadBmp reads them in.
            WriteShort((short)bmp.Width);
            WriteShort((short)bmp.Height);
            WriteMas(buf);
            bmp.UnlockBits(bmpData);
        }
    }
}
