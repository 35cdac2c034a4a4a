/*
 * Turns CSV text into a string grid indexed [column, row], then into song Items keyed by path.
 * GetConfig gets the grid from SplitCsvGrid, which splits each line with SplitCsvLine. It reads
 * the first row as headers to find each field's column, then builds one Item from each later row,
 * using fallback values for numbers that fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine;

public class CSVReader : MonoBehaviour
{
    /// <summary>
    /// Joins the grid row by row, putting '|' after each cell and a newline after each row.
    /// </summary>
    public static void DebugOutputGrid(string[,] grid)
    {
        string textOutput = string.Empty;
        for (int y = 0; y < grid.GetUpperBound(1); y++)
        {
            for (int x = 0; x < grid.GetUpperBound(0); x++)
            {
                textOutput += grid[x, y];
                textOutput += "|";
            }
            textOutput += "\n";
        }
    }

    /// <summary>
    /// csvText is split before the empty check, so it must not be null; an empty string yields an
    /// empty dictionary.
    /// </summary>
    public static Dictionary<string, Item> GetConfig(string csvText)
    {
        string[,] grid = SplitCsvGrid(csvText, true);
        Dictionary<string, Item> songList = new Dictionary<string, Item>();
        if (!string.IsNullOrEmpty(csvText))
        {
            // A field whose header is absent keeps -1, which x never equals, so that field is
            // never filled.
            int indexPath = -1;
            int indexName = -1;
            int indexBmp = -1;
            int indexStartTime = -1;
            int indexDiamonds = -1;
            int indexType = -1;
            int indexMp3Version = -1;

            //find header
            for (int i = 0; i < grid.GetUpperBound(0); i++)
            {
                if (grid[i, 0] != null)
                {
                    string headerString = grid[i, 0].Trim();
                    if (headerString != string.Empty)
                    {
                        // Headers must match exactly after trimming, case included. Unknown ones
                        // are ignored, and a repeated header keeps its rightmost column.
                        if (headerString == "Path")
                            indexPath = i;
                        else if (headerString == "Name")
                            indexName = i;
                        else if (headerString == "BMP")
                            indexBmp = i;
                        else if (headerString == "StartTime")
                            indexStartTime = i;
                        else if(headerString == "Diamonds")
                            indexDiamonds = i;
                        else if (headerString == "Type")
                            indexType = i;
                        else if (headerString == "MP3 version")
                            indexMp3Version = i;
                    }
                }
            }
            // Row 0 holds the headers. The grid is one larger than the data in each direction, so
            // stopping below GetUpperBound still covers every real cell. Cells past a short row's
            // end are null, which leaves that field unset.
            for (int y = 1; y < grid.GetUpperBound(1); y++)
            {
                Item item = new Item();
                for (int x = 0; x < grid.GetUpperBound(0); x++)
                {
                    if (grid[x, y] != null)
                    {
                        string value = grid[x, y].Trim();
                        if(x == indexPath)
                        {
                            item.path = value;
                        }else if (x == indexName)
                        {
                            item.name = value;
                        }
                        else if (x == indexBmp)
                        {
                            // Fallbacks apply only when the cell exists: "fast" gives 100 and
                            // "120" gives 120, and Diamonds likewise falls back to 50.
                            item.bmp = 100f;
                            float bmp;
                            if (float.TryParse(value, out bmp)) item.bmp = bmp;
                        }
                        else if (x == indexStartTime)
                        {
                            item.startTime = 0;
                            float.TryParse(value, out item.startTime);
                        }else if (x == indexDiamonds)
                        {
                            item.diamonds = 50;
                            int diamonds;
                            if (int.TryParse(value, out diamonds)) item.diamonds = diamonds;
                        }else if(x == indexType)
                        {
                            item.type = value;
                        }else if (x == indexMp3Version &&  !string.IsNullOrEmpty(value))
                        {
                            // An empty version cell is skipped. A non-integer one gives 0, as does
                            // a bad StartTime, because TryParse writes 0 on failure.
                            item.version = 0;
                            int.TryParse(value, out item.version);
                        }
                    }
                }
                // A row needs a non-empty name and path, and when a path repeats the first row
                // wins.
                if (!string.IsNullOrEmpty(item.name) && !string.IsNullOrEmpty(item.path) && !songList.ContainsKey(item.path))
                    songList.Add(item.path, item);
            }
        }
        return songList;
    }


    /// <summary>
    /// Example: lines "a,b" and "c,d,e" give width 3 and a 4 by 3 grid, since both sizes get one
    /// spare slot; empty lines add no width but still take a row.
    /// </summary>
    public static string[,] SplitCsvGrid(string csvText, bool useCommas = false)
    {
        string[] lines = csvText.Split("\n"[0]);

        // finds the max width of row
        int width = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length > 0)
            {
                string[] row = SplitCsvLine(lines[i], useCommas);
                width = Mathf.Max(width, row.Length);
            }
        }

        // creates new 2D string grid to output to
        string[,] outputGrid = new string[width + 1, lines.Length + 1];
        for (int y = 0; y < lines.Length; y++)
        {
            string[] row = SplitCsvLine(lines[y], useCommas);
            for (int x = 0; x < row.Length; x++)
            {
                outputGrid[x, y] = row[x];

                // This line was to replace "" with " in my output. 
                // Include or edit it as you wish.
                outputGrid[x, y] = outputGrid[x, y].Replace("\"\"", "\"");
            }
        }
        return outputGrid;
    }

    // splits a CSV row 
    public static string[] SplitCsvLine(string line, bool useCommas)
    {
        // Spaces, tabs and commas all separate fields, and runs of them count as one, so a field
        // can never hold a space or be empty.
        if (!useCommas)
        {
            return line.Split(new char[] { ' ', '\t', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        }
        // Each match is one field: an empty one before a comma, a quoted one with its quotes
        // dropped and its commas kept, or an unquoted run up to the next comma. Example:
        // a,"b,c",,d gives a, b,c, an empty field, then d. Under ExplicitCapture only x captures,
        // which makes it group 1.
        return (from Match m in Regex.Matches(line,
        @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
        RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }
}
