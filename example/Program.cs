/*
 * Builds an obstacle grid from the text maze, prints the four-direction path from the top-left
 * cell (0,0) to the bottom-right cell (5,4), then opens a modal value dialog whose handler prints
 * the confirmed text.
 */
using System;
using System.Collections.Generic;
using SelsaLin;

namespace Example
{
    // Пример вызова библиотеки: путь по лабиринту и форма редактирования значения
    class Program
    {
        static string[] maze =
        {
            ".#....",
            ".#.##.",
            ".#..#.",
            ".##.#.",
            "....#.",
        };

        /// <summary>
        /// Windows Forms dialogs need the main thread in single-threaded apartment mode.
        /// </summary>
        [STAThread]
        static void Main()
        {
            int w = maze[0].Length;
            int h = maze.Length;
            bool[,] obs = Labyrinth.GenFldObs(w, h, (x, y) => maze[y][x] == '#');

            List<TrackAction> track = Labyrinth.SearchWave(obs, 0, 0, w - 1, h - 1);
            Console.WriteLine("Path from (0,0) to (" + (w - 1) + "," + (h - 1) + "): " + track.Count + " moves");
            Console.WriteLine(string.Join(" ", track));

            Comm.EditValueShowForm("Enter a value", "initial",
                value => Console.WriteLine("Confirmed value: " + value));
        }
    }
}
