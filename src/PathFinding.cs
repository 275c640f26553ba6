/*
 * Checks whether two equal tiles on a grid can be joined by at most three straight segments
 * through empty cells (value 0), and returns the path's corner points. Find tries a direct line
 * first, then one turn, then two turns, all built from the rays that GetLines casts from each
 * endpoint. The first path found is returned, not the shortest one. Paths never leave the board,
 * because rays stop at its edge. Cells are map[X, Y], with X the row from 0 to mapHeight-1 and Y
 * the column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathFinding
{
    /// <summary>
    /// Returns [start, target] for a straight link, [start, corner, target] for one turn, [start,
    /// corner, corner, target] for two turns, or an empty list. Both positions must lie inside the
    /// map.
    /// </summary>
    public static List<Point> Find(int[,] map, int mapHeight, int mapWidth, Point startPosition, Point targetPosition)
    {
        // Neu 2 diem khong cung loai, return empty
        if (map[startPosition.X, startPosition.Y] != map[targetPosition.X, targetPosition.Y])
        {
            return new List<Point>();
        }

        // get 4 line from root point
        var startLines = GetLines(map, startPosition, mapHeight, mapWidth);

        // Neu target point la 1 trong 4 line tu startPoint, return line
        if (startLines.Any(line => line.Contains(targetPosition)))
        {
            // For a non-empty tile, the target can only appear here as the last, blocking cell of
            // one of the start's rays.
            return new List<Point>
                {
                    startPosition,
                    targetPosition
                }; 
        }

        // get 4 line from target point
        var targetLines = GetLines(map, targetPosition, mapHeight, mapWidth);
        
        // Kiem tra co line nao tot qua 1 lan doi huong tu 2 root point
        foreach (var startLine in startLines)
        {
            foreach (var targetLine in targetLines)
            {
                var line = Get1ChangeDirectionLine(startLine, targetLine);
                if (line.Any())
                {
                    return line;
                }
            }
        }

        // Kiem tra co line nao tot qua 2 lan doi huong tu 2 root point
        foreach (var startLine in startLines)
        {
            foreach (var targetLine in targetLines)
            {
                var line = Get2ChangeDirectionLine(map, startLine, targetLine);
                if (line.Any())
                {
                    return line;
                }
            }
        }
        
        return new List<Point>();
    }

    /// <summary>
    /// Builds up to four rays from rootPoint, in the order up, right, down, left. Each ray starts
    /// with rootPoint, adds empty cells, and ends with the first non-empty cell it meets, or stops
    /// at the board edge. A ray with nothing past the root is dropped. Example: root (2,2), with
    /// (1,2) empty and a tile at (0,2), gives the up ray [(2,2),(1,2),(0,2)].
    /// </summary>
    static List<List<Point>> GetLines(int[,] map, Point rootPoint, int mapHeigth, int mapWidth)
    {
        List<List<Point>> lines = new List<List<Point>>();

        //0 = up, 1 = right, 2 = down, 3 = left
        Point[] directions = {new Point(-1, 0), new Point(0, 1), new Point(1, 0), new Point(0, -1)};

        foreach (var direction in directions)
        {
            List<Point> pointList = new List<Point>(){rootPoint};
            var tmpPosition = rootPoint;

            while (true)
            {
                Point destPosition = new Point(tmpPosition.X + direction.X, tmpPosition.Y + direction.Y);

                if (destPosition.X < 0 ||
                    destPosition.X >= mapHeigth ||
                    destPosition.Y < 0 ||
                    destPosition.Y >= mapWidth)
                {
                    break;
                }

                pointList.Add(destPosition);
                
                if (map[destPosition.X, destPosition.Y] != 0)
                {
                    break;
                }
                
                tmpPosition = destPosition;
            }

            if (pointList.Count > 1)
            {
                lines.Add(pointList);
            }
        }
        return lines;
    } 

    /// <summary>
    /// Looks for a cell that a start ray and a target ray share; that cell becomes the only corner.
    /// The last element of each ray is skipped because it may be a tile, so an empty cell at a
    /// ray's end is skipped too. Example: down ray [(1,1),(2,1),(3,1),(4,1)] and left ray
    /// [(3,3),(3,2),(3,1),(3,0)] share (3,1), giving [(1,1),(3,1),(3,3)].
    /// </summary>
    static List<Point> Get1ChangeDirectionLine(List<Point> line1, List<Point> line2)
    {
        List<Point> points = new List<Point>();

        for (int i = 0; i < line1.Count - 1; i++)
        {
            var tmpPoint = line1[i];

            for (int j = 0; j < line2.Count - 1; j++)
            {
                if (tmpPoint == line2[j])
                {
                    points.Add(line1[0]);
                    points.Add(line1[i]);
                    points.Add(line2[0]);

                    return points;
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Tests each empty cell p1 on a start ray against each empty cell p2 on a target ray. It
    /// returns [start, p1, p2, target] for the first pair that IsPosibleLine joins. Starting at
    /// index 1 excludes the roots, and the zero checks exclude blocking tiles.
    /// </summary>
    static List<Point> Get2ChangeDirectionLine(int[,] map, List<Point> line1, List<Point> line2)
    {
        List<Point> points = new List<Point>();

        for (int i = 1; i < line1.Count; i++)
        {
            var p1 = line1[i];
            if (map[p1.X, p1.Y] != 0)
            {
                continue;
            }

            for (int j = 1; j < line2.Count; j++)
            {
                if (map[line2[j].X, line2[j].Y] != 0)
                {
                    continue;
                }

                if (IsPosibleLine(map, p1, line2[j]))
                {
                    points.Add(line1[0]);
                    points.Add(p1);
                    points.Add(line2[j]);
                    points.Add(line2[0]);

                    return points;
                }
            }
        }

        return points;
    }

    /// <summary>
    /// True when the two points share a row or column and every cell after startPoint, up to and
    /// including targetPoint, is empty. The step turns a difference into -1, 0 or 1: dX -3 gives
    /// -3/3 = -1, and dX 0 gives 0/1 = 0. Equal points or a diagonal pair give false.
    /// </summary>
    private static bool IsPosibleLine(int[,] map, Point startPoint, Point targetPoint)
    {
        if (startPoint == targetPoint)
        {
            return false;
        }

        int signX = (targetPoint.X - startPoint.X) / Mathf.Max(Mathf.Abs(targetPoint.X - startPoint.X), 1);
        int signY = (targetPoint.Y - startPoint.Y) / Mathf.Max(Mathf.Abs(targetPoint.Y - startPoint.Y), 1);

        if (signX != 0 && signY != 0)
        {
            return false;
        }
        
        var tmpPoint = startPoint;

        while (true)
        {
            var pos = new Point(tmpPoint.X + signX, tmpPoint.Y + signY);
            if (map[pos.X, pos.Y] != 0)
            {
                return false;
            }

            if (pos == targetPoint)
            {
                return true;
            }
            
            tmpPoint = pos;
        }
    }

    /// <summary>
    /// Walks the same way as IsPosibleLine, but returns the cells strictly between the two points.
    /// Neighbouring points give an empty list, and null means no straight empty segment exists.
    /// </summary>
    static List<Point> GetPosibleLine(int[,] map, Point startPoint, Point targetPoint)
    {
        if (startPoint == targetPoint)
        {
            return null;
        }

        int signX = (targetPoint.X - startPoint.X) / Mathf.Max(Mathf.Abs(targetPoint.X - startPoint.X), 1);
        int signY = (targetPoint.Y - startPoint.Y) / Mathf.Max(Mathf.Abs(targetPoint.Y - startPoint.Y), 1);

        if (signX != 0 && signY != 0)
        {
            return null;
        }

        var line = new List<Point>();
        var tmpPoint = startPoint;

        while (true)
        {
            var pos = new Point(tmpPoint.X + signX, tmpPoint.Y + signY);
            if (map[pos.X, pos.Y] != 0)
            {
                return null;
            }

            if (pos != targetPoint)
            {
                line.Add(pos);
                tmpPoint = pos;
            }
            else
            {
                return line;
            }
        }
    }
}
