/*
 * Wraps GZip so that byte arrays and strings can be compressed into gzip-format byte arrays in
 * memory and restored from them. The text helpers encode with UTF-16 (Encoding.Unicode) before
 * compressing and decode the same way afterwards, so text must go through the matching pair.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SelsaLin
{
    /// <summary>
    /// Сжатие и распаковка
    /// </summary>
    public class Cmpr
    {
        /// <summary>
        /// Сжать буфер
        /// </summary>
        /// <param name="buf">буфер</param>
        /// <returns>сжатый буфер</returns>
        public static byte[] Compress(byte[] buf)
        {
            using (MemoryStream sourceStream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream stays usable after the GZipStream closes.
                // Close must come before ToArray, because the final block and the gzip footer are
                // written only on close.
                using (GZipStream targetStream = new GZipStream(sourceStream, CompressionMode.Compress, true))
                {
                    targetStream.Write(buf, 0, buf.Length);
                    targetStream.Close();
                    return sourceStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Разжать буфер
        /// </summary>
        /// <param name="buf">буфер</param>
        /// <returns>распакованный буфер</returns>
        public static byte[] Decompress(byte[] buf)
        {
            // Null or empty input returns this empty array without creating a decompressor.
            byte[] b = new byte[0];
            if (buf == null || buf.Length == 0)
                return b;
            MemoryStream s1 = new MemoryStream();
            s1.Write(buf, 0, buf.Length);
            s1.Position = 0;
            using (GZipStream s2 = new GZipStream(s1, CompressionMode.Decompress))
            {
                byte[] b1 = new byte[512];
                bool first = true;
                // Output grows by Array.Resize after each read of up to 512 bytes. A zero-byte
                // first read does not end the loop, so a second read decides.
                while (true)
                {
                    int n = s2.Read(b1, 0, b1.Length);
                    if (n == 0 && !first)
                        break;
                    first = false;
                    Array.Resize(ref b, b.Length + n);
                    Array.Copy(b1, 0, b, b.Length - n, n);
                }
            }
            return b;
        }

        /// <summary>
        /// Сжимает строку
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static byte[] CompressText(string text)
        {
            // Encoding.Unicode uses two bytes per char, so "ab" becomes 4 bytes before
            // compression.
            return Compress(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// Распаковывает строку
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string DecompressText(byte[] buf)
        {
            return Encoding.Unicode.GetString(Decompress(buf));
        }
    }
}
