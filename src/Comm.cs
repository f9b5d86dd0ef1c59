using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace SelsaLin
{
    /// <summary>
    /// Класс общих функций
    /// </summary>
    public class Comm
    {
        /// <summary>
        /// Показ формы редактирования позиционированной по центру окна. Ширина окна по умолчанию
        /// </summary>
        /// <param name="Caption">Заголовок</param>
        /// <param name="InitialValue">Начальное значение</param>
        /// <param name="ConfirmClick">Обработчик</param>
        public static void EditValueShowForm(string Caption, string InitialValue,
            ConfirmClickDelegate ConfirmClick)
        {
            // 250 is the default width shared by both overloads that take no width.
            EditValueShowForm(Caption, InitialValue, ConfirmClick, 250, false);
        }

        /// <summary>
        /// Показ формы редактирования позиционированной по центру окна. Ширина окна задается
        /// </summary>
        /// <param name="Caption">Заголовок</param>
        /// <param name="InitialValue">Начальное значение</param>
        /// <param name="ConfirmClick">Обработчик</param>
        /// <param name="Width">Ширина окна</param>
        public static void EditValueShowForm(string Caption, string InitialValue,
            ConfirmClickDelegate ConfirmClick, int Width)
        {
            EditValueShowForm(Caption, InitialValue, ConfirmClick, Width, false);
        }

        /// <summary>
        /// Показ формы редактирования позиционированной рядом с курсором. Ширина окна задается
        /// </summary>
        /// <param name="Caption">Заголовок</param>
        /// <param name="InitialValue">Начальное значение</param>
        /// <param name="ConfirmClick">Обработчик</param>
        /// <param name="Width">Ширина окна</param>
        public static void EditValueShowFormPosByCursor(string Caption, string InitialValue,
            ConfirmClickDelegate ConfirmClick, int Width)
        {
            EditValueShowForm(Caption, InitialValue, ConfirmClick, Width, true);
        }

        /// <summary>
        /// Показ формы редактирования позиционированной рядом с курсором. Ширина окна по умолчанию
        /// </summary>
        /// <param name="Caption">Заголовок</param>
        /// <param name="InitialValue">Начальное значение</param>
        /// <param name="ConfirmClick">Обработчик</param>
        public static void EditValueShowFormPosByCursor(string Caption, string InitialValue,
            ConfirmClickDelegate ConfirmClick)
        {
            EditValueShowForm(Caption, InitialValue, ConfirmClick, 250, true);
        }
        
        /// <summary>
        /// Every public overload ends up here, and this is the only place the dialog is built. The
        /// width is raised to the form's MinimumSize, so a smaller value, or zero, still gives a
        /// usable dialog.
        /// </summary>
        private static void EditValueShowForm(string Caption, string InitialValue,
            ConfirmClickDelegate ConfirmClick, int Width, bool PosByCursor)
        {
            FormEditValue fev = new FormEditValue();
            
            fev.Text = Caption;

            if (Width < fev.MinimumSize.Width)
                Width = fev.MinimumSize.Width;

            fev.Width = Width;

            if (PosByCursor)
                fev.ShowDialogPosInCursor(InitialValue, ConfirmClick);
            else
                fev.ShowDialog(InitialValue, ConfirmClick);

            // Runs after the modal dialog closes, because both Show calls block until then. It
            // releases the form's window handle, so it must stay after them.
            fev.Dispose();
        }

        #region GetMD5
        /// <summary>
        /// Вычислить MD5
        /// </summary>
        /// <param name="s">Строка</param>
        /// <returns></returns>
        public static string GetMD5(string s)
        {
            // The text is hashed as UTF-8. Hashing the same text in another encoding gives a
            // different checksum.
            return GetMD5(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// Возвращает MD5 массива byte уникальную последовательность
        /// </summary>
        /// <param name="buf">Массив</param>
        /// <returns>MD5</returns>
        public static string GetMD5(byte[] buf)
        {
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(buf);

            return MD5String(hash);
        }

        /// <summary>
        /// Вычислить MD5 файла
        /// </summary>
        /// <param name="fPath">Путь файла</param>
        /// <param name="AddLen">Добавить к контрольной сумме длину</param>
        /// <returns></returns>
        public static string GetMD5(string fPath, bool AddLen)
        {
            FileStream FileCheck = new FileStream(fPath, System.IO.FileMode.Open, FileAccess.Read);
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(FileCheck);
            FileCheck.Close();
            string s = MD5String(hash);
            if (AddLen)
                s += "_" + new FileInfo(fPath).Length.ToString();
            return s;
        }

        /// <summary>
        /// Вычислить MD5 файла
        /// </summary>
        /// <param name="fPath">Путь файла</param>
        /// <param name="AddLen">Добавить к контрольной сумме длину</param>
        /// <param name="MaxLen">Ограничить вычисления файлов</param>
        /// <returns></returns>
        public static string GetMD5(string fPath, bool AddLen, int MaxLen)
        {
            // Files no longer than MaxLen are hashed in full, so their result matches
            // GetMD5(fPath, AddLen).
            if (new FileInfo(fPath).Length <= MaxLen)
                return GetMD5(fPath, AddLen);
            FileStream FileCheck = new FileStream(fPath, System.IO.FileMode.Open, FileAccess.Read);
            byte[] b = new byte[MaxLen];
            // Only the first MaxLen bytes are hashed. Two large files with the same start and the
            // same length give the same result.
            FileCheck.Read(b, 0, MaxLen);
            FileCheck.Close();
            return GetMD5(b) + (AddLen ? "_" + new FileInfo(fPath).Length.ToString() : "");
        }

        /// <summary>
        /// Вычислить MD5 центра файла
        /// </summary>
        /// <param name="fPath">Путь файла</param>
        /// <param name="AddLen">Добавить к контрольной сумме длину</param>
        /// <param name="MaxLen">Ограничить вычисления файлов</param>
        /// <returns></returns>
        public static string GetMD5InCenterFile(string fPath, bool AddLen, int MaxLen)
        {
            long FileSz = new FileInfo(fPath).Length;
            if (FileSz <= MaxLen)
                return GetMD5(fPath, AddLen);
            FileStream FileCheck = new FileStream(fPath, System.IO.FileMode.Open, FileAccess.Read);
            // The window is centred in the file. For example, a file of 1000 bytes with MaxLen 200
            // hashes bytes 400 to 599.
            long z = (FileSz - MaxLen) / 2;
            // With FileSz larger than MaxLen, z plus MaxLen never goes past the end of the file,
            // so this clamp never changes z.
            if (z + MaxLen > FileSz)
                z = FileSz - MaxLen;
            byte[] b = new byte[MaxLen];
            FileCheck.Seek(z, SeekOrigin.Begin);
            FileCheck.Read(b, 0, MaxLen);
            FileCheck.Close();
            return GetMD5(b) + (AddLen ? "_" + new FileInfo(fPath).Length.ToString() : "");
        }

        private static string MD5String(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("X2"));
            }
            // The "X2" format already gives upper-case digits, so ToUpper does not change the
            // result.
            return sb.ToString().ToUpper();
        }
        #endregion

        #region Substr
        /// <summary>
        /// Метод добавляет в конец файла другой файл
        /// </summary>
        /// <param name="fPathPart">Двоичный файл, который будет перемещён в конец второго файла</param>
        /// <param name="fPathDest">Файл, в конец которого добавляется 1-й файл</param>
        public static void AppendFile(string fPathPart, string fPathDest)
        {
            int CntRead = 1024;
            FileStream F1S = new FileStream(fPathPart, System.IO.FileMode.Open, FileAccess.Read);
            BinaryReader F1 = new BinaryReader(F1S);

            FileStream F2S = null;
            try
            {
                F2S = new FileStream(fPathDest, System.IO.FileMode.Append);
                BinaryWriter F2 = new BinaryWriter(F2S);
                int i = 0;
                // The Append mode already puts the position at the end of the file, so this seek
                // does not move it.
                F2.Seek(0, System.IO.SeekOrigin.End);
                while (i < F1S.Length)
                {
                    int p = CntRead;
                    if (p > F1S.Length - i)
                        p = (int)(F1S.Length - i);
                    byte[] b = F1.ReadBytes(p);
                    F2.Write(b);
                    // The counter moves on by a whole chunk even when the last read was shorter.
                    // The break below ends the loop once the file length is reached.
                    i = i + CntRead;
                    if (i >= F1S.Length)
                        break;
                }
                F2.Flush();
            }
            finally
            {
                try
                {
                    // если f1s не закрыть, то тогла файлПм невозможно - ошибка доступа к файлу
                    F1S.Dispose();
                    if (F2S != null) F2S.Dispose();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Split, Union
        /// <summary>
        /// Метод соединения двух двоичных файлов в третий
        /// </summary>
        /// <param name="fPath1">Первый файл</param>
        /// <param name="fPath2">Второй файл</param>
        /// <param name="fPathDest">Объединённый файл</param>
        public static void UnionFiles(string fPath1, string fPath2, string fPathDest)
        {
            int CntRead = 1024;
            FileStream F1S = new FileStream(fPath1, System.IO.FileMode.Open, FileAccess.Read);
            BinaryReader F1 = new BinaryReader(F1S);

            FileStream F2S = null, F3S = null;
            try
            {
                F2S = new FileStream(fPath2, System.IO.FileMode.Open, FileAccess.Read);
                BinaryReader F2 = new BinaryReader(F2S);

                F3S = new FileStream(fPathDest, System.IO.FileMode.Create);
                BinaryWriter F3 = new BinaryWriter(F3S);
                int i = 0;
                while (i < F1S.Length)
                {
                    int p = CntRead;
                    if (p > F1S.Length - i)
                        p = (int)(F1S.Length - i);
                    byte[] b = F1.ReadBytes(p);
                    F3.Write(b);
                    i = i + CntRead;
                    if (i >= F1S.Length)
                        break;
                }
                i = 0;
                while (i < F2S.Length)
                {
                    int p = CntRead;
                    if (p > F2S.Length - i)
                        p = (int)(F2S.Length - i);
                    byte[] b = F2.ReadBytes(p);
                    F3.Write(b);
                    i = i + CntRead;
                }
                F3.Flush();
            }
            finally
            {
                try
                {
                    // если f1s не закрыть, то файл потом невозможно - ошибка доступа к файлу
                    F1S.Dispose();
                    if (F2S != null) F2S.Dispose();
                    if (F3S != null) F3S.Dispose();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region File names
        /// <summary>
        /// Возвращает валидное имя файла
        /// </summary>
        /// <param name="text">Маска имени</param>
        /// <returns></returns>
        public static string GetValidFileName(string text)
        {
            // These nine characters and the control characters are removed. Reserved names such as
            // CON pass through unchanged.
            string s = text.Replace("\\", "").Replace("/", "").Replace(":", "").Replace("?", "").Replace
                ("\"", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace("*", "");
            return new string(Array.FindAll(s.ToCharArray(), c => c >= ' '));
        }

        /// <summary>
        /// Проверка имени файла на валидность
        /// </summary>
        /// <param name="fName">имя файла</param>
        /// <returns></returns>
        public static bool FileNameIsValid(string fName)
        {
            string s = GetValidFileName(fName);
            // A name counts as valid exactly when removing those characters leaves it the same.
            return s == fName;
        }

        /// <summary>
        /// Возвращает имя файла без расширения
        /// </summary>
        /// <param name="fPath"></param>
        /// <returns></returns>
        public static string GetFileName(string fPath)
        {
            FileInfo fi = new FileInfo(fPath);
            // Only the last dot is cut. "a.tar.gz" gives "a.tar", and ".cfg" gives an empty
            // string.
            int Pos = fi.Name.LastIndexOf(".");
            if (Pos == -1)
                return fi.Name;
            else
                return fi.Name.Substring(0, Pos);
        }
        #endregion
    }
}
