using System;

namespace SelsaLin
{
    /// <summary>
    /// Математические функции
    /// </summary>
    public class EMath
    {
        /// <summary>
        /// Угол луча из точки (x1, y1) в точку (x2, y2) в градусах, от оси +x к оси +y (-180..180)
        /// </summary>
        public static double GetAngle(int x1, int y1, int x2, int y2)
        {
            return Math.Atan2(y2 - y1, x2 - x1) * 180d / Math.PI;
        }
    }
}
