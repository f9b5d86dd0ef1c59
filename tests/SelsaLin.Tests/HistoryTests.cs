/*
 * Checks the generic undo history: undo, redo and jumps with their comments and events, the length
 * limit dropping the oldest entries, a new record cutting off the redo branch, and ignored
 * out-of-range moves. A theory runs the same undo/redo sequence with four button types. It checks
 * their Enabled state, and for drop-down buttons the listed comments and jumps by clicking an
 * item.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class HistoryTests
    {
        [Fact]
        public void UndoRedoJumpWithCommentsAndEvents()
        {
            // Capacity 10, starting state s0 with comment "start".
            History<string> h = new History<string>(10, "s0", "start");
            List<string> jamps = new List<string>(), undoRedo = new List<string>();
            h.Jamp += (s, el, c) => jamps.Add(el + c);
            h.UndoRedoJamp += (s, el, c) => undoRedo.Add(el + c);
            h.RecHist("s1", "one");
            h.RecHist("s2", "two");

            Assert.Equal("s1", h.Undo());
            Assert.Equal("one", h.ActComment);
            Assert.Equal("s2", h.Redo());
            Assert.Equal("s2", h.Redo()); // дальше некуда
            // JampTo and the ActHistInd setter fire both events, while Undo and Redo fire only
            // UndoRedoJamp; the Redo at the end fired nothing, so there are four entries.
            Assert.Equal("s0", h.JampTo(0));
            h.ActHistInd = 1;
            Assert.Equal("s1", h.ActObject);
            Assert.Equal(new[] { "s0start", "s1one" }, jamps);
            Assert.Equal(new[] { "s1one", "s2two", "s0start", "s1one" }, undoRedo);
            Assert.Equal(new[] { "start", "one", "two" }, h.GetCommentArray());

            // Clear resets to a single entry without firing events.
            h.Clear("c0", "new");
            Assert.Equal(0, h.ActHistInd);
            Assert.Equal(new[] { "new" }, h.GetCommentArray());
            Assert.Equal(4, undoRedo.Count);
            Assert.Equal(10, h.MaxLength);
        }

        [Fact]
        public void LengthLimitsAndRedoBranch()
        {
            History<int> h = new History<int>(3, 0);
            int events = 0;
            h.Jamp += (s, el, c) => events++;
            h.UndoRedoJamp += (s, el, c) => events++;
            for (int i = 1; i <= 3; i++) h.RecHist(i, "r" + i);
            // старейшая запись уходит
            Assert.Equal(new[] { "r1", "r2", "r3" }, h.GetCommentArray());
            Assert.Equal(2, h.ActHistInd);

            h.Undo();
            // A record after an undo replaces the redo branch: r3 gives way to r9.
            h.RecHist(9, "r9");
            Assert.Equal(new[] { "r1", "r2", "r9" }, h.GetCommentArray());
            Assert.Equal(9, h.ActObject);

            h.JampTo(1);
            h.MaxLength = 2;
            Assert.Equal(new[] { "r2", "r9" }, h.GetCommentArray());
            // Shrinking to 2 drops r1; the current object 2 is kept, now at index 0.
            Assert.Equal(2, h.ActObject);

            events = 0;
            // Index 5 is out of range and -1 is below 0; neither moves the history nor fires an
            // event.
            h.JampTo(5);
            h.ActHistInd = -1;
            Assert.Equal(0, h.ActHistInd);
            Assert.Equal(0, events);
            // A length of 0 throws and leaves the history as it was.
            Assert.ThrowsAny<Exception>(() => h.MaxLength = 0);
            Assert.Equal(2, h.GetCommentArray().Length);
        }

        [Theory]
        [InlineData(typeof(Button))]
        [InlineData(typeof(ToolStripButton))]
        [InlineData(typeof(ToolStripDropDownButton))]
        [InlineData(typeof(ToolStripSplitButton))]
        public void ButtonsFollowUndoRedoState(Type type)
        {
            // dynamic lets Enabled work on both Control and ToolStripItem.
            dynamic undo = Activator.CreateInstance(type);
            dynamic redo = Activator.CreateInstance(type);
            // Casting to object keeps constructor overload resolution static instead of dynamic.
            History<int> h = new History<int>(10, 0, (object)undo, (object)redo, "zero");
            Assert.False(undo.Enabled);
            Assert.False(redo.Enabled);
            h.RecHist(1, "one");
            h.RecHist(2, "two");
            Assert.True(undo.Enabled);
            Assert.False(redo.Enabled);
            h.Undo();
            Assert.True(redo.Enabled);
            h.Undo();
            Assert.False(undo.Enabled);

            if (undo is ToolStripDropDownItem)
            {
                ToolStripItemCollection items = ((ToolStripDropDownItem)redo).DropDownItems;
                // At index 0 the redo list shows later states from the nearest one; clicking "two"
                // jumps to index 2.
                Assert.Equal(new[] { "one", "two" }, new[] { items[0].Text, items[1].Text });
                items[1].PerformClick();
                Assert.Equal(2, h.ActHistInd);
                items = ((ToolStripDropDownItem)undo).DropDownItems;
                // The undo list runs from the nearest earlier state, so "zero" comes last;
                // clicking it returns to index 0.
                Assert.Equal(new[] { "one", "zero" }, new[] { items[0].Text, items[1].Text });
                items[1].PerformClick();
                Assert.Equal(0, h.ActHistInd);
            }
        }
    }
}
