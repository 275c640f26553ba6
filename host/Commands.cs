/*
 * Parses one text command per call and acts on the live scene through Engine. It can list objects,
 * click an object found by name, hierarchy path or screen point, release Escape, set a wait or
 * quit. Execute is the entry point and the other methods are helpers it calls. WaitUntil is the
 * only state: a time on the caller's clock, and the caller holds further commands back until that
 * time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The player's commands: look, click NAME, click PATH, click X Y, key escape, wait SECONDS and quit.
/// </summary>
public class Commands
{
    /// <summary>
    /// Method names that HasMouseHandler looks for; a behaviour declaring any of them makes its
    /// object a candidate for coordinate clicks.
    /// </summary>
    private static readonly string[] MouseMessages = { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" };

    public double WaitUntil { get; private set; }

    public void Execute(string line, double now)
    {
        // RemoveEmptyEntries drops empty words from repeated spaces, so "click  3  4" still splits
        // into three words.
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float x, y, seconds;
        if (words.Length == 0)
        {
            return;
        }
        if (words[0] == "look" && words.Length == 1)
        {
            Look();
        }
        else if (words[0] == "click" && words.Length == 3 && Number(words[1], out x) && Number(words[2], out y))
        {
            // A two-word argument that parses as two numbers is always taken as a coordinate
            // click, so an object whose name is two numbers can't be clicked by name.
            Click(At(x, y), line);
        }
        else if (words[0] == "click" && words.Length > 1)
        {
            // The name is everything after the first space of the original line, so inner spaces
            // survive: "click Main Camera" looks for "Main Camera".
            var name = line.Substring(line.IndexOf(' ') + 1).Trim();
            // A slash switches matching to the full path from the root, such as
            // "PauseLayer/ResumeButton"; otherwise the bare name is compared, and the first match
            // in Engine.ActiveObjects order wins.
            Click(Engine.ActiveObjects.FirstOrDefault(o => (name.Contains("/") ? Path(o) : o.name) == name), line);
        }
        else if (words[0] == "key" && words.Length == 2 && words[1] == "escape")
        {
            Engine.ReleaseKey(KeyCode.Escape);
        }
        else if (words[0] == "wait" && words.Length == 2 && Number(words[1], out seconds))
        {
            // Execute only records the deadline; Program compares its clock with WaitUntil before
            // taking the next command.
            WaitUntil = now + seconds;
        }
        else if (words[0] == "quit" && words.Length == 1)
        {
            Application.Quit();
        }
        else
        {
            Console.WriteLine("Unknown command: " + line);
        }
    }

    /// <summary>
    /// Keeps only objects that have a mouse handler, then hit-tests each one through the renderers
    /// on itself and all its descendants. Among the hits, lower z wins, and ties go to the object
    /// whose own position is nearest the point. Gives null when nothing is hit.
    /// </summary>
    private static GameObject At(float x, float y)
    {
        var active = Engine.ActiveObjects;
        return active
            .Where(o => o.GetComponents<MonoBehaviour>().Any(HasMouseHandler))
            .Select(o => new { Object = o, Renderers = active.Where(r => IsUnder(r, o)).SelectMany(r => r.GetComponents<Renderer>()).ToList() })
            .Where(c => c.Renderers.Any(r => Contains(r.bounds, x, y)))
            .OrderBy(c => c.Object.transform.position.z)
            .ThenBy(c => Math.Pow(c.Object.transform.position.x - x, 2) + Math.Pow(c.Object.transform.position.y - y, 2))
            .Select(c => c.Object)
            .FirstOrDefault();
    }

    /// <summary>
    /// Joins names from the root down with slashes: a ResumeButton under PauseLayer gives
    /// "PauseLayer/ResumeButton".
    /// </summary>
    private static string Path(GameObject go)
    {
        var parent = go.transform.parent;
        return parent == null ? go.name : Path(parent.gameObject) + "/" + go.name;
    }

    private static void Look()
    {
        foreach (var go in Engine.ActiveObjects)
        {
            var position = go.transform.position;
            var spriteRenderer = go.GetComponent<SpriteRenderer>();
            var textMesh = go.GetComponent<TextMesh>();
            // Invariant culture keeps the decimal separator a dot, and newlines in text are
            // escaped, so each object prints as exactly one line with its world position to two
            // decimals.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00}, {2:0.00}, {3:0.00}){4}{5}",
                Path(go), position.x, position.y, position.z,
                spriteRenderer == null || spriteRenderer.sprite == null ? string.Empty : " sprite " + spriteRenderer.sprite.name,
                textMesh == null || string.IsNullOrEmpty(textMesh.text) ? string.Empty : " text \"" + textMesh.text.Replace("\n", "\\n") + "\""));
        }
    }

    private static void Click(GameObject target, string line)
    {
        if (target == null)
        {
            Console.WriteLine("No such object: " + line);
            return;
        }
        Console.WriteLine("Clicked " + Path(target));
        Engine.Click(target);
    }

    private static bool HasMouseHandler(MonoBehaviour behaviour)
    {
        // Walks from the concrete type up to MonoBehaviour, leaving MonoBehaviour out.
        // DeclaredOnly shows only each level's own methods, so the private OnMouseUpAsButton in
        // BaseButtonController is still found for its subclasses.
        for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            if (type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(m => MouseMessages.Contains(m.Name)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when ancestor is go itself or any parent of it, so an object's own renderers count
    /// towards its hit area.
    /// </summary>
    private static bool IsUnder(GameObject go, GameObject ancestor)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            if (t == ancestor.transform)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tests the point against the bounds on the X/Y plane only, ignoring z: center (0, 0) and size
    /// (2, 2) contain (1, -1), because each distance equals the half-size.
    /// </summary>
    private static bool Contains(Bounds bounds, float x, float y)
    {
        return Math.Abs(x - bounds.center.x) <= bounds.size.x / 2 && Math.Abs(y - bounds.center.y) <= bounds.size.y / 2;
    }

    private static bool Number(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
