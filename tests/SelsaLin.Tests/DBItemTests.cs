/*
 * Builds a small folder tree from a caller subclass and checks saving and loading through the
 * LoadRec factory, queries by extension, path and name, sorting, unique-name generation, and
 * copying or moving items with duplicate handling and events. The tree is Root[Docs[a.txt, b.doc,
 * Sub[c.txt]], x.txt, Pics.gal[p.png]]; the constructor rebuilds it for every test. Dump flattens
 * a tree into text, so a whole structure can be compared in one assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelsaLin;
using Xunit;

namespace SelsaLin.Tests
{
    public class DBItemTests
    {
        // Подкласс вызывающей стороны: расширение хранится в записи
        class Rec : DBItem
        {
            readonly string ext;
            /// <summary>
            /// The "dir" and "gal" extensions make folders; every other extension makes a record.
            /// The record adds itself to its parent, so construction order sets the child order.
            /// </summary>
            public Rec(string name, string ext, DBItem parent) : base(name, ext == "dir" || ext == "gal", parent)
            {
                this.ext = ext;
                if (parent != null) parent.Items.Add(this);
            }
            /// <summary>
            /// Loading constructor: the base reads the record from the stream, and the extension
            /// comes from whoever calls LoadRec.
            /// </summary>
            public Rec(EStream st, string ext, DBItem parent) : base(st, parent) { this.ext = ext; }
            public override string Ext { get { return ext; } }
        }

        Rec root, docs, a, b, sub, c, x, pics, p;

        public DBItemTests()
        {
            // LoadRec is static, so every test sets it again; loading uses it to create each
            // record.
            DBItem.LoadRec = (st, ext, parent) => new Rec(st, ext, parent);
            root = new Rec("Root", "dir", null);
            docs = new Rec("Docs", "dir", root);
            a = new Rec("a", "txt", docs);
            b = new Rec("b", "doc", docs);
            sub = new Rec("Sub", "dir", docs);
            c = new Rec("c", "txt", sub);
            x = new Rec("x", "txt", root);
            pics = new Rec("Pics", "gal", root);
            p = new Rec("p", "png", pics);
        }

        /// <summary>
        /// Writes name and extension, "&lt;" and the parent's name, and for folders the children in
        /// brackets, recursing through Dump.
        /// </summary>
        static string Dump(DBItem d)
        {
            string s = d.NameExt + (d.Parent == null ? "" : "<" + d.Parent.Name);
            if (d.IsDirectory)
                s += "[" + string.Join(",", d.Items.ConvertAll(Dump)) + "]";
            return s;
        }

        [Fact]
        public void SavedTreeLoadsBackThroughLoadRec()
        {
            string f = Path.GetTempFileName();
            EStream st = new EStream(f);
            st.OpenSave();
            root.Save(st);
            st.Close();
            st = new EStream(f);
            st.OpenLoad();
            // The root's extension is passed in rather than read, while children come back with
            // their own extensions and parent links.
            DBItem loaded = DBItem.LoadRec(st, "dir", null);
            st.Close();
            File.Delete(f);
            Assert.Equal("Root.dir[Docs.dir<Root[a.txt<Docs,b.doc<Docs,Sub.dir<Docs[c.txt<Sub]],x.txt<Root,Pics.gal<Root[p.png<Pics]]",
                Dump(loaded));
        }

        [Fact]
        public void QueriesFindRecordsFoldersAndPaths()
        {
            // Only the direct records of root, so x alone.
            Assert.Equal(new DBItem[] { x }, root.GetRecords(new[] { "txt" }));
            // Recursive and case-insensitive on the extension; the order a, c, x is depth-first,
            // with a folder's contents before its later siblings.
            Assert.Equal(new DBItem[] { a, c, x }, root.GetAllRecords(new[] { "TXT" }));
            Assert.Equal(new DBItem[] { docs, pics }, root.GetDirectories(false));
            // A recursive listing puts Sub before its parent Docs.
            Assert.Equal(new DBItem[] { sub, docs, pics }, root.GetDirectories(true));
            // Index in root.Items (docs 0, x 1, pics 2); the name match ignores case.
            Assert.Equal(1, root.IndexOfRecord("X", "txt"));
            Assert.Equal(-1, root.IndexOfRecord("x.doc"));
            Assert.Equal("Root.dir\\Docs.dir\\Sub.dir\\c.txt", c.FullPath);
            // FullPath joins names with extensions using backslashes; FPath leaves out the
            // extensions.
            Assert.Equal("Root\\Docs\\Sub\\c", c.FPath);
            // The path starts with the starting item's own name and ignores case.
            Assert.Same(c, DBItem.GetItemByPath("root.DIR\\docs.dir\\Sub.dir\\C.txt", root));
            // "a" is taken by a.txt, so "(1)" is added; with .doc the name is free.
            Assert.Equal("a(1)", docs.GetUnicName("a", "txt"));
            Assert.Equal("a", docs.GetUnicName("a", "doc"));
            List<DBItem> l = new List<DBItem> { x, b, pics, a, docs };
            l.Sort();
            // Folders come first, then records, each by name.
            Assert.Equal(new DBItem[] { docs, pics, a, b, x }, l);
        }

        [Fact]
        public void QueryRules()
        {
            // исключенный каталог пропускается со всем поддеревом
            Assert.Equal(new DBItem[] { a, x }, root.GetAllRecords(new[] { "txt" }, new[] { "root.dir\\docs.dir\\sub.dir" }));
            // Excluding the root itself leaves nothing.
            Assert.Empty(root.GetAllRecords(null, new[] { "Root.dir" }));
            // каталоги фильтруются по расширению
            Assert.Equal(new DBItem[] { pics }, root.GetDirectories(new[] { "gal" }, true, null));
            // The wrong first segment and a missing last segment both give null.
            Assert.Null(DBItem.GetItemByPath("Other.dir\\Docs.dir", root));
            Assert.Null(DBItem.GetItemByPath("Root.dir\\Docs.dir\\none.txt", root));
            // суффикс "(n)" продолжается
            new Rec("a(1)", "txt", docs);
            Assert.Equal("a(2)", docs.GetUnicName("a", "txt"));
            // Passing "a(1)" continues the counter to a(2) instead of adding a second suffix.
            Assert.Equal("a(2)", docs.GetUnicName("a(1)", "txt"));
        }

        [Fact]
        public void CopyAndMoveWithEvents()
        {
            List<string> before = new List<string>(), after = new List<string>();
            // Index 1 of root.Items is x; the result lists the indices that were copied, and the
            // before and after events both report mode Add.
            List<int> done = root.CopyItems(new List<int> { 1 }, pics, (o, n) => DBItem.ActionWithDupl.Replace,
                (d, m) => before.Add(d.Name + m), (d, m) => after.Add(d.Name + m));
            Assert.Equal(new[] { 1 }, done);
            Assert.Equal(new[] { "xAdd" }, before);
            Assert.Equal(new[] { "xAdd" }, after);
            Assert.Same(pics, x.Parent);
            Assert.Contains(x, root.Items);
            // After copying, x is expected in both lists, with Parent set to pics and placed after
            // p.
            Assert.Equal(new DBItem[] { p, x }, pics.Items);

            // Indices 0 and 2 of docs are a and Sub; a null event handler is allowed.
            done = docs.MoveItems(new List<int> { 0, 2 }, pics, (o, n) => DBItem.ActionWithDupl.Replace, null);
            Assert.Equal(new[] { 0, 2 }, done);
            Assert.Equal(new DBItem[] { b }, docs.Items);
            // The expected order matches folders first, then names.
            Assert.Equal(new DBItem[] { sub, a, p, x }, pics.Items);
        }

        [Fact]
        public void DuplicatesAreSkippedReplacedOrMerged()
        {
            Rec dst = new Rec("Dst", "dir", null);
            Rec oldA = new Rec("a", "txt", dst);
            Rec oldSub = new Rec("Sub", "dir", dst);
            Rec d = new Rec("d", "txt", oldSub);
            List<string> after = new List<string>();
            DBItem.OnMoveDelegate ev = (i, m) => after.Add(i.Name + m);

            // NotReplase copies nothing, returns an empty list, fires no event and keeps the old
            // a.
            Assert.Empty(docs.CopyItems(new List<int> { 0 }, dst, (o, n) => DBItem.ActionWithDupl.NotReplase, ev));
            Assert.Same(oldA, dst.Items[0]);
            Assert.Empty(after);

            Assert.Equal(new[] { 0 }, docs.CopyItems(new List<int> { 0 }, dst, (o, n) => DBItem.ActionWithDupl.Replace, ev));
            // Replace removes the old a, adds the new one after oldSub and reports mode Replace.
            Assert.Equal(new DBItem[] { oldSub, a }, dst.Items);
            Assert.Equal(new[] { "aReplace" }, after);

            after.Clear();
            // Moving Sub onto an existing Sub with AppendItems merges the children: c goes to
            // oldSub ("cAdd"), then Sub itself reports AppendItems.
            Assert.Equal(new[] { 2 }, docs.MoveItems(new List<int> { 2 }, dst, (o, n) => DBItem.ActionWithDupl.AppendItems, ev));
            Assert.Equal(new DBItem[] { c, d }, oldSub.Items);
            Assert.Same(oldSub, c.Parent);
            Assert.Equal(new[] { "cAdd", "SubAppendItems" }, after);
            Assert.Equal(new DBItem[] { a, b }, docs.Items);

            // Copying from a record, or into a record, must throw.
            Assert.ThrowsAny<Exception>(() => a.CopyItems(new List<int>(), dst, null, null));
            Assert.ThrowsAny<Exception>(() => docs.CopyItems(new List<int>(), a, null, null));
        }
    }
}
