/*
 * Models a tree of named records, each with an extension supplied by its subclass; a record is a
 * directory exactly when its Items list is non-null. Trees are saved to and rebuilt from an
 * EStream recursively, and the static LoadRec factory chooses the concrete subclass for each child
 * from the extension stored in front of it. Around the tree sit path building and lookup,
 * case-insensitive searches by extension, generation of unused names, and copying or moving
 * children between directories, where callbacks decide how duplicates are handled and observe each
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaLin
{
    /// <summary>
    /// Создает запись подкласса DBItem по расширению Ext из потока
    /// </summary>
    public delegate DBItem LoadRecDelegate(EStream st, string Ext, DBItem Parent);

    public abstract class DBItem : IComparable<DBItem>
    {
        /// <summary>
        /// Must be assigned before the stream constructor runs. It is called once per stored child,
        /// with the stream positioned just after that child's extension, and must read the rest of
        /// the child.
        /// </summary>
        public static LoadRecDelegate LoadRec;

        public DBItem Parent = null;
        public string Name = "";
        /// <summary>
        /// Directory status is stored only here: null means a leaf, and a list, even an empty one,
        /// means a directory.
        /// </summary>
        public List<DBItem> Items = null;

        public abstract string Ext { get; }

        public bool IsDirectory
        {
            get { return (Items != null); }
            set
            {
                // Setting true always installs a fresh empty list, so any existing children are
                // dropped; setting false drops them as well.
                if (value) Items = new List<DBItem>();
                else Items = null;
            }
        }
        public string NameExt
        {
            get
            {
                return Name + "." + Ext;
            }
        }
        public string FullPath
        {
            get
            {
                // Walks the parents up to the root, prefixing each one with a backslash. Example:
                // a root "Db" with Ext "x" and a child "a" with Ext "y" gives "Db.x\a.y".
                if (Parent == null) return NameExt;                
                DBItem db = Parent;
                string RecNameExt = this.NameExt;
                while (db != null)
                {
                    RecNameExt = db.NameExt + "\\" + RecNameExt;
                    db = db.Parent;
                }
                return RecNameExt;
            }
        }
        public string FPath
        {
            get
            {
                // Same walk as FullPath but with bare names, so the same example gives "Db\a".
                if (Parent == null) return Name;
                DBItem db = Parent;
                string RecPath = this.Name;
                while (db != null)
                {
                    RecPath = db.Name + "\\" + RecPath;
                    db = db.Parent;
                }
                return RecPath;
            }
        }

        // Создаем запись
        public DBItem(string Name, bool IsDirectory, DBItem Parent)
        {
            this.Name = Name;
            this.Parent = Parent;
            // Assigned last so that a directory starts with an empty children list.
            this.IsDirectory = IsDirectory;
        }
        // Сравнение записей
        public int CompareTo(DBItem rec)
        {
            // true.CompareTo(false) is 1, so negating it puts directories before non-directories.
            // Ties are broken by the upper-cased NameExt, which makes the order case-insensitive.
            int m = IsDirectory.CompareTo(rec.IsDirectory) * -1;
            if (m != 0) return m;
            return NameExt.ToUpper().CompareTo(rec.NameExt.ToUpper());
        }
        // Создаем запись из потока
        public DBItem(EStream st, DBItem Parent)
        {
            // Reads in the order Save writes: name, directory flag, and for directories the child
            // count followed by each child's extension and data. The record's own extension is not
            // read here; whoever reads the record reads it first, as this loop does for each
            // child.
            if (LoadRec == null) throw new Exception("Не указана статическая функция для загрузки записей по расширениям 'LoadRec'");
            this.Parent = Parent;
            Name = st.LoadStr();
            bool bDir = st.LoadBool();
            if (bDir)
            {
                IsDirectory = true;
                int cnt = st.LoadInt(); // Количество дочерних элементов
                for (int i = 0; i < cnt; i++)
                {
                    string ext = st.LoadStr();
                    Items.Add(LoadRec(st, ext, this));
                }
            }
        }

        // Функция для сохранения базы записей в поток
        public virtual void Save(EStream st)
        {
            st.SaveStr(Name);
            st.SaveBool(IsDirectory);
            if (IsDirectory)
            {
                // Writing Ext before each child lets the loader pick the subclass through LoadRec
                // before the child's own fields are read.
                st.SaveInt(Items.Count);
                for (int i = 0; i < Items.Count; i++)
                {
                    st.SaveStr(Items[i].Ext);
                    Items[i].Save(st);
                }
            }
        }

        // Получить записи по расширению
        public List<DBItem> GetRecords(string[] ExtToFind)
        {
            List<DBItem> ret = new List<DBItem>();
            // Searches only the direct children of this record.
            FindRecords(ExtToFind, false, null, this, ret);
            return ret;
        }
        // Получить все записи по расширению
        public List<DBItem> GetAllRecords(string[] ExtToFind)
        {
            List<DBItem> ret = new List<DBItem>();
            FindRecords(ExtToFind, true, null, this, ret);
            return ret;
        }
        public List<DBItem> GetAllRecords(string[] ExtToFind, string[] ExcludeDirectoriesFullPath)
        {
            List<DBItem> ret = new List<DBItem>();
            FindRecords(ExtToFind, true, ExcludeDirectoriesFullPath, this, ret);
            return ret;
        }
        void FindRecords(string[] ExtToFind, bool FindInSubDirectories, string[] ExcludeDirFullPath, DBItem dir, List<DBItem> ret)
        {
            // Compares the FullPath of the directory being scanned, ignoring case. An excluded
            // directory's contents are skipped, but the directory itself can still be added by its
            // parent's loop. Excluding the starting record gives an empty result.
            if (ExcludeDirFullPath != null)
                for (int j = 0; j < ExcludeDirFullPath.Length; j++)
                    if (dir.FullPath.ToUpper() == ExcludeDirFullPath[j].ToUpper()) return;

            // Requires dir to be a directory, since Items is used without a check.
            for (int i = 0; i < dir.Items.Count; i++)
            {
                bool AddedRec = true;
                // A null ExtToFind accepts every child; otherwise the child's Ext must match one
                // of the entries, ignoring case.
                if (ExtToFind != null)
                {
                    AddedRec = false;
                    for (int j = 0; j < ExtToFind.Length; j++)
                        if (dir.Items[i].Ext.ToUpper() == ExtToFind[j].ToUpper())
                        {
                            AddedRec = true;
                            break;
                        }
                }
                // Recursion runs before the directory itself is added, so descendants come before
                // their directory in the result. Subdirectories are searched even when their own
                // extension does not match.
                if (FindInSubDirectories)
                    if (dir.Items[i].IsDirectory)
                        FindRecords(ExtToFind, FindInSubDirectories, ExcludeDirFullPath, dir.Items[i], ret);

                if (AddedRec)
                    ret.Add(dir.Items[i]);
            }
        }
        // Получить вложенные каталоги
        public List<DBItem> GetDirectories(bool FindInSubDirectories)
        {
            return GetDirectories(null, FindInSubDirectories, null);
        }
        public List<DBItem> GetDirectories(string[] ExtToFind, bool FindInSubDirectories, string[] ExcludeDirectoriesFullPath)
        {
            List<DBItem> ret = new List<DBItem>();
            FindRecords(ExtToFind, FindInSubDirectories, ExcludeDirectoriesFullPath, this, ret);
            // Non-directories are removed after the search. Stepping i back keeps the element that
            // shifted into the removed slot from being skipped.
            for (int i = 0; i < ret.Count; i++)
                if (!(ret[i].IsDirectory))
                {
                    ret.RemoveAt(i);
                    i--;
                }
            return ret;
        }

        public int IndexOfRecord(string Name, string Ext)
        {
            return IndexOfRecord(Name + "." + Ext);
        }
        public int IndexOfRecord(string RecNameExt)
        {
            // Returns the first child whose NameExt equals the argument ignoring case, or -1 if
            // none does. This record must be a directory.
            RecNameExt = RecNameExt.ToUpper();
            for (int i = 0; i < Items.Count; i++)
                if (RecNameExt == Items[i].NameExt.ToUpper()) return i;
            return -1;
        }
        public string GetUnicName(string srsName, string ext)
        {
            // Example: for "Doc(3)" the suffix parses to 3, so the base becomes "Doc" and j starts
            // at 3. "Doc(3)" is returned if no child "Doc(3).ext" exists; otherwise "Doc(4)",
            // "Doc(5)" and so on are tried. For "Doc" the candidates are "Doc", "Doc(1)", "Doc(2)"
            // and onward.
            int j = 0;
            string newName = srsName;
            // srsName must be non-empty, because its last character is read directly.
            if (srsName[srsName.Length - 1] == ')')
            {
                int in1 = srsName.LastIndexOf('(');
                // Requires at least one character between the parentheses. A name that is only a
                // suffix, such as "(5)", keeps its full text as the base because the trimmed
                // prefix is empty, so its next candidate is "(5)(1)".
                if((in1 != -1) && (in1 < srsName.Length - 2))
                {
                    int n1 = 0;
                    if(int.TryParse(srsName.Substring(in1 + 1, srsName.Length - in1 - 2), out n1))
                    {
                        string s1 = srsName.Substring(0, in1).Trim();
                        if (s1 != "")
                        {
                            srsName = s1;
                            j = n1;                            
                        }
                    }
                }
            }

            while (true)
            {
                // Each candidate is checked against this record's children with the given
                // extension, ignoring case.
                int n = IndexOfRecord(newName, ext);
                if (n == -1) break;
                j++;
                newName = srsName + "(" + j.ToString() + ")";
            }
            return newName;
        }

        public static DBItem GetItemByPath(string fullPath, DBItem db)
        {
            DBItem curDb = db;
            // The path uses the FullPath format relative to db: the first segment must equal db's
            // NameExt, and each later segment names a child by NameExt, both ignoring case.
            // "Db.x\a.y" returns the child a.y, and "Db.x" alone returns db.
            string[] splName = fullPath.Split('\\');
            if (splName[0].ToUpper() != db.NameExt.ToUpper())
                return null;

            for (int j = 1; j < splName.Length; j++)
            {
                int i = curDb.IndexOfRecord(splName[j]);
                if (i == -1) return null;
                curDb = curDb.Items[i];
            }
            return curDb;
        }

        /// <summary>
        /// In CopyItems, NotReplase skips the incoming item and Replace removes the existing record
        /// so the incoming one takes its place. AppendItems merges the incoming directory's
        /// children into the existing one.
        /// </summary>
        public enum ActionWithDupl { NotReplase, Replace, AppendItems }
        public delegate ActionWithDupl GetActionWithDuplDelegate(DBItem oldItem, DBItem newItem);        
        public enum MoveAction { Add, Replace, AppendItems };

        public delegate void OnMoveDelegate(DBItem MoveItem, MoveAction Action);

        // Возвращает список перемещенных элементов
        public List<int> MoveItems(List<int> moveIndList, DBItem destDir,
            GetActionWithDuplDelegate GetActionWithDupl, OnMoveDelegate AfterMoveItemEvent)
        {
            return CopyItems(moveIndList, destDir, GetActionWithDupl, null, AfterMoveItemEvent, true);
        }
        // Возвращает список перемещенных элементов
        public List<int> CopyItems(List<int> moveIndList, DBItem destDir,
            GetActionWithDuplDelegate GetActionWithDupl, OnMoveDelegate AfterCopyItemEvent)
        {
            return CopyItems(moveIndList, destDir, GetActionWithDupl, null, AfterCopyItemEvent, false);
        }
        // Возвращает список перемещенных элементов
        public List<int> MoveItems(List<int> moveIndList, DBItem destDir,
            GetActionWithDuplDelegate GetActionWithDupl, OnMoveDelegate BeforeMoveItemEvent,
            OnMoveDelegate AfterMoveItemEvent)
        {
            return CopyItems(moveIndList, destDir, GetActionWithDupl, BeforeMoveItemEvent,
                AfterMoveItemEvent, true);
        }
        // Возвращает список перемещенных элементов
        public List<int> CopyItems(List<int> moveIndList, DBItem destDir,
            GetActionWithDuplDelegate GetActionWithDupl, OnMoveDelegate BeforeCopyItemEvent,
            OnMoveDelegate AfterCopyItemEvent)
        {
            return CopyItems(moveIndList, destDir, GetActionWithDupl, BeforeCopyItemEvent,
                AfterCopyItemEvent, false);
        }

        /// <summary>
        /// Indices in moveIndList refer to srcDir.Items as it was at the call. Removals from the
        /// source are deferred to the end so those indices stay valid during the loop. The returned
        /// list holds the indices of the items that were fully placed.
        /// </summary>
        List<int> CopyItems(List<int> moveIndList, DBItem destDir,
            GetActionWithDuplDelegate GetActionWithDupl, OnMoveDelegate BeforeMoveItemEvent,
            OnMoveDelegate AfterMoveItemEvent, bool bMove)
        {
            DBItem srcDir = this;
            if (!srcDir.IsDirectory) throw new Exception("Элемент из которого переносятся дочерние элементы не является каталогом");
            if (!destDir.IsDirectory) throw new Exception("Элемент в который переносятся дочерние элементы не является каталогом");
            
            List<int> retList = new List<int>();
            List<DBItem> moveDBList = new List<DBItem>();
            for (int i = 0; i < moveIndList.Count; i++)
            {
                int mind = moveIndList[i];
                DBItem mDb = srcDir.Items[mind];                
                int newInd = destDir.IndexOfRecord(mDb.NameExt);
                bool appendToOldDir = false;
                bool bResolved = true;
                if (newInd!= -1)//Такой элемент уже есть (каталог, файл)
                {                    
                    DBItem oldDb = destDir.Items[newInd];
                    // The callback runs only when destDir already has a child with the same
                    // NameExt, ignoring case. Any result other than AppendItems or Replace skips
                    // the item, and no events fire for it.
                    ActionWithDupl AWD = GetActionWithDupl(oldDb, mDb);
                    if (AWD == ActionWithDupl.AppendItems)// Переносим дочерние объекты
                    {
                        bResolved = false;
                        List<int> mList = new List<int>();
                        for (int j = 0; j < mDb.Items.Count; j++) mList.Add(j);
                        // Recurses with the incoming record as the source and the existing one as
                        // the destination, reusing the same callbacks and mode. The item counts as
                        // resolved only if every child was placed. A partly merged directory is
                        // left out of the result and, when moving, stays in the source holding the
                        // children that did not go.
                        List<int> rList = mDb.CopyItems(mList, oldDb, GetActionWithDupl, BeforeMoveItemEvent, AfterMoveItemEvent, bMove);                        
                        if (rList.Count == mList.Count) bResolved = true;
                        appendToOldDir = true;
                    }
                    else if (AWD == ActionWithDupl.Replace)// Заменяем старый
                    {
                        destDir.Items.RemoveAt(newInd);
                    }
                    else continue;
                }
                if (!appendToOldDir)
                {
                    // The before-event fires only when the record itself is inserted, as Add or
                    // Replace, never for merges.
                    if (BeforeMoveItemEvent != null) BeforeMoveItemEvent(mDb, newInd == -1 ? MoveAction.Add : MoveAction.Replace);
                    // The record is not cloned: the same instance goes into destDir with its
                    // Parent reassigned. In copy mode it therefore also stays in srcDir.Items
                    // while its Parent points at destDir.
                    mDb.Parent = destDir;
                    destDir.Items.Add(mDb);
                }
                if (bResolved)
                {
                    retList.Add(mind);
                    moveDBList.Add(mDb);
                }

                // The after-event fires for every item that was not skipped, including merges that
                // were not fully resolved.
                if (AfterMoveItemEvent != null)
                {
                    MoveAction ma = MoveAction.Add;
                    if (newInd != -1) ma = appendToOldDir ? MoveAction.AppendItems : MoveAction.Replace;
                    AfterMoveItemEvent(mDb, ma);
                }                
            }
            if (moveDBList.Count > 0)
            {
                // Sorting uses CompareTo, so directories come first, followed by case-insensitive
                // name order. It runs only when at least one item was resolved.
                destDir.Items.Sort();
                if (bMove)
                    for (int i = 0; i < moveDBList.Count; i++)
                    {
                        // Removes by reference rather than by index, because indices shift after
                        // each removal.
                        srcDir.Items.Remove(moveDBList[i]);
                    }
            }
            return retList;
        }

        public override string ToString()
        {
            return this.FullPath;
        }
    }
}
