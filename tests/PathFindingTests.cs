using System.Collections.Generic;
using Xunit;

public class PathFindingTests
{
    // 0 is an empty cell; the outer ring of the map is always empty.
    private static readonly int[,] Map =
    {
        { 0, 0, 0, 0, 0, 0 },
        { 0, 1, 0, 0, 1, 0 },
        { 0, 2, 0, 7, 5, 0 },
        { 0, 8, 2, 6, 7, 0 },
        { 0, 3, 9, 9, 3, 0 },
        { 0, 0, 0, 0, 0, 0 }
    };

    private static List<Point> Find(int x1, int y1, int x2, int y2)
    {
        return PathFinding.Find(Map, 6, 6, new Point(x1, y1), new Point(x2, y2));
    }

    [Fact]
    public void ConnectsStraightWithOneTurnAndWithTwoTurnsAroundTheBorder()
    {
        Assert.Equal(new[] { new Point(1, 1), new Point(1, 4) }, Find(1, 1, 1, 4));
        Assert.Equal(new[] { new Point(2, 1), new Point(2, 2), new Point(3, 2) }, Find(2, 1, 3, 2));
        Assert.Equal(new[] { new Point(4, 1), new Point(5, 1), new Point(5, 4), new Point(4, 4) }, Find(4, 1, 4, 4));
    }

    [Fact]
    public void RefusesBlockedAndDifferentTiles()
    {
        Assert.Empty(Find(2, 3, 3, 4));
        Assert.Empty(Find(1, 1, 2, 1));
    }
}
