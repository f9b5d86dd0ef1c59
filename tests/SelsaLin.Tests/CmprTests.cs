/*
 * Checks gzip compression round trips for byte buffers and Unicode text, and that null, empty and
 * compressed-empty input decompress to an empty array.
 */
using System.Text;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class CmprTests
    {
        [Fact]
        public void BuffersAndTextRoundTrip()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 3000) + "tail");
            byte[] packed = Cmpr.Compress(data);
            Assert.True(packed.Length < data.Length);
            // 0x1F 0x8B is the gzip header signature.
            Assert.Equal(new byte[] { 0x1F, 0x8B }, new[] { packed[0], packed[1] });
            Assert.Equal(data, Cmpr.Decompress(packed));
            Assert.Equal("Текст", Cmpr.DecompressText(Cmpr.CompressText("Текст")));
        }

        [Fact]
        public void NullOrEmptyDecompressesToEmpty()
        {
            Assert.Empty(Cmpr.Decompress(null));
            Assert.Empty(Cmpr.Decompress(new byte[0]));
            Assert.Empty(Cmpr.Decompress(Cmpr.Compress(new byte[0])));
        }
    }
}
