/*
 * Checks path finding and visibility on a small maze indexed [x, y]. The path tests replay the
 * returned moves with Walk, which fails on any step onto an obstacle, then check the end cell and
 * the move count. Further tests cover unreachable targets, building a grid for part of the field,
 * and LightRange with and without a lighting delegate: radius, direction cone, first obstacle and
 * lit cells beyond the radius.
 */
using System.Collections.Generic;
using System.Drawing;
using SelsaLin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaLin.Tests
{
    public class LabyrinthTests
    {
        static readonly string[] Maze =
        {
            "..#...",
            "..#.#.",
            "....#.",
            ".####.",
            "......",
        };

        static bool[,] MazeObs()
        {
            return Labyrinth.GenFldObs(6, 5, (x, y) => Maze[y][x] == '#');
        }

        // Walks the moves from the start and checks that every step lands on a free cell
        static Point Walk(bool[,] obs, int x, int y, IEnumerable<int> dx, IEnumerable<int> dy)
        {
            var ex = dx.GetEnumerator();
            var ey = dy.GetEnumerator();
            while (ex.MoveNext() && ey.MoveNext())
            {
                x += ex.Current;
                y += ey.Current;
                Assert.False(obs[x, y], "step onto an obstacle at " + x + "," + y);
            }
            return new Point(x, y);
        }

        [Fact]
        public void SearchWaveFindsShortestPathAroundObstacles()
        {
            bool[,] obs = MazeObs();
            List<TrackAction> moves = Labyrinth.SearchWave(obs, 0, 0, 5, 0);
            var dx = moves.ConvertAll(m => m == TrackAction.moveRight ? 1 : m == TrackAction.moveLeft ? -1 : 0);
            var dy = moves.ConvertAll(m => m == TrackAction.moveDown ? 1 : m == TrackAction.moveUp ? -1 : 0);
            Assert.Equal(new Point(5, 0), Walk(obs, 0, 0, dx, dy));
            // The wall at x = 2 forces a detour through row 2:
            // (0,0),(1,0),(1,1),(1,2),(2,2),(3,2),(3,1),(3,0),(4,0),(5,0), which is 9 moves.
            Assert.Equal(9, moves.Count);
        }

        [Fact]
        public void SearchWave8CutsDiagonals()
        {
            bool[,] obs = MazeObs();
            List<TrackAction8> moves = Labyrinth.SearchWave8(obs, 0, 0, 5, 0);
            // Diagonal moves are decoded from their names: the suffix gives the x step and the
            // prefix gives the y step.
            var dx = moves.ConvertAll(m => m.ToString().EndsWith("Right") ? 1 : m.ToString().EndsWith("Left") ? -1 : 0);
            var dy = moves.ConvertAll(m => m.ToString().StartsWith("moveDown") ? 1 : m.ToString().StartsWith("moveUp") ? -1 : 0);
            Assert.Equal(new Point(5, 0), Walk(obs, 0, 0, dx, dy));
            // A 5-move route exists, for example (0,0),(1,1),(2,2),(3,1),(4,0),(5,0); its
            // diagonals pass one blocked corner.
            Assert.Equal(5, moves.Count);
        }

        [Fact]
        public void SearchWaveGivesNoPathToObstacleOrUnreachableCell()
        {
            bool[,] obs = MazeObs();
            // The target (2,0) is itself an obstacle.
            Assert.Empty(Labyrinth.SearchWave(obs, 0, 0, 2, 0));
            obs[4, 0] = true; // окружаем цель препятствиями
            obs[5, 1] = true;
            // With (4,0) and (5,1) added, every neighbour of (5,0), including (4,1), is blocked.
            Assert.Empty(Labyrinth.SearchWave(obs, 0, 0, 5, 0));
            Assert.Empty(Labyrinth.SearchWave8(obs, 0, 0, 5, 0));
        }

        [Fact]
        public void GenFldObsOfWholeFieldAndPart()
        {
            bool[,] whole = MazeObs();
            Assert.True(whole[2, 0]);
            Assert.False(whole[3, 0]);
            Assert.Equal(6, whole.GetLength(0));

            bool[,] part = Labyrinth.GenFldObs(6, 5, (x, y) => Maze[y][x] == '#', new Rectangle(4, 3, 3, 3));
            Assert.Equal(new[] { 3, 3 }, new[] { part.GetLength(0), part.GetLength(1) });
            Assert.True(part[0, 0]);   // (4,3)
            Assert.False(part[1, 0]);  // (5,3)
            Assert.False(part[2, 0]);  // (6,3) вне поля
            Assert.False(part[0, 2]);  // (4,5) вне поля
        }

        [Fact]
        public void LightRangeSeesWithinRadiusAndStopsAtFirstObstacle()
        {
            // The viewer at (3,3) has radius 3, and the only obstacle is (5,3); both overloads
            // must agree, the second with no lit cells.
            IsObstracleDelegate wall = (x, y) => x == 5 && y == 3;
            IsLightingDelegate dark = (x, y) => false;
            foreach (List<Point> seen in new[]
            {
                Labyrinth.LightRange(3, 3, 3, 0, 360, wall, 9, 9),
                Labyrinth.LightRange(3, 3, 3, 0, 360, wall, dark, 9, 9),
            })
            {
                // The viewer's own cell comes first.
                Assert.Equal(new Point(3, 3), seen[0]);
                Assert.Contains(new Point(4, 3), seen);
                Assert.Contains(new Point(5, 3), seen);      // само препятствие видно
                Assert.DoesNotContain(new Point(6, 3), seen); // за препятствием
                Assert.Contains(new Point(3, 0), seen);
                Assert.Contains(new Point(1, 1), seen);       // 2.83 <= 3
                Assert.DoesNotContain(new Point(0, 1), seen); // 3.6 > 3
                // No cell is listed twice.
                Assert.Equal(seen.Count, new HashSet<Point>(seen).Count);
            }
        }

        [Fact]
        public void LightRangeConeLimitsCellsSeen()
        {
            IsObstracleDelegate none = (x, y) => false;
            // Direction 90 смотрит вдоль +y, конус 90 градусов
            foreach (List<Point> seen in new[]
            {
                Labyrinth.LightRange(3, 3, 3, 90, 90, none, 7, 7),
                Labyrinth.LightRange(3, 3, 3, 90, 90, none, (x, y) => false, 7, 7),
            })
            {
                Assert.Contains(new Point(3, 6), seen);
                // (5,5) lies exactly on the 45-degree edge of the cone, 2.83 away, and is
                // included.
                Assert.Contains(new Point(5, 5), seen);
                Assert.DoesNotContain(new Point(3, 0), seen);
                Assert.DoesNotContain(new Point(6, 3), seen);
                // (5,4) is at about 26.6 degrees, 63.4 away from the 90-degree direction, so it
                // falls outside the cone.
                Assert.DoesNotContain(new Point(5, 4), seen);
            }
        }

        [Fact]
        public void LightRangeSeesLitCellPastRadius()
        {
            List<Point> seen = Labyrinth.LightRange(0, 0, 1, 0, 360, (x, y) => false,
                (x, y) => x == 2 && y == 0, 5, 5);
            // A lit cell is seen at distance 2 despite radius 1, while the unlit (0,2) at the same
            // distance is not.
            Assert.Contains(new Point(2, 0), seen);
            Assert.DoesNotContain(new Point(0, 2), seen);
        }
    }
}
