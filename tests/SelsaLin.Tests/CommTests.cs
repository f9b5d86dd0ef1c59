/*
 * Tests the general helpers: the value dialog in both placements, MD5 of strings, bytes and whole,
 * head or centre parts of files, file joining and appending, and file-name cleaning. Each test
 * instance gets its own temporary folder, deleted in Dispose. Dialog tests go through Drive, which
 * reaches the open modal form from the idle event of its own message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class CommTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "selsalin-" + Guid.NewGuid().ToString("N"));

        public CommTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Because this method is called File, the class has to be written as System.IO.File inside
        /// this class.
        /// </summary>
        string File(string name, string text)
        {
            string p = Path.Combine(dir, name);
            System.IO.File.WriteAllText(p, text);
            return p;
        }

        // Открывает диалог вызовом show, а из Application.Idle отдает открытую форму действию act
        static FormEditValue Drive(Action show, Action<FormEditValue> act)
        {
            FormEditValue seen = null;
            EventHandler idle = null;
            // ShowDialog blocks in a modal message loop, and Application.Idle fires inside that
            // loop. The handler unsubscribes itself before acting, so act runs only once.
            idle = (s, e) =>
            {
                FormEditValue f = Application.OpenForms.OfType<FormEditValue>().FirstOrDefault();
                // Idle can fire before the form has been shown; those calls are skipped.
                if (f == null || !f.Visible) return;
                Application.Idle -= idle;
                seen = f;
                act(f);
            };
            Application.Idle += idle;
            show();
            // Unsubscribes again in case the form never appeared; seen then stays null.
            Application.Idle -= idle;
            return seen;
        }

        [Fact]
        public void EditValueDialogHandsConfirmedValueToHandler()
        {
            List<string> got = new List<string>();
            string caption = null, initial = null;
            Drive(() => Comm.EditValueShowForm("Caption", "initial", v => got.Add(v), 300), f =>
            {
                TextBox tb = f.Controls.OfType<TextBox>().Single();
                caption = f.Text;
                initial = tb.Text;
                tb.Text = "new value";
                ((Button)f.AcceptButton).PerformClick();
            });
            Assert.Equal("Caption", caption);
            Assert.Equal("initial", initial);
            Assert.Equal(new[] { "new value" }, got);
        }

        [Fact]
        public void DialogByCursorHasMinimumWidthAndCloseCallsNothing()
        {
            List<string> got = new List<string>();
            System.Drawing.Point at = System.Drawing.Point.Empty, cursor = at;
            int width = 0, min = -1;
            // Set before opening, so the form takes this position as its top-left corner.
            Cursor.Position = new System.Drawing.Point(40, 50);
            Drive(() => Comm.EditValueShowFormPosByCursor("C", "v", v => got.Add(v), 0), f =>
            {
                at = f.Location;
                cursor = Cursor.Position;
                width = f.Width;
                min = f.MinimumSize.Width;
                f.Close();
            });
            // Checks that the system kept the requested cursor position, because the location
            // check compares against it.
            Assert.Equal(new System.Drawing.Point(40, 50), cursor);
            Assert.Equal(cursor, at);
            // With a requested width of 0, the form is expected to sit at its minimum width.
            Assert.Equal(min, width);
            // Closing without OK must not call the handler.
            Assert.Empty(got);
        }

        [Fact]
        public void Md5OfStringBytesFileHeadAndCentre()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Comm.GetMD5("abc"));
            Assert.Equal(Comm.GetMD5("abc"), Comm.GetMD5(Encoding.ASCII.GetBytes("abc")));
            string f = File("f.bin", "0123456789");
            // true appends "_" and the file length, here "_10".
            Assert.Equal(Comm.GetMD5("0123456789") + "_10", Comm.GetMD5(f, true));
            Assert.Equal(Comm.GetMD5("0123456789"), Comm.GetMD5(f, false));
            // голова файла: MaxLen байт и длина файла
            Assert.Equal(Comm.GetMD5("0123") + "_10", Comm.GetMD5(f, true, 4));
            // A MaxLen equal to the file length hashes the whole file.
            Assert.Equal(Comm.GetMD5("0123456789"), Comm.GetMD5(f, false, 10));
            // центр файла: (10 - 4) / 2 = 3
            Assert.Equal(Comm.GetMD5("3456") + "_10", Comm.GetMD5InCenterFile(f, true, 4));
            // A MaxLen of 20 exceeds the 10-byte file, so the whole file is hashed.
            Assert.Equal(Comm.GetMD5("0123456789"), Comm.GetMD5InCenterFile(f, false, 20));
            // файл открыт другим читателем, который не разрешает запись
            using (new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(Comm.GetMD5("0123456789"), Comm.GetMD5(f, false));
                Assert.Equal(Comm.GetMD5("0123"), Comm.GetMD5(f, false, 4));
                Assert.Equal(Comm.GetMD5("3456"), Comm.GetMD5InCenterFile(f, false, 4));
            }
        }

        [Fact]
        public void AppendAndUnionFiles()
        {
            // The final "b" makes a copy that stops early show up in the comparison.
            string big = new string('a', 1500) + "b";
            string a = File("a", big), b = File("b", "xyz"), c = Path.Combine(dir, "c");
            // первый файл открыт другим читателем, который не разрешает запись
            using (new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // c gets the contents of a followed by those of b.
                Comm.UnionFiles(a, b, c);
                Assert.Equal(big + "xyz", System.IO.File.ReadAllText(c));
                // Appends the contents of a to the end of b, as the check after the using block
                // shows.
                Comm.AppendFile(a, b);
            }
            Assert.Equal("xyz" + big, System.IO.File.ReadAllText(b));
            // запись на полный диск
            Assert.Throws<IOException>(() => Comm.UnionFiles(a, b, "/dev/full"));
        }

        [Fact]
        public void FileNames()
        {
            // Every invalid file-name character is dropped.
            Assert.Equal("abc.txt", Comm.GetValidFileName("a\\b/:*?\"<>|c.txt"));
            Assert.True(Comm.FileNameIsValid("report 1.txt"));
            Assert.False(Comm.FileNameIsValid("a?.txt"));
            // Only the directory and the last extension are removed.
            Assert.Equal("a.tar", Comm.GetFileName(Path.Combine("dir", "a.tar.gz")));
            Assert.Equal("noext", Comm.GetFileName("noext"));
        }
    }
}
