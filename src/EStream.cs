/*
 * Reads or writes a file of values through BinaryReader or BinaryWriter, pairing each Save method
 * with a Load method that reads the same little-endian layout. OpenLoad or OpenSave must be called
 * before any Load or Save call, and Close afterwards. Values must be read back in the order they
 * were written, which is how DBItem persists its record tree.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SelsaLin
{
    public class EStream
    {
        string FName;
        FileStream Sv;
        BinaryWriter w;
        BinaryReader r;
        public EStream(string FN)
        {
            FName = FN;
        }

        public void OpenLoad()
        {
            // Opens the file read-only and throws if it does not exist.
            Sv = new FileStream(FName, FileMode.Open, FileAccess.Read);
            r = new BinaryReader(Sv);
        }
        public void OpenSave()
        {
            // FileMode.Create overwrites an existing file, truncating it.
            Sv = new FileStream(FName, FileMode.Create);
            w = new BinaryWriter(Sv);
        }
        public void Close()
        {
            // Closes whichever side was opened, then the file. At least one Open method must have
            // run first, because otherwise w is null.
            if (r != null)
                r.Close();
            else
                w.Close();

            Sv.Close();
        }
        ////////
        public string LoadStr()
        {
            string s = "";
            try
            {
                // Any read failure, including a negative length, is swallowed and yields an empty
                // string, though the stream position may already have moved. ReadChars returns
                // fewer characters when the stream ends early.
                int L = r.ReadInt32();
                s = new string(r.ReadChars(L));
            }
            catch
            { }
            return s;
        }
        /// <summary>
        /// Null is saved as length 0, so it loads back as an empty string. The length counts chars,
        /// and the chars go through the writer's encoding together, so surrogate pairs stay whole.
        /// </summary>
        public void SaveStr(string s)
        {
            int L = 0;
            if (s != null)
                L = s.Length;

            w.Write(L);
            if (L > 0)
                w.Write(s.ToCharArray());

        }
        public byte[] LoadBuf()
        {
            int L = LoadInt();
            // ReadBytes returns a shorter array if the stream ends first, and throws for a
            // negative length.
            return r.ReadBytes(L);
        }
        public void SaveBuf(byte[] buf)
        {
            SaveInt(buf.Length);
            w.Write(buf);
        }
        public Bitmap LoadBmp()
        {
            int width = LoadInt();
            int height = LoadInt();
            // The stored pixel format is used for the lock, so the bytes are interpreted in their
            // original layout and converted into the new bitmap's format when it is unlocked.
            PixelFormat pf = (PixelFormat)LoadInt();
            byte[] buf = LoadBuf();

            Bitmap bitm = new Bitmap(width, height);
            Rectangle rect = new Rectangle(0, 0, bitm.Width, bitm.Height);
            BitmapData bmpData = bitm.LockBits(rect, ImageLockMode.ReadWrite, pf);
            IntPtr ptr = bmpData.Scan0;
            // Needs at least |stride| * height bytes, and any extra bytes are ignored. Example: a
            // bitmap 10 pixels wide in 24bpp has a 30-byte row padded to a stride of 32, so 5 rows
            // need 160 bytes.
            int L = Math.Abs(bmpData.Stride) * bitm.Height;
            if (buf == null || buf.Length < L)
            {
                bitm.UnlockBits(bmpData);
                bitm.Dispose();
                throw new InvalidDataException("Неверная длина буфера изображения");
            }
            Marshal.Copy(buf, 0, ptr, L);
            bitm.UnlockBits(bmpData);
            return bitm;
        }
        public void SaveBmp(Bitmap bmp)
        {
            SaveInt(bmp.Width);
            SaveInt(bmp.Height);
            SaveInt((int)bmp.PixelFormat);
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Locking in the bitmap's own format copies its pixels unconverted, row padding
            // included.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            int L = bmpData.Stride * bmp.Height;
            byte[] buf = new byte[L];
            Marshal.Copy(ptr, buf, 0, L);
            SaveBuf(buf);
            bmp.UnlockBits(bmpData);
        }
        public DateTime LoadDate()
        {
            // Dates are stored as raw ticks in an Int64.
            return new DateTime(r.ReadInt64());
        }
        public void SaveDate(DateTime dt)
        {
            w.Write(dt.Ticks);
        }
        // Читаем Integer
        public int LoadInt()
        {
            return r.ReadInt32();
        }
        public void SaveInt(int i)
        {
            w.Write(i);
        }
        // Читаем Double
        public double LoadDouble()
        {
            return r.ReadDouble();
        }
        public void SaveDouble(double d)
        {
            w.Write(d);
        }
        // Читаем Byte
        public byte LoadByte()
        {
            return r.ReadByte();
        }
        public void SaveByte(byte b)
        {
            w.Write(b);
        }
        // Читаем Bool
        public bool LoadBool()
        {
            return r.ReadBoolean();
        }
        public void SaveBool(bool b)
        {
            w.Write(b);
        }
        // Читаем Int64
        public Int64 LoadLong()
        {
            return r.ReadInt64();
        }
        public void SaveLong(Int64 b)
        {
            w.Write(b);
        }
    }
}
