/*
 * Checks the range collection: adding, indexing, replacing and clearing ranges.
 */
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class DiapValueTests
    {
        [Fact]
        public void RangesAddIndexCountClear()
        {
            DiapCollection<int> d = new DiapCollection<int>();
            d.Add(1, 5);
            d.Add(3, 4);
            // Overlapping ranges stay separate entries.
            Assert.Equal(2, d.Count);
            Assert.Equal(3, d[1].st);
            Assert.Equal(4, d[1].en);
            DiapItem<int> item = new DiapItem<int>(7, 9);
            d[0] = item;
            item.st = 0;
            // Changing item after storing it leaves d[0] at 7, so the collection keeps its own
            // copy.
            Assert.Equal(7, d[0].st);
            d.Clear();
            Assert.Equal(0, d.Count);
        }
    }
}
