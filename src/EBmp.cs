using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace SelsaLin
{
    /// <summary>
    /// Набор функций для конвертации System.Drawing.Bitmap в другие структуры (матрица цвета, кадра, битовое представление) и обратно
    /// </summary>
    public class EBmp
    {

        #region ОБЩИЙ

        /// <summary>
        /// Holds a locked bitmap: the pointer to the first scan line, the lock data needed to
        /// unlock, and a managed copy of all rows including padding.
        /// </summary>
        struct LBmp
        {
            public IntPtr ptr;
            public BitmapData bmpData;
            public byte[] rgbValues;
        }

        /// <summary>
        /// Структура, содержащая всю информацию о растровом представлении
        /// bCopy определяет, будут ли скопированы биты из пространства памяти в массив rgbValues
        /// </summary>
        static private LBmp LockBmp(Bitmap bmp, bool bCopy)
        {
            // Locks the whole bitmap in its own pixel format. Callers in this class then read 4
            // bytes per pixel in B, G, R, A order, so the bitmap is expected to be 32 bits per
            // pixel, such as the result of ConvertBMPTo32bit. Every lock is followed by UnlockBits
            // or UnLockBmpCopy.
            LBmp l=new LBmp();
            //blocking
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            l.bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);
            l.ptr = l.bmpData.Scan0;
            // Stride is the byte length of one row and can be larger than Width*4 because of
            // padding, so the buffer is sized by Stride, not by width.
            int bytes = l.bmpData.Stride * bmp.Height;
            l.rgbValues = new byte[bytes];
            // Without bCopy the buffer stays all zero; that is used only where every pixel is
            // written before UnLockBmpCopy.
            if (bCopy) Marshal.Copy(l.ptr, l.rgbValues, 0, bytes);
            return l;
            //---
        }

        static private void UnLockBmpCopy(Bitmap bmp, LBmp l)
        {
            // The whole buffer is copied back before unlocking, since the pointer is no longer
            // valid after UnlockBits.
            Marshal.Copy(l.rgbValues, 0, l.ptr, l.rgbValues.Length);
            bmp.UnlockBits(l.bmpData);
        }       
        
        #endregion


        #region ПРЕОБРАЗОВАНИЕ_В_МАТРИЦУ

        /// <summary>
        /// Преобразует Bitmap в матрицу цвета
        /// </summary>
        static public Color[,] BmpToClrMtr(Bitmap bmp)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            // Matrices in this class are indexed [x, y], width first.
            Color[,] clr = new Color[w, h];

            //blocking
            LBmp l = LockBmp(bmp, true);
            //---

            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    // Byte offset of pixel (i, j): 4 bytes per pixel within a row, rows Stride
                    // bytes apart. Example: with Stride 40, pixel (3, 2) starts at 12 + 80 = 92,
                    // and bytes 92..95 are B, G, R, A.
                    int ofs = i * 4 + j * l.bmpData.Stride;
                    clr[i, j] = Color.FromArgb(l.rgbValues[ofs + 3], l.rgbValues[ofs + 2], l.rgbValues[ofs + 1], l.rgbValues[ofs]);
                }

            //unblocking
            bmp.UnlockBits(l.bmpData);
            //---

            return clr;
        }
        
        public enum Sposob
        {
            evenly, // приравниваем R,G,B
            optimize // учитываем чувствительность человеческого глаза к цветам (более точная передача яркости)
        }


        /// <summary>
        /// Преобразует Bitmap в матрицу яркости точек (0-черный, 255-белый) с фиксированным способом вычисления
        /// </summary>
        static public byte[,] BmpToGrayMtr(Bitmap bmp)
        {
            return BmpToGrayMtr(bmp, Sposob.optimize);
        }


        /// <summary>
        /// Преобразует Bitmap в матрицу яркости точек (0-черный, 255-белый) с выбранным способом вычисления
        /// </summary>
        static public byte[,] BmpToGrayMtr(Bitmap bmp, Sposob ssb)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            byte[,] mtr = new byte[w,h];

            //blocking
            LBmp l = LockBmp(bmp, true);
            //---

            byte b;
            if (ssb == Sposob.evenly)
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int ofs = i * 4 + j * l.bmpData.Stride;
                        double RED = l.rgbValues[ofs + 2];
                        double GREEN = l.rgbValues[ofs + 1];
                        double BLUE = l.rgbValues[ofs];
                        // The three weights sum to 0.9999, so white gives 254.97, which
                        // Convert.ToByte rounds to 255. Example: R 10, G 20, B 30 gives 19.998,
                        // stored as 20.
                        b = System.Convert.ToByte(0.3333 * RED + 0.3333 * GREEN + 0.3333 * BLUE);
                        mtr[i,j]=b;
                    }
            else
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int ofs = i * 4 + j * l.bmpData.Stride;
                        double RED = l.rgbValues[ofs + 2];
                        double GREEN = l.rgbValues[ofs + 1];
                        double BLUE = l.rgbValues[ofs];
                        // Weights sum to 1, so results stay within 0..255; alpha is ignored.
                        // Example: R 10, G 20, B 30 gives 3 + 11.8 + 3.3 = 18.1, stored as 18.
                        b = System.Convert.ToByte(0.30 * RED + 0.59 * GREEN + 0.11 * BLUE);
                        mtr[i, j] = b;
                    }

            //unblocking
            bmp.UnlockBits(l.bmpData);
            //---

            return mtr;
        }


        /// <summary>
        /// Преобразует Bitmap в монохромную матрицу (black=true, white=false) с фиксированием порога и способа вычисления яркости
        /// </summary>
        static public bool[,] BmpToBWMtr(Bitmap bmp)
        {
            // Default threshold 128: brightness 0..127 becomes black (true), 128..255 white.
            return BmpToBWMtr(bmp, Sposob.optimize, 128);
        }


        /// <summary>
        /// Преобразует Bitmap в монохромную матрицу (black=true, white=false) с фиксированным способом вычисления яркости
        /// и задаваемым порогом яркости: ниже порога - черный, иначе - белый
        /// </summary>
        static public bool[,] BmpToBWMtr(Bitmap bmp, byte porog)
        {
            return BmpToBWMtr(bmp, Sposob.optimize, porog);
        }


        /// <summary>
        /// Преобразует Bitmap в монохромную матрицу (black=true, white=false) с фиксированным порогом яркости
        /// и задаваемым способом вычисления яркости = value<128 ?black:white
        /// </summary>
        static public bool[,] BmpToBWMtr(Bitmap bmp, Sposob ssb)
        {
            return BmpToBWMtr(bmp, ssb, 128);
        }


        /// <summary>
        /// Преобразует Bitmap в монохромную матрицу (black=true, white=false) с задаваемым порогом яркости
        /// и с задаваемым способом вычисления яркости
        /// </summary>
        static public bool[,] BmpToBWMtr(Bitmap bmp, Sposob ssb, byte porog)
        {
            int w = bmp.Width;
            int h = bmp.Height;
            bool[,] mtr = new bool[w, h];

            //blocking
            LBmp l = LockBmp(bmp, true);
            //---

            if (ssb == Sposob.evenly)
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int ofs = i * 4 + j * l.bmpData.Stride;
                        double RED = l.rgbValues[ofs + 2];
                        double GREEN = l.rgbValues[ofs + 1];
                        double BLUE = l.rgbValues[ofs];
                        byte b=System.Convert.ToByte(0.3333 * RED + 0.3333 * GREEN + 0.3333 * BLUE);
                        // Strictly below porog is black, so a threshold of 0 makes every point
                        // white, and with 255 only brightness 255 stays white.
                        mtr[i, j] = (b<porog);
                    }
            else
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int ofs = i * 4 + j * l.bmpData.Stride;
                        double RED = l.rgbValues[ofs + 2];
                        double GREEN = l.rgbValues[ofs + 1];
                        double BLUE = l.rgbValues[ofs];
                        byte b = System.Convert.ToByte(0.30 * RED + 0.59 * GREEN + 0.11 * BLUE);                        
                        mtr[i, j] = (b < porog);
                    }

            //unblocking
            bmp.UnlockBits(l.bmpData);
            //---

            return mtr;
        }
         
        #endregion


        #region ИЗ_МАТРИЦЫ

        /// <summary>
        /// Преобразует матрицу в Bitmap
        /// </summary>
        static public Bitmap ClrMtrToBmp(Color[,] mtr)
        {          
            // GetUpperBound returns the last index, so one is added to get the size.
            int w = mtr.GetUpperBound(0)+1;
            int h = mtr.GetUpperBound(1)+1;
            // new Bitmap(w, h) is 32 bits per pixel ARGB, matching the 4-byte B, G, R, A layout
            // written below.
            Bitmap bmp = new Bitmap(w, h);
            
            //blocking
            LBmp l = LockBmp(bmp, false);
            //---

            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int ofs = i * 4 + j * l.bmpData.Stride;
                    l.rgbValues[ofs] = mtr[i, j].B;
                    l.rgbValues[ofs + 1] = mtr[i, j].G;
                    l.rgbValues[ofs + 2] = mtr[i, j].R;
                    l.rgbValues[ofs + 3] = mtr[i, j].A;
                }

            //unblocking and COPY
            UnLockBmpCopy(bmp, l);
            //---

            return bmp;
        }

        /// <summary>
        /// Преобразует матрицу монохромного комплекта в Bitmap (яркость должна быть в диапазоне 0-255)
        /// </summary>
        static public Bitmap GrayMtrToBmp(byte[,] mtr)
        {
            int w = mtr.GetUpperBound(0) + 1;
            int h = mtr.GetUpperBound(1) + 1;
            Bitmap bmp = new Bitmap(w, h);

            //blocking
            LBmp l = LockBmp(bmp, false);
            //---

            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int ofs = i * 4 + j * l.bmpData.Stride;
                    l.rgbValues[ofs] = mtr[i, j];
                    l.rgbValues[ofs + 1] = mtr[i, j];
                    l.rgbValues[ofs + 2] = mtr[i, j];
                    // The same value goes into B, G and R, and every point is fully opaque.
                    l.rgbValues[ofs + 3] = 255;
                }

            //unblocking and COPY
            UnLockBmpCopy(bmp, l);
            //---

            return bmp;
        }

        /// <summary>
        /// Преобразует матрицу монохромного комплекта в Bitmap(true - black, false - white)
        /// </summary>
        static public Bitmap BWMtrToBmp(bool[,] mtr)
        {
            int w = mtr.GetUpperBound(0) + 1;
            int h = mtr.GetUpperBound(1) + 1;
            Bitmap bmp = new Bitmap(w, h);

            //blocking
            LBmp l = LockBmp(bmp, false);
            //---

            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int ofs = i * 4 + j * l.bmpData.Stride;
                    byte b=255;
                    // true becomes black (0) and false white (255), matching BmpToBWMtr, where
                    // true means below the threshold.
                    if (mtr[i, j]) b = 0;
                    l.rgbValues[ofs] = b;
                    l.rgbValues[ofs + 1] = b;
                    l.rgbValues[ofs + 2] = b;
                    l.rgbValues[ofs + 3] = 255;
                }

            //unblocking and COPY
            UnLockBmpCopy(bmp, l);
            //---

            return bmp;
        }        

        /// <summary>
        /// Преобразует матрицу цвета в матрицу яркости с выбранным способом вычисления
        /// </summary>
        static public bool ColorToGray(Color[,] mtrClr, byte[,] mtrGray)
        {
            return ColorToGray(mtrClr, mtrGray, Sposob.optimize);
        }
        static public bool ColorToGray(Color[,] mtrClr, byte[,] mtrGray, Sposob ssb)
        {
            int grw = mtrGray.GetUpperBound(0);
            int grh = mtrGray.GetUpperBound(1);
            // The destination is filled in place and must already have the same dimensions;
            // otherwise nothing is written and false is returned.
            if ((grw != mtrClr.GetUpperBound(0)) || (grh != mtrClr.GetUpperBound(1))) return false;

            byte b;
            if (ssb == Sposob.evenly)
                for (int j = 0; j <= grh; j++)
                    for (int i = 0; i <= grw; i++)
                    {
                        double RED = mtrClr[i, j].R;
                        double GREEN = mtrClr[i, j].G;
                        double BLUE = mtrClr[i, j].B;
                        b = System.Convert.ToByte(0.3333 * RED + 0.3333 * GREEN + 0.3333 * BLUE);
                        mtrGray[i, j]=b;
                    }
            else
                for (int j = 0; j <= grh; j++)
                    for (int i = 0; i <= grw; i++)
                    {
                        double RED = mtrClr[i, j].R;
                        double GREEN = mtrClr[i, j].G;
                        double BLUE = mtrClr[i, j].B;
                        b = System.Convert.ToByte(0.30 * RED + 0.59 * GREEN + 0.11 * BLUE);
                        mtrGray[i, j] = b;
                    }

            return true;
        }


        /// <summary>
        /// Конвертирует матрицу яркости в монохромную матрицу (black=true, white=false)
        /// с задаваемым порогом яркости: ниже порога - черный, иначе - белый
        /// </summary>
        static public bool GrayToBW(byte[,] mtrGray, bool[,] mtrBW, byte porog)
        {
            int grw = mtrGray.GetUpperBound(0);
            int grh = mtrGray.GetUpperBound(1);
            if ((grw != mtrBW.GetUpperBound(0))||(grh!=mtrBW.GetUpperBound(1))) return false;

            for (int j = 0; j <= grh; j++)
                for (int i = 0; i <= grw; i++)
                {
                    // Same rule as BmpToBWMtr: strictly below porog is black.
                    mtrBW[i, j]=mtrGray[i, j] < porog;
                }

            return true;
        }


        /// <summary>
        /// Конвертирует монохромную матрицу (black=true, white=false) в матрицу яркости
        /// </summary>
        static public bool BWToGray(bool[,] mtrBW, byte[,]mtrGray)
        {
            int grw = mtrGray.GetUpperBound(0);
            int grh = mtrGray.GetUpperBound(1);
            if ((grw != mtrBW.GetUpperBound(0)) || (grh != mtrBW.GetUpperBound(1))) return false;

            for (int j = 0; j <= grh; j++)
                for (int i = 0; i <= grw; i++)
                {
                    // The grey output holds only 0 or 255.
                    mtrGray[i, j]=255;
                    if (mtrBW[i, j]) mtrGray[i, j]=0;
                }

            return true;
        }
        #endregion


        #region BMP_TO_BMP

        /// <summary>
        /// Конвертирует Bitmap в Bitmap PixelFormat.Format32bppArgb с копированием
        /// </summary>
        static public Bitmap ConvertBMPTo32bit(Bitmap bmpSource)
        {
            // если уже конвертировано
            if (bmpSource.PixelFormat == PixelFormat.Format32bppArgb) return bmpSource;

            // если еще не конвертировано
            Bitmap bmp32bit = new Bitmap(bmpSource.Width, bmpSource.Height, PixelFormat.Format32bppArgb);
            // Other formats are redrawn onto a new 32bpp ARGB bitmap of the same size; an already
            // 32bpp ARGB source is returned as the same instance, not a copy.
            Graphics g = Graphics.FromImage(bmp32bit);
            // Width and height are passed explicitly so the source is drawn at its pixel size
            // regardless of its resolution.
            g.DrawImage(bmpSource, 0, 0, bmpSource.Width, bmpSource.Height);
            g.Dispose();

            return bmp32bit;
        }


        /// <summary>
        /// Конвертирует Bitmap в Bitmap в оттенках серого
        /// </summary>
        static public Bitmap ConvertToGray(Bitmap bmp)
        {         
            // Works through BmpToGrayMtr, so the source has to be 32 bits per pixel already; the
            // result is a new bitmap.
            return GrayMtrToBmp(BmpToGrayMtr(bmp));
        }


        /// <summary>
        /// Конвертирует Bitmap в черно-белый Bitmap, использует порог яркости, по умолчанию оптимальный
        /// </summary>     
        static public Bitmap ConvertToBW(Bitmap bmp)
        {
            return BWMtrToBmp(BmpToBWMtr(bmp));
        }

        /// <summary>
        /// Конвертирует Bitmap в черно-белый Bitmap
        /// по умолчанию использует способ расчета яркости = EBmp.Sposob.optimize
        /// задаваемый порог яркости color<porog=black, color>=porog=white
        /// </summary>
        static public Bitmap ConvertToBW(Bitmap bmp, byte porog)
        {
            return BWMtrToBmp(BmpToBWMtr(bmp, porog));
        }

        /// <summary>
        /// Конвертирует Bitmap в черно-белый Bitmap, конвертация выполняется по заданному способу ssb
        /// порог яркости 128, color<128=black, color>=128=white
        /// </summary>
        static public Bitmap ConvertToBW(Bitmap bmp, Sposob ssb)
        {
            return BWMtrToBmp(BmpToBWMtr(bmp, ssb));
        }

        /// <summary>
        /// Конвертирует Bitmap в черно-белый Bitmap, конвертация выполняется по заданному способу ssb
        /// задаваемый порог яркости color<porog=black, color>=porog=white
        /// </summary>
        static public Bitmap ConvertToBW(Bitmap bmp, Sposob ssb, byte porog)
        {
            return BWMtrToBmp(BmpToBWMtr(bmp, ssb, porog));
        }


        /// <summary>
        /// Арифметический поворот на 180 градусов по матрице
        /// </summary>
        static public Bitmap Rotate180(Bitmap sBmp)
        {
            // All rotations and flips go through a colour matrix, so the source has to be 32 bits
            // per pixel, and the result is always a new bitmap.
            Color[,] sClr = BmpToClrMtr(sBmp);
            int sw = sClr.GetUpperBound(0) + 1;
            int sh = sClr.GetUpperBound(1) + 1;
            Color[,] clr = new Color[sw, sh];

            // Here j runs over x and i over y. Example: in a 4x3 image, point (0, 0) takes the
            // colour from (3, 2).
            for (int j = 0; j < sw; j++)
                for (int i = 0; i < sh; i++)
                {
                    clr[j, i] = sClr[sw - 1 - j, sh - 1 - i];
                }
            return ClrMtrToBmp(clr);
        }


        /// <summary>
        /// Арифметический поворот на 90 градусов вправо по матрице
        /// </summary>
        static public Bitmap Rotate90Clockwise(Bitmap sBmp)
        {
            Color[,] sClr = BmpToClrMtr(sBmp);
            int sw = sClr.GetUpperBound(0) + 1;
            int sh = sClr.GetUpperBound(1) + 1;
            // Width and height swap: a 4x3 source gives a 3x4 result.
            Color[,] clr = new Color[sh, sw];

            for (int j = 0; j < sw; j++)
                for (int i = 0; i < sh; i++)
                {
                    // New point (x, y) takes old point (y, sh-1-x). Example: with sh 3, the new
                    // top-left (0, 0) comes from the old bottom-left (0, 2).
                    clr[i, j] = sClr[j, sh - 1 - i];
                }
            return ClrMtrToBmp(clr);
        }


        /// <summary>
        /// Арифметический поворот на 90 градусов влево по матрице
        /// </summary>
        static public Bitmap Rotate90Anticlockwise(Bitmap sBmp)
        {
            Color[,] sClr = BmpToClrMtr(sBmp);
            int sw = sClr.GetUpperBound(0) + 1;
            int sh = sClr.GetUpperBound(1) + 1;
            Color[,] clr = new Color[sh, sw];

            for (int j = 0; j < sw; j++)
                for (int i = 0; i < sh; i++)
                {
                    // New point (x, y) takes old point (sw-1-y, x). Example: with sw 4, the new
                    // top-left comes from the old top-right (3, 0).
                    clr[i, j] = sClr[sw - 1 - j, i];
                }
            return ClrMtrToBmp(clr);
        }


        /// <summary>
        /// Отразить по вертикали
        /// </summary>
        static public Bitmap FlipVert(Bitmap sBmp)
        {
            Color[,] sClr = BmpToClrMtr(sBmp);
            int sw = sClr.GetUpperBound(0) + 1;
            int sh = sClr.GetUpperBound(1) + 1;
            Color[,] clr = new Color[sw, sh];

            for (int j = 0; j < sw; j++)
                for (int i = 0; i < sh; i++)
                {
                    // Rows are reversed: top and bottom swap, columns stay.
                    clr[j, i] = sClr[j, sh - 1 - i];
                }
            return ClrMtrToBmp(clr);
        }


        /// <summary>
        /// Отразить по горизонтали
        /// </summary>
        static public Bitmap FlipHorz(Bitmap sBmp)
        {
            Color[,] sClr = BmpToClrMtr(sBmp);
            int sw = sClr.GetUpperBound(0) + 1;
            int sh = sClr.GetUpperBound(1) + 1;
            Color[,] clr = new Color[sw, sh];

            for (int j = 0; j < sw; j++)
                for (int i = 0; i < sh; i++)
                {
                    // Columns are reversed: left and right swap, rows stay.
                    clr[j, i] = sClr[sw - 1 - j, i];
                }
            return ClrMtrToBmp(clr);
        }


        #endregion


        #region ИЗМЕНЕНИЕ_РАЗМЕРА_КАРТИНКИ_BITMAP

        /// <summary>
        /// Изменяет размер Bitmap до указанного
        /// </summary>
        static public Bitmap Resize(Bitmap sBmp, int w, int h)
        {
            // Creates a scaled copy and leaves the source unchanged; a width or height of 0 makes
            // the Bitmap constructor throw.
            return new Bitmap(sBmp, w, h);
        }


        /// <summary>
        /// Изменяет размер Bitmap в процентах
        /// </summary>
        static public Bitmap Resize(Bitmap sBmp, double percent)
        {
            // Sizes are truncated toward zero. Example: 333x200 at 50 percent becomes 166x100.
            int w = (int)(sBmp.Width / 100d * percent);
            int h = (int)(sBmp.Height / 100d * percent);
            return Resize(sBmp, w, h);
        }


        /// <summary>
        /// Изменяет размер Bitmap до заданной ширины
        /// </summary>
        static public Bitmap ResizeW(Bitmap sBmp, int w)
        {
            // Height keeps the aspect ratio and is truncated. Example: 800x600 to width 400 gives
            // height 300.
            int h = (int)(sBmp.Height * ((double)w / sBmp.Width));
            return Resize(sBmp, w, h);
        }


        /// <summary>
        /// Изменяет размер Bitmap до заданной высоты
        /// </summary>
        static public Bitmap ResizeH(Bitmap sBmp, int h)
        {
            // Width keeps the aspect ratio and is truncated. Example: 800x600 to height 300 gives
            // width 400.
            int w = (int)(sBmp.Width * ((double)h / sBmp.Height));
            return Resize(sBmp, w, h);
        }


        /// <summary>
        /// вписывает Bitmap в указанный максимальный формат
        /// </summary>
        static public Bitmap ResizeMax(Bitmap sBmp, int maxW, int maxH)
        {
            // Each value is the percentage that makes one side fit its limit, and the smaller one
            // makes both fit. Example: 1000x500 into 300x300 gives 30 and 60, so 30 percent,
            // 300x150. A source smaller than the limits is enlarged.
            double px = (double)maxW / sBmp.Width * 100d;
            double py = (double)maxH / sBmp.Height * 100d;
            if (px < py)
                return Resize(sBmp, px);
            else
                return Resize(sBmp, py);
        }
        #endregion
    }
}
