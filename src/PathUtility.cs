/// <summary>
/// Joins the parts with '/', so ("a", "b") gives "a/b"; an empty argument list throws.
/// </summary>
public static class PathUtility
{
    public static string Combine(params string[] paths)
    {
        string s = paths[0];
        for (int i = 1; i < paths.Length; ++i)
        {
            s += "/" + paths[i];
        }
        return s;
    }
}
