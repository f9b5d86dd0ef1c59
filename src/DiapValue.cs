using System;
using System.Collections.Generic;

namespace SelsaLin
{
    /// <summary>
    /// Интервал значений
    /// </summary>
    /// <typeparam name="T">Тип значений</typeparam>
    public class DiapItem<T> where T:IComparable
    {
        /// <summary>
        /// Начальное значение
        /// </summary>
        public T st;

        /// <summary>
        /// Конечное значение
        /// </summary>
        public T en;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="st">Начальное значение</param>
        /// <param name="en">Конечное значение</param>
        public DiapItem(T st, T en)
        {
            this.st = st;
            this.en = en;
        }
    }

    /// <summary>
    /// Интервалы значений
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DiapCollection<T> where T : IComparable
    {
        /// <summary>
        /// Items stay in the order they were added. Overlapping and duplicate ranges are kept as
        /// they are, with no merging.
        /// </summary>
        private List<DiapItem<T>> diapL = new List<DiapItem<T>>();

        /// <summary>
        /// Доступ по индексу
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public DiapItem<T> this[int i]
        {
            get
            {
                return diapL[i];
            }
            set
            {
                // Stores a new item rather than the object passed in, so a caller that changes
                // that object later does not change the collection. Null value throws.
                diapL[i] = new DiapItem<T>(value.st, value.en);
            }
        }

        /// <summary>
        /// Добавить интервал
        /// </summary>
        /// <param name="st">Начальное значение</param>
        /// <param name="en">Конечное значение</param>
        public void Add(T st, T en)
        {
            diapL.Add(new DiapItem<T>(st, en));
        }

        /// <summary>
        /// Количество интервалов
        /// </summary>
        public int Count
        {
            get
            {
                return diapL.Count;
            }
        }

        /// <summary>
        /// Очистить коллекцию интервалов
        /// </summary>
        public void Clear()
        {
            diapL.Clear();
        }
    }
}
