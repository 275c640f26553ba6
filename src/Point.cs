/// <summary>
/// An immutable integer pair with vector addition and value equality. == compares X and Y, Equals
/// accepts only boxed Points, and the hash XORs X times 397 with Y, so (1, 2) hashes to 397 ^ 2 =
/// 399.
/// </summary>
public struct Point
{
    public Point(int x, int y) : this()
    {
        X = x;
        Y = y;
    }

    public int X { get; private set; }

    public int Y { get; private set; }

    public static Point operator +(Point a, Point b)
    {
        return new Point(a.X + b.X, a.Y + b.Y);
    }

    public static bool operator ==(Point a, Point b)
    {
        return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(Point a, Point b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Point && this == (Point)obj;
    }

    public override int GetHashCode()
    {
        return X * 397 ^ Y;
    }
}
