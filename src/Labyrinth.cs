/*
 * Computes which grid cells a viewer can see, and finds shortest grid paths between cells.
 * LightRange casts Bresenham rays from the viewer to every border cell of a bounding box and adds
 * cells that lie within the radius and the view sector, until a ray meets an obstacle. SearchWave
 * and SearchWave8 run a wave (breadth-first) fill from the start over a bool obstacle matrix, then
 * walk back from the destination to produce step actions. The fill and the walk-back share state
 * through static fields that each search sets at its start. GenFldObs builds the obstacle matrix
 * that those searches take, using an obstacle delegate.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace SelsaLin
{
    /// <summary>
    /// Есть ли препятствие в клетке (x, y)
    /// </summary>
    public delegate bool IsObstracleDelegate(int x, int y);

    /// <summary>
    /// Есть ли подсветка в клетке (x, y)
    /// </summary>
    public delegate bool IsLightingDelegate(int x, int y);

    /// <summary>
    /// Шаг трэка по четырем направлениям: moveDown - к y+1, moveRight - к x+1
    /// </summary>
    public enum TrackAction { moveUp, moveDown, moveLeft, moveRight }

    /// <summary>
    /// Шаг трэка по восьми направлениям
    /// </summary>
    public enum TrackAction8 { moveUp, moveDown, moveLeft, moveRight, moveUpLeft, moveUpRight, moveDownLeft, moveDownRight }

    /// <summary>
    /// Класс для построения лабиринтов и трекирования на их основе
    /// </summary>
    public class Labyrinth
    {
        private class ETrack
        {
            public int crs;
            public int KolVoCl;

            public ETrack()
            {
            }
        }

        private struct EWave
        {
            public int n;
            public int Val;
            public bool Track;
        }

        #region LightRange
        /// <summary>
        /// Grid width in X and height in Y. Each search sets it from the obstacle matrix bounds,
        /// and the fill and track methods read it for edge checks.
        /// </summary>
        private static Point sz;
        /// <summary>
        /// Wave matrix: 0 means unreached, 1 marks the start, and k marks a cell first reached
        /// after k-1 steps.
        /// </summary>
        private static int[,] fldW;

        /// <summary>
        /// Obstacle matrix of the current search; cells holding true are never numbered, so no path
        /// passes through them.
        /// </summary>
        private static bool[,] fldObs;
        /// <summary>
        /// Wave number written into the destination cell, or 0 while the destination is unreached;
        /// FillFldW and FillFldW8 reset it before filling.
        /// </summary>
        private static int DestNum;

        /// <summary>
        /// Построение лабиринта окружности
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Radius"></param>
        /// <param name="Direction"></param>
        /// <param name="Angle"></param>
        /// <param name="IsObstracle"></param>
        /// <param name="mtrWidth"></param>
        /// <param name="mtrHeight"></param>
        /// <returns></returns>
        public static List<Point> LightRange(int X, int Y, int Radius, int Direction, int Angle,
            IsObstracleDelegate IsObstracle, int mtrWidth, int mtrHeight)
        {
            // The viewer's own cell is always the first result; other cells follow in the order
            // the rays reach them.
            List<Point> GoodPoints = new List<Point>();
            GoodPoints.Add(new Point(X, Y));

            // Clips the square of side 2*Radius+1 around the viewer to the matrix; for example
            // X=2, Radius=5 and width 20 give Xst=0 and Xen=7.
            int Xst = X - Radius;
            if (Xst < 0)
                Xst = 0;
            int Yst = Y - Radius;
            if (Yst < 0)
                Yst = 0;
            int Xen = X + Radius;
            if (Xen >= mtrWidth)
                Xen = mtrWidth - 1;
            int Yen = Y + Radius;
            if (Yen >= mtrHeight)
                Yen = mtrHeight - 1;

            // Mtr covers the unclipped square. A true cell is either outside the visible area or
            // already added; a false cell is eligible and not yet added.
            int ColWidth = Radius * 2 + 1;
            int ColHeight = Radius * 2 + 1;
            bool[,] Mtr = new bool[ColWidth, ColHeight];

            // Viewer position in Mtr's local coordinates: Radius when the box is not clipped on
            // that side, reduced by the clipped amount otherwise; X=2 and Radius=5 give Xrng=2.
            int Xrng = Radius;
            if (X - Radius < 0)
                Xrng += X - Radius;

            int Yrng = Radius;
            if (Y - Radius < 0)
                Yrng += Y - Radius;

            for (int i = 0; i < ColWidth; i++)
                for (int j = 0; j < ColHeight; j++)
                {
                    // Pre-marks cells outside the circle or the sector as true, so rays pass over
                    // them without adding them.
                    Mtr[i, j] = !(
                        CellInRadius(Xrng, Yrng, i, j, Radius) &&
                        CellInRay(Xrng, Yrng, i, j, Radius, Direction, Angle)
                        );
                }

            // Casts rays to each cell of the top and bottom edges of the clipped box; the loop
            // further down does the left and right edges. Inner cells are reached by the rays that
            // cross them.
            for (int i = Xst; i <= Xen; i++)
            {
                List<Point> Points = GetListPointInLine(X, Y, i, Yst);
                for (int j = 0; j < Points.Count; j++)
                {
                    // An obstacle ends the ray. It is added only if not yet marked, so walls
                    // facing the viewer are visible and the cells behind them are not.
                    if (IsObstracle(Points[j].X, Points[j].Y))
                    {
                        // если окажется, что уже рисовали препятствие - выходим
                        if (Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                            break;
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                        // препятствие, больше эту траекторию нет смысла рассматривать
                        break;
                    }
                    // A free cell is added only once even when several rays cross it. The ray
                    // continues past cells already marked, including those outside the sector.
                    if (!Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                    {
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                    }
                }

                // Same ray walk toward the bottom edge of the clipped box.
                Points = GetListPointInLine(X, Y, i, Yen);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (IsObstracle(Points[j].X, Points[j].Y))
                    {
                        // если окажется, что уже рисовали препятствие - выходим
                        if (Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                            break;
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                        // препятствие, больше эту траекторию нет смысла рассматривать
                        break;
                    }
                    if (!Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                    {
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                    }
                }
            }

            // Left and right edges, completing the rays toward the whole box border.
            for (int i = Yst; i <= Yen; i++)
            {
                List<Point> Points = GetListPointInLine(X, Y, Xst, i);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (IsObstracle(Points[j].X, Points[j].Y))
                    {
                        // если окажется, что уже рисовали препятствие - выходим
                        if (Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                            break;
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                        // препятствие, больше эту траекторию нет смысла рассматривать
                        break;
                    }
                    if (!Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                    {
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                    }
                }

                Points = GetListPointInLine(X, Y, Xen, i);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (IsObstracle(Points[j].X, Points[j].Y))
                    {
                        // если окажется, что уже рисовали препятствие - выходим
                        if (Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                            break;
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                        // препятствие, больше эту траекторию нет смысла рассматривать
                        break;
                    }
                    if (!Mtr[Points[j].X - Xst, Points[j].Y - Yst])
                    {
                        GoodPoints.Add(Points[j]);
                        Mtr[Points[j].X - Xst, Points[j].Y - Yst] = true;
                    }
                }
            }

            return GoodPoints;
        }

        /// <summary>
        /// Построение лабиринта окружности
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="Radius"></param>
        /// <param name="Direction"></param>
        /// <param name="Angle"></param>
        /// <param name="IsObstracle"></param>
        /// <param name="IsLighting">на координате есть подсветка</param>
        /// <param name="mtrWidth"></param>
        /// <param name="mtrHeight"></param>
        /// <returns></returns>
        public static List<Point> LightRange(int X, int Y, int Radius, int Direction, int Angle, 
            IsObstracleDelegate IsObstracle, IsLightingDelegate IsLighting, int mtrWidth, int mtrHeight)
        {
            // Unlike the other overload, this one casts rays to every border cell of the whole
            // matrix and leaves each cell's acceptance to CheckPoint, so lit cells beyond the
            // radius can still be seen.
            List<Point> GoodPoints = new List<Point>();
            GoodPoints.Add(new Point(X, Y));

            // Marks cells already added, across the whole matrix, so that overlapping rays add no
            // duplicates.
            bool[,] mtrG = new bool[mtrWidth, mtrHeight];

            for (int i = 0; i < mtrWidth; i++)
            {
                List<Point> Points = GetListPointInLine(X, Y, i, 0);
                for (int j = 0; j < Points.Count; j++)
                {
                    // A ray stops at the first cell CheckPoint rejects: a cell outside the sector,
                    // a cell beyond the radius that is unlit, or an obstacle, which itself is
                    // still added.
                    if (!CheckPoint(GoodPoints, X, Y, Points[j], mtrG, Radius, Direction, Angle, IsObstracle, IsLighting))
                        break;
                }

                Points = GetListPointInLine(X, Y, i, mtrHeight - 1);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (!CheckPoint(GoodPoints, X, Y, Points[j], mtrG, Radius, Direction, Angle, IsObstracle, IsLighting))
                        break;
                }
            }

            // Left and right columns of the matrix, completing rays toward every border cell.
            for (int i = 0; i < mtrHeight; i++)
            {
                List<Point> Points = GetListPointInLine(X, Y, 0, i);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (!CheckPoint(GoodPoints, X, Y, Points[j], mtrG, Radius, Direction, Angle, IsObstracle, IsLighting))
                        break;
                }
                Points = GetListPointInLine(X, Y, mtrWidth - 1, i);
                for (int j = 0; j < Points.Count; j++)
                {
                    if (!CheckPoint(GoodPoints, X, Y, Points[j], mtrG, Radius, Direction, Angle, IsObstracle, IsLighting))
                        break;
                }
            }
            return GoodPoints;
        }

        /// <summary>
        /// Returns whether the ray may continue past p. The sector test comes first, then the cell
        /// must be within Radius or lit; for example, with Radius=3 a lit cell at distance 4 inside
        /// the sector is accepted. An obstacle is added before false is returned.
        /// </summary>
        private static bool CheckPoint(List<Point> ret, int plX, int plY, Point p, bool[,] mtr,
            int Radius, int Direction, int Angle, IsObstracleDelegate IsObstracle, IsLightingDelegate IsLighting)
        {
            if (!CellInRay(plX, plY, p.X, p.Y, Radius, Direction, Angle) ||
                (!CellInRadius(plX, plY, p.X, p.Y, Radius) && !IsLighting(p.X, p.Y)))
                return false;
            if (!mtr[p.X, p.Y])
            {
                ret.Add(p);
                mtr[p.X, p.Y] = true;
            }
            return !IsObstracle(p.X, p.Y);
        }

        /// <summary>
        /// Writes nextN into cell (i, j) and returns true only when the cell is inside the matrix,
        /// still 0, and lit; otherwise it leaves the cell alone and returns false.
        /// </summary>
        private static bool FillMtrLight(int i, int j, int[,] mtrL, int mtrW, int mtrH, int nextN, IsLightingDelegate IsLighting)
        {
            if (i >= 0 && i < mtrW && j >= 0 && j < mtrH && mtrL[i, j] == 0 && IsLighting(i, j))
            {
                mtrL[i, j] = nextN;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the cells from the viewer, excluding it, to (x, y), including it. Straight and
        /// exact-diagonal lines are stepped exactly; otherwise it steps along the longer axis and
        /// truncates the shorter offset. From (0,0) to (2,4) this gives (0,1), (1,2), (1,3), (2,4).
        /// When both points are equal the list is empty.
        /// </summary>
        private static List<Point> GetListPointInLine3(int plX, int plY, int x, int y)
        {
            List<Point> Points = new List<Point>();
            // одинаковый Y
            if (plY == y)
            {
                if (plX < x)
                    for (int i = plX + 1; i <= x; i++)
                        Points.Add(new Point(i, y));
                else
                    for (int i = plX - 1; i >= x; i--)
                        Points.Add(new Point(i, y));
                return Points;
            }
            // одинаковый X
            if (plX == x)
            {
                if (plY < y)
                    for (int i = plY + 1; i <= y; i++)
                        Points.Add(new Point(x, i));
                else
                    for (int i = plY - 1; i >= y; i--)
                        Points.Add(new Point(x, i));
                return Points;
            }
            int w = Math.Abs(plX - x);
            int h = Math.Abs(plY - y);
            // When w equals h, exactly one of these four sign cases matches, and the w<h and w>h
            // blocks are skipped.
            if (w == h)
            {
                if (x == plX - w && y == plY - h)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX - i, plY - i));
                if (x == plX + w && y == plY + h)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX + i, plY + i));
                if (x == plX + w && y == plY - h)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX + i, plY - i));
                if (x == plX - w && y == plY + h)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX - i, plY + i));
            }
            if (w < h)
            {
                if (x < plX && y < plY)
                    for (int i = 1; i <= h; i++)
                        Points.Add(new Point(plX - (int)(i * ((double)w / h)), plY - i));
                if (x > plX && y > plY)
                    for (int i = 1; i <= h; i++)
                        Points.Add(new Point(plX + (int)(i * ((double)w / h)), plY + i));
                if (x > plX && y < plY)
                    for (int i = 1; i <= h; i++)
                        Points.Add(new Point(plX + (int)(i * ((double)w / h)), plY - i));
                if (x < plX && y > plY)
                    for (int i = 1; i <= h; i++)
                        Points.Add(new Point(plX - (int)(i * ((double)w / h)), plY + i));
            }
            if (w > h)
            {

                if (x < plX && y < plY)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX - i, plY - (int)(i * ((double)h / w))));
                if (x > plX && y > plY)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX + i, plY + (int)(i * ((double)h / w))));
                if (x > plX && y < plY)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX + i, plY - (int)(i * ((double)h / w))));
                if (x < plX && y > plY)
                    for (int i = 1; i <= w; i++)
                        Points.Add(new Point(plX - i, plY + (int)(i * ((double)h / w))));
            }
            return Points;
        }

        /// <summary>
        /// Bresenham line from the start, excluding it, to the end, including it, with
        /// max(|dx|,|dy|) points; equal points give an empty list.
        /// </summary>
        private static List<Point> GetListPointInLine(int xstart, int ystart, int xend, int yend)
        {
            List<Point> MPoint = new List<Point>();
            int x;
            int y;
            int dx = xend - xstart;
            int dy = yend - ystart;
            int incx = dx > 0 ? 1 : dx < 0 ? -1 : 0;
            int incy = dy > 0 ? 1 : dy < 0 ? -1 : 0;
            if (dx < 0)
                dx = -dx;
            if (dy < 0)
                dy = -dy;
            int dxmain;
            int dymain;
            int dxside;
            int dyside;
            // Chooses the longer axis as the main axis; when dx equals dy the else branch runs,
            // and every step turns out diagonal.
            if (dx > dy)
            {
                dxmain = incx;
                dymain = 0;
                dxside = dy;
                dyside = dx;
            }
            else
            {
                dxmain = 0;
                dymain = incy;
                dxside = dx;
                dyside = dy;
            }
            x = xstart;
            y = ystart;
            // Starting the error at half the main length rounds the side steps. For (0,0) to
            // (4,2): error 2, then 0 → (1,0); −2 → (2,1), reset to 2; 0 → (3,1); −2 → (4,2).
            int error = dyside / 2;
            for (int i = 0; i < dyside; i++)
            {
                error -= dxside;
                if (error < 0)
                {
                    error += dyside;
                    x = x + incx;
                    y = y + incy;
                }
                else
                {
                    x = x + dxmain;
                    y = y + dymain;
                }
                MPoint.Add(new Point(x, y));
            }
            return MPoint;
        }

        /// <summary>
        /// Euclidean distance test with the boundary included; an offset of (3,4) has distance 5,
        /// which is inside r=5.
        /// </summary>
        private static bool CellInRadius(int plX, int plY, int x, int y, int r)
        {
            int w = Math.Abs(plX - x);
            int h = Math.Abs(plY - y);
            double len = Math.Sqrt(w * w + h * h);
            return len <= r;
        }

        /// <summary>
        /// The viewer's own cell is always inside. Otherwise the offset from Direction is wrapped
        /// into −180..180 and compared with half of Angle. With Direction 10, a cell angle of 350
        /// gives 340, wrapped to −20; with Angle 60, 20*2=40 ≤ 60, so the cell is in. Angle 360
        /// accepts every cell.
        /// </summary>
        private static bool CellInRay(int plX, int plY, int x, int y, int r, int Direction, int Angle)
        {
            if ((plX == x) && (plY == y))
                return true;
            double a = EMath.GetAngle(plX, plY, x, y);
            double RealAngle = a - Direction;
            if (RealAngle > 180)
                RealAngle -= 360;
            if (RealAngle < -180)
                RealAngle += 360;
            RealAngle = Math.Abs(RealAngle);
            return RealAngle * 2 <= Angle;
        }
        #endregion

        #region SearchWave
        /// <summary>
        /// Трэкинг волновым алгоритмом по четырем направлениям
        /// </summary>
        /// <param name="FldObs">Стоп-матрица, координаты стоп-терминалы с true</param>
        /// <param name="x">x-координата начала трэка</param>
        /// <param name="y">y-координата начала трэка</param>
        /// <param name="xDest">x-координата конца трэка</param>
        /// <param name="yDest">y-координата конца трэка</param>
        /// <returns>список действий для пошагового трэкинга</returns>
        public static List<TrackAction> SearchWave(bool[,] FldObs, int x, int y, int xDest, int yDest)
        {
            List<TrackAction> Actions = new List<TrackAction>();
            // Stored in the static field before the early returns so that FillNearCells can read
            // it.
            fldObs = FldObs;

            // An empty list is returned when start equals destination, when the destination is an
            // obstacle, and when it is unreachable, so callers cannot tell these cases apart by
            // the result.
            if (x == xDest && y == yDest)
                return Actions;
            if (fldObs[xDest, yDest])
                return Actions;
            sz.X = fldObs.GetUpperBound(0) + 1;
            sz.Y = fldObs.GetUpperBound(1) + 1;

            // Each call allocates a fresh wave matrix; the start is numbered 1 without checking
            // whether it is an obstacle.
            fldW = new int[sz.X, sz.Y];
            fldW[x, y] = 1;

            FillFldW(xDest, yDest);
            if (DestNum == 0)
                return Actions;

            // Only reached when the fill numbered the destination; the walk-back yields DestNum-1
            // actions.
            Actions = FillTrack(DestNum, xDest, yDest);
            return Actions;
        }

        /// <summary>
        /// Трэкинг волновым алгоритмом по восьми направлениям
        /// </summary>
        /// <param name="FldObs">Стоп-матрица, координаты стоп-терминалы с true</param>
        /// <param name="x">x-координата начала трэка</param>
        /// <param name="y">y-координата начала трэка</param>
        /// <param name="xDest">x-координата конца трэка</param>
        /// <param name="yDest">y-координата конца трэка</param>
        /// <returns>список действий для пошагового трэкинга</returns>
        public static List<TrackAction8> SearchWave8(bool[,] FldObs, int x, int y, int xDest, int yDest)
        {
            List<TrackAction8> Actions = new List<TrackAction8>();
            // Same flow as SearchWave, but the fill and the walk-back also use diagonal
            // neighbours.
            fldObs = FldObs;

            if (x == xDest && y == yDest)
                return Actions;
            if (fldObs[xDest, yDest])
                return Actions;
            sz.X = fldObs.GetUpperBound(0) + 1;
            sz.Y = fldObs.GetUpperBound(1) + 1;

            fldW = new int[sz.X, sz.Y];
            fldW[x, y] = 1;

            FillFldW8(xDest, yDest);
            if (DestNum == 0)
                return Actions;

            Actions = FillTrack8(DestNum, xDest, yDest);
            return Actions;
        }

        /// <summary>
        /// Each pass n scans the whole grid for cells numbered n-1 and numbers their free
        /// neighbours n. Cells numbered in this pass are not expanded until the next one. The fill
        /// stops when a pass numbers nothing or as soon as the destination gets a number. From
        /// (0,0) to (2,0) on an open grid: pass 2 numbers (1,0) and (0,1), and pass 3 gives
        /// DestNum=3.
        /// </summary>
        private static void FillFldW(int xDest, int yDest)
        {
            int n = 2;
            bool f = true;
            DestNum = 0;
            while (f)
            {
                f = false;
                for (int i = 0; i < sz.X; i++)
                    for (int j = 0; j < sz.Y; j++)
                        if (fldW[i, j] == n - 1)
                        {
                            if (FillNearCells(n, i, j, xDest, yDest))
                                f = true;
                            if (DestNum != 0)
                                return;
                        }
                n++;
            }
        }

        /// <summary>
        /// Numbers the up, down, left and right neighbours that are inside the grid, still 0 and
        /// not obstacles. The start holds 1, so it is never renumbered. Returns whether any cell
        /// was numbered.
        /// </summary>
        private static bool FillNearCells(int num, int x, int y, int xDest, int yDest)
        {
            bool fl = false;
            if (y > 0 && fldW[x, y - 1] == 0 && !fldObs[x, y - 1])
            {
                fldW[x, y - 1] = num;
                if (x == xDest && y - 1 == yDest)
                    DestNum = num;
                fl = true;
            }
            if (y < sz.Y - 1 && fldW[x, y + 1] == 0 && !fldObs[x, y + 1])
            {
                fldW[x, y + 1] = num;
                if (x == xDest && y + 1 == yDest)
                    DestNum = num;
                fl = true;
            }
            if (x > 0 && fldW[x - 1, y] == 0 && !fldObs[x - 1, y])
            {
                fldW[x - 1, y] = num;
                if (x - 1 == xDest && y == yDest)
                    DestNum = num;
                fl = true;
            }
            if (x < sz.X - 1 && fldW[x + 1, y] == 0 && !fldObs[x + 1, y])
            {
                fldW[x + 1, y] = num;
                if (x + 1 == xDest && y == yDest)
                    DestNum = num;
                fl = true;
            }
            return fl;
        }

        /// <summary>
        /// Walks from the destination down the wave numbers. At each cell it takes the first
        /// neighbour numbered one less, checking up, down, left and right in that order, so ties
        /// favour that order. Each action is inserted at the front and names the forward move from
        /// the neighbour into the current cell. The walk ends at the start, numbered 1.
        /// </summary>
        private static List<TrackAction> FillTrack(int DestNum, int xDest, int yDest)
        {
            List<TrackAction> Actions = new List<TrackAction>();
            int x = xDest;
            int y = yDest;
            for (int i = DestNum - 1; i >= 1; i--)
            {
                if (y > 0 && fldW[x, y - 1] == i)
                {
                    y = y - 1;
                    i = fldW[x, y];
                    // The neighbour lies at y-1, so the forward step into the current cell goes
                    // toward y+1, which is moveDown.
                    Actions.Insert(0, TrackAction.moveDown);
                    continue;
                }

                if (y < sz.Y - 1 && fldW[x, y + 1] == i)
                {
                    y = y + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction.moveUp);
                    continue;
                }

                if (x > 0 && fldW[x - 1, y] == i)
                {
                    x = x - 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction.moveRight);
                    continue;
                }

                if (x < sz.X - 1 && fldW[x + 1, y] == i)
                {
                    x = x + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction.moveLeft);
                    continue;
                }
            }
            return Actions;
        }

        /// <summary>
        /// Same pass scheme as FillFldW over eight neighbours; a diagonal step counts as one step,
        /// like an orthogonal one.
        /// </summary>
        private static void FillFldW8(int xDest, int yDest)
        {
            int n = 2;
            bool f = true;
            DestNum = 0;
            while (f)
            {
                f = false;
                for (int i = 0; i < sz.X; i++)
                    for (int j = 0; j < sz.Y; j++)
                        if (fldW[i, j] == n - 1)
                        {
                            if (FillNearCells8(n, i, j, xDest, yDest))
                                f = true;
                            if (DestNum != 0)
                                return;
                        }
                n++;
            }
        }

        /// <summary>
        /// Diagonal neighbours are numbered without checking the two orthogonal cells beside them,
        /// so a path can pass diagonally between two obstacles that touch at corners.
        /// </summary>
        private static bool FillNearCells8(int num, int x, int y, int xDest, int yDest)
        {
            bool fl = false;
            if (y > 0)
            {
                if (fldW[x, y - 1] == 0 && !fldObs[x, y - 1])
                {
                    fldW[x, y - 1] = num;
                    if (x == xDest && y - 1 == yDest)
                        DestNum = num;
                    fl = true;
                }

                if (x > 0 && fldW[x - 1, y - 1] == 0 && !fldObs[x - 1, y - 1])
                {
                    fldW[x - 1, y - 1] = num;
                    if (x - 1 == xDest && y - 1 == yDest)
                        DestNum = num;
                    fl = true;
                }
                
                if (x < sz.X - 1 && fldW[x + 1, y - 1] == 0 && !fldObs[x + 1, y - 1])
                {
                    fldW[x + 1, y - 1] = num;
                    if (x + 1 == xDest && y - 1 == yDest)
                        DestNum = num;
                    fl = true;
                }
            }

            if (y < sz.Y - 1)
            {
                if (fldW[x, y + 1] == 0 && !fldObs[x, y + 1])
                {
                    fldW[x, y + 1] = num;
                    if (x == xDest && y + 1 == yDest)
                        DestNum = num;
                    fl = true;
                }

                if (x > 0 && fldW[x - 1, y + 1] == 0 && !fldObs[x - 1, y + 1])
                {
                    fldW[x - 1, y + 1] = num;
                    if (x - 1 == xDest && y + 1 == yDest)
                        DestNum = num;
                    fl = true;
                }
                
                if (x < sz.X - 1 && fldW[x + 1, y + 1] == 0 && !fldObs[x + 1, y + 1])
                {
                    fldW[x + 1, y + 1] = num;
                    if (x + 1 == xDest && y + 1 == yDest)
                        DestNum = num;
                    fl = true;
                }
            }

            if (x > 0 && fldW[x - 1, y] == 0 && !fldObs[x - 1, y])
            {
                fldW[x - 1, y] = num;
                if (x - 1 == xDest && y == yDest)
                    DestNum = num;
                fl = true;
            }
            if (x < sz.X - 1 && fldW[x + 1, y] == 0 && !fldObs[x + 1, y])
            {
                fldW[x + 1, y] = num;
                if (x + 1 == xDest && y == yDest)
                    DestNum = num;
                fl = true;
            }
            return fl;
        }

        /// <summary>
        /// Same walk-back as FillTrack. The four orthogonal neighbours are tried before the
        /// diagonals, so among equal numbers straight steps win.
        /// </summary>
        private static List<TrackAction8> FillTrack8(int DestNum, int xDest, int yDest)
        {
            List<TrackAction8> Actions = new List<TrackAction8>();
            int x = xDest;
            int y = yDest;
            for (int i = DestNum - 1; i >= 1; i--)
            {
                if (y > 0 && fldW[x, y - 1] == i)
                {
                    y = y - 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveDown);
                    continue;
                }

                if (y < sz.Y - 1 && fldW[x, y + 1] == i)
                {
                    y = y + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveUp);
                    continue;
                }

                if (x > 0 && fldW[x - 1, y] == i)
                {
                    x = x - 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveRight);
                    continue;
                }

                if (x < sz.X - 1 && fldW[x + 1, y] == i)
                {
                    x = x + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveLeft);
                    continue;
                }

                if (x > 0 && y > 0 && fldW[x - 1, y - 1] == i)
                {
                    x = x - 1;
                    y = y - 1;
                    i = fldW[x, y];
                    // The neighbour lies at x-1, y-1, so the forward step goes toward x+1 and y+1,
                    // which is moveDownRight.
                    Actions.Insert(0, TrackAction8.moveDownRight);
                    continue;
                }

                if (x < sz.X - 1 && y > 0 && fldW[x + 1, y - 1] == i)
                {
                    x = x + 1;
                    y = y - 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveDownLeft);
                    continue;
                }

                if (x > 0 && y < sz.Y - 1 && fldW[x - 1, y + 1] == i)
                {
                    x = x - 1;
                    y = y + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveUpRight);
                    continue;
                }

                if (x < sz.X - 1 && y < sz.Y - 1 && fldW[x + 1, y + 1] == i)
                {
                    x = x + 1;
                    y = y + 1;
                    i = fldW[x, y];
                    Actions.Insert(0, TrackAction8.moveUpLeft);
                    continue;
                }
            }
            return Actions;
        }

        /// <summary>
        /// Сгенерировать стоп-матрицу из всего поля
        /// </summary>
        /// <param name="fldSzX">Длина матрицы</param>
        /// <param name="fldSzY">Высота матрицы</param>
        /// <param name="IsObs">Определяет препятствие</param>
        /// <returns>Стоп-матрица препятствий</returns>
        public static bool[,] GenFldObs(int fldSzX, int fldSzY, IsObstracleDelegate IsObs)
        {
            // Calls IsObs once for every cell of the field.
            bool[,] Gen = new bool[fldSzX, fldSzY];
            for (int i = 0; i < fldSzX; i++)
                for (int j = 0; j < fldSzY; j++)
                    Gen[i, j] = IsObs(i, j);
            
            return Gen;
        }

        /// <summary>
        /// Сгенерировать стоп-матрицу из части поля
        /// </summary>
        /// <param name="fldSzX">Длина матрицы</param>
        /// <param name="fldSzY">Высота матрицы</param>
        /// <param name="IsObs">Определяет препятствие</param>
        /// <param name="rect">Часть поля</param>
        /// <returns>Стоп-матрица препятствий</returns>
        public static bool[,] GenFldObs(int fldSzX, int fldSzY, IsObstracleDelegate IsObs, Rectangle rect)
        {
            // Gen[i, j] stands for field cell (rect.X+i, rect.Y+j), so coordinates passed to
            // SearchWave with this matrix must be relative to rect. Cells that fall outside the
            // field stay false, which makes them passable.
            bool[,] Gen = new bool[rect.Width, rect.Height];
            for (int i = 0; i < rect.Width; i++)
                for (int j = 0; j < rect.Height; j++)
                {
                    int sx = rect.X + i;
                    int sy = rect.Y + j;
                    if (sx >= 0 & sx < fldSzX & sy >= 0 & sy < fldSzY)
                        Gen[i, j] = IsObs(sx, sy);
                }
 
            return Gen;
        }
        #endregion
    }
}
