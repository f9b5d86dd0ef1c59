using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelsaLin
{
    // класс "История" - записывает выполненные действия над некоторым объектом, позволяет выполнять смену истории назад и вперёд
    public class History<T>
    {

        /// <summary>
        /// Максимальный размер истории
        /// </summary>
        public int MaxLength
        {
            set
            {
                // A size below 1 throws before any entry is trimmed.
                if (value < 1) throw new Exception("Ошибка объекта истории: Максимальный размер истории не может быть меньше 1");
                maxLen = value;
                if (hst.Count > maxLen)
                {  // удаляем наиболее ранние записи из истории, превышающие maxLength
                    // Drop the n oldest entries and shift the active index by the same amount so
                    // it keeps pointing at the same entry. Example: 5 entries, actH 4, new size 3:
                    // n is 2, entries 0 and 1 go, actH becomes 2.
                    int n = hst.Count - maxLen;
                    actH -= n;
                    // If the active entry itself was among the removed ones, the oldest remaining
                    // entry becomes active.
                    if (actH < 0) actH = 0;
                    hst.RemoveRange(0, n);
                    cmt.RemoveRange(0, n);

                    // перекрашиваем кнопки (undo - и redo-) в соответствии с состоянием объекта
                    SetEnableButtons();
                }
            }
            get
            {
                return maxLen;
            }
        }
       
        #region ActH

        /// <summary>
        /// Получение и установка активной позиции (индекса) истории
        /// </summary>
        public int ActHistInd
        {
            set
            {
                // JampTo ignores out-of-range values, so this setter can leave the index
                // unchanged, and events fire only on a real move.
                JampTo(value);
            }
            get
            {
                return actH;
            }
        }

        #endregion


        #region ActObject

        /// <summary>
        /// Получение активного (выбранного) объекта в истории
        /// </summary>
        public T ActObject
        {
            get
            {
                // The history always holds at least one entry, since every constructor and Clear
                // add one, so actH indexes a valid element.
                return hst[actH];
            }
        }

        #endregion


        #region UndoIsVisible

        /// <summary>
        /// Показывает, можно ли выполнить undo (перемещение назад) в истории
        /// </summary>
        public bool UndoIsVisible
        {
            get
            {
                // Undo is possible whenever the active entry is not the first one.
                return (actH > 0);
            }
        }

        #endregion


        #region RedoIsVisible

        /// <summary>
        /// Показывает, можно ли выполнить redo (перемещение вперёд) в истории
        /// </summary>
        public bool RedoIsVisible
        {
            get
            {
                // Redo is possible only while entries recorded after the active one remain.
                return (actH < hst.Count - 1);
            }
        }

        #endregion


        #region PRIVATE

        /// <summary>
        /// hst and cmt are parallel lists: every removal or insertion is applied to both at the
        /// same indices, so comment i always belongs to object i.
        /// </summary>
        List<T> hst = new List<T>();             // лента истории

        List<string> cmt = new List<string>();   // список комментариев к записям в истории

        int maxLen = 100;                        // максимальный размер истории

        /// <summary>
        /// Starts at 0, pointing at the entry added by the constructor.
        /// </summary>
        int actH;                                // активная позиция (индекс) в истории
      
        #endregion


        /// <summary>
        /// Конструктор истории, принимает параметры:
        /// MaxLen - максимальный размер истории
        /// ActObj - начальная запись в истории
        /// ButtonUndo - кнопка Undo
        /// ButtonRedo - кнопка Redo
        /// </summary>
        public History(int MaxLen, T ActObj) 
        {
            maxLen = MaxLen;
            hst.Add(ActObj);
            cmt.Add("");
        }
        public History(int MaxLen, T ActObj, object ButtonUndo, object ButtonRedo)
        {
            maxLen = MaxLen;
            hst.Add(ActObj);
            btnUndo = ButtonUndo;
            btnRedo = ButtonRedo;
            // SetEnableButtons runs before the comment is added; this works because with a single
            // entry and actH 0 neither drop-down loop reads a comment.
            SetEnableButtons();
            cmt.Add("");
        }
        public History(int MaxLen, T ActObj, string Comment)
        {
            maxLen = MaxLen;
            hst.Add(ActObj);
            cmt.Add(Comment);
        }
        public History(int MaxLen, T ActObj, object ButtonUndo, object ButtonRedo, string Comment)
        {
            maxLen = MaxLen;
            hst.Add(ActObj);
            btnUndo = ButtonUndo;
            btnRedo = ButtonRedo;
            SetEnableButtons();
            cmt.Add(Comment);
        }


        #region SetButtons

        /// <summary>
        /// Раскрашивает кнопки (undo - и redo-) в соответствии с состоянием записей истории
        /// </summary>
        void SetEnableButtons()
        {
            // Types are compared exactly, so a control derived from one of these four classes, or
            // any other object, is left untouched.
            if (btnUndo != null)
            {
                if (btnUndo.GetType() == typeof(Button)) ((Button)btnUndo).Enabled = UndoIsVisible;
                if (btnUndo.GetType() == typeof(ToolStripButton)) ((ToolStripButton)btnUndo).Enabled = UndoIsVisible;
                if (btnUndo.GetType() == typeof(ToolStripDropDownButton)) ((ToolStripDropDownButton)btnUndo).Enabled = UndoIsVisible;
                if (btnUndo.GetType() == typeof(ToolStripSplitButton)) ((ToolStripSplitButton)btnUndo).Enabled = UndoIsVisible;
            }
            if (btnRedo != null)
            {
                if (btnRedo.GetType() == typeof(Button)) ((Button)btnRedo).Enabled = RedoIsVisible;
                if (btnRedo.GetType() == typeof(ToolStripButton)) ((ToolStripButton)btnRedo).Enabled = RedoIsVisible;
                if (btnRedo.GetType() == typeof(ToolStripDropDownButton)) ((ToolStripDropDownButton)btnRedo).Enabled = RedoIsVisible;
                if (btnRedo.GetType() == typeof(ToolStripSplitButton)) ((ToolStripSplitButton)btnRedo).Enabled = RedoIsVisible;
            }

            // Drop-down lists are rebuilt on every state change so they always match the current
            // position.
            ReFillComments();
        }

        #endregion





        #region RecHist

        /// <summary>
        /// Записывает объект и комментарий к нему в историю, сдвигает активный элемент на одну позицию
        /// </summary>
        public void RecHist(T obj)
        {
            RecHist(obj,"");
        }
        public void RecHist(T obj, string Comment)
        {
            // если после текущей записи в истории есть ещё другие записи, то удаляем их
            if (RedoIsVisible) 
            {
                // Recording after an undo discards the redo branch: entries after actH are removed
                // from both lists.
                hst.RemoveRange(actH + 1, hst.Count - actH - 1);
                cmt.RemoveRange(actH + 1, cmt.Count - actH - 1);
            }

            // если достигнуто максимальное значение истории, то освобождаем её от наиболее старого элемента
            if (hst.Count == maxLen)
            {
                // At capacity the oldest entry is dropped and actH stays put, because it already
                // equals the last index. Example: maxLen 3, entries a, b, c with actH 2; recording
                // d leaves b, c, d with actH still 2.
                hst.RemoveAt(0);
                cmt.RemoveAt(0);
            }
            else actH++;

            // записываем новый объект и его комментарий 
            hst.Add(obj);
            cmt.Add(Comment);

            // перекрашиваем кнопки (undo - и redo-) в соответствии с состоянием объекта
            SetEnableButtons();
        }
        #endregion


        #region Undo

        /// <summary>
        /// Установить активную позицию (индекс) по истории на 1 назад
        /// </summary>
        public T Undo()
        {
            // At the first entry nothing moves and no event fires; the current object is returned
            // anyway.
            if (UndoIsVisible) 
            { 
                actH--;
                SetEnableButtons();
                // Only UndoRedoJamp is raised here, not Jamp.
                OnUndoRedoJamp();
            } 
            return hst[actH];
        }
        #endregion


        #region Redo

        /// <summary>
        /// Установить активную позицию (индекс) по истории на 1 вперёд
        /// </summary>
        public T Redo()
        {
            if (RedoIsVisible) 
            { 
                actH++;
                SetEnableButtons();
                OnUndoRedoJamp();
            }
            return hst[actH];
        }
        #endregion


        #region JampTo

        /// <summary>
        /// Перынос активной позиции (индекса) по истории в указанную позицию
        /// </summary>
        public T JampTo(int n)
        {
            // An index outside 0..Count-1 is ignored: no move, no events, and the current entry is
            // returned.
            if (n >= 0 && n < hst.Count)
            {
                actH = n;
                SetEnableButtons();
                // Jamp fires before UndoRedoJamp; handlers of both see the entry already made
                // active.
                OnJamp();
                OnUndoRedoJamp();
            }
            return hst[actH];
        }
        #endregion

                      
        #region Clear

        /// <summary>
        /// Очистка истории, запись в историю новой записи 
        /// </summary>
        public void Clear(T ActObj)
        {
            Clear(ActObj,"");
        }
        public void Clear(T ActObj, string Comment)
        {
            // Clear leaves exactly one entry and raises neither event.
            hst.Clear();
            cmt.Clear();
            hst.Add(ActObj);
            cmt.Add(Comment);
            actH = 0;
            SetEnableButtons();
        }
        #endregion


        #region Comments

        /// <summary>
        /// Получаем текущий комментарий в истории
        /// </summary>
        public string ActComment
        {
            get
            {
                return cmt[actH];
            }
        }

        /// <summary>
        /// Получаем всю информацию о комментариях в истории
        /// </summary>
        public string[] GetCommentArray()
        {
            return cmt.ToArray();
        }

        /// <summary>
        /// Заполняем кнопки комментариями для быстрой смены истории
        /// </summary>
        void ReFillComments()
        {
            if (btnUndo != null && typeof(ToolStripSplitButton) == btnUndo.GetType())
            {
                ToolStripSplitButton btn = (ToolStripSplitButton)btnUndo;
                btn.DropDownItems.Clear();
                // Undo items run from the nearest earlier entry back to the first, each named with
                // its history index.
                for (int i = actH - 1; i >= 0; i--)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(cmt[i]);
                    // The name is a six-letter prefix plus the index; tsmi_Click relies on that
                    // prefix length.
                    tsmi.Name = "tiUndo" + i.ToString();
                    tsmi.Size = new System.Drawing.Size(152, 22);
                    tsmi.Click += new EventHandler(tsmi_Click);
                    btn.DropDownItems.Add(tsmi);
                }
            }

            if (btnUndo != null && typeof(ToolStripDropDownButton) == btnUndo.GetType())
            {
                ToolStripDropDownButton btn = (ToolStripDropDownButton)btnUndo;
                btn.DropDownItems.Clear();
                for (int i = actH - 1; i >= 0; i--)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(cmt[i]);
                    tsmi.Name = "tiUndo" + i.ToString();
                    tsmi.Size = new System.Drawing.Size(152, 22);
                    tsmi.Click += new EventHandler(tsmi_Click);
                    btn.DropDownItems.Add(tsmi);
                }
            }


            if (btnRedo != null && typeof(ToolStripSplitButton) == btnRedo.GetType())
            {
                ToolStripSplitButton btn = (ToolStripSplitButton)btnRedo;
                btn.DropDownItems.Clear();
                // Redo items run from the entry just after the active one to the newest.
                for (int i = actH + 1; i < cmt.Count; i++)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(cmt[i]);
                    tsmi.Name = "tiRedo" + i.ToString();
                    tsmi.Size = new System.Drawing.Size(152, 22);
                    tsmi.Click += new EventHandler(tsmi_Click);
                    btn.DropDownItems.Add(tsmi);
                }
            }

            if (btnRedo != null && typeof(ToolStripDropDownButton) == btnRedo.GetType())
            {
                ToolStripDropDownButton btn = (ToolStripDropDownButton)btnRedo;
                btn.DropDownItems.Clear();
                for (int i = actH + 1; i < cmt.Count; i++)
                {
                    ToolStripMenuItem tsmi = new ToolStripMenuItem();
                    tsmi.Name = "tiRedo" + i.ToString();
                    tsmi.Text = cmt[i];
                    tsmi.Click += new EventHandler(tsmi_Click);
                    btn.DropDownItems.Add(tsmi);
                }
            }
        }


        /// <summary>
        /// перехватчик СОБЫТИЯ для выбора комментариев к записям из истории
        /// </summary>
        void tsmi_Click(object sender, EventArgs e)
        {
            int n=0;
            string t = ((ToolStripMenuItem)sender).Name;
            if (t == "") return;
            // Both prefixes, tiUndo and tiRedo, are six characters, so the rest of the name is the
            // history index. Example: tiRedo12 gives 12.
            n = Convert.ToInt32(t.Substring(6, t.Length - 6));
            // A click on a list item jumps directly, so it raises both Jamp and UndoRedoJamp.
            this.JampTo(n);
        }

        #endregion





        object btnUndo;  // кнопка Undo, управляющая изменением активного состояния истории 

        object btnRedo;  // кнопка Redo, управляющая изменением активного состояния истории


        #region РАБОТА_С_СОБЫТИЯМИ

        #region Jamp

        /// <summary>
        /// возбуждает СОБЫТИЕ переноса активной позиции (индекса) по истории
        /// </summary>
        public delegate void HistEventDelegate(object Sender, T el, string Comment);

        /// <summary>
        /// Raised only through JampTo, which covers the menu-item clicks and the ActHistInd setter.
        /// </summary>
        public event HistEventDelegate Jamp;


        /// <summary>
        /// генерирует СОБЫТИЕ переноса активной позиции (индекса) по истории
        /// </summary>
        public void OnJamp()
        {
            // Handlers receive the object and comment at the new active position.
            if (Jamp != null)
            {
                Jamp(this, hst[actH], cmt[actH]);
            }
        }
        #endregion

        #region UndoRedoJamp

        /// <summary>
        /// возбуждает СОБЫТИЕ переноса активной позиции (индекса) по истории UNDO или REDO
        /// </summary>
        public event HistEventDelegate UndoRedoJamp;


        /// <summary>
        /// генерирует СОБЫТИЕ переноса активной позиции (индекса) по истории UNDO или REDO
        /// </summary>
        public void OnUndoRedoJamp()
        {
            if (UndoRedoJamp != null)
            {
                UndoRedoJamp(this, hst[actH], cmt[actH]);
            }
        }
        #endregion

        #endregion
    }
}
