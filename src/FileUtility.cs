/*
 * Reads a whole file as one string or as a list of lines, and writes a string to a file, each
 * through a stream that its using block disposes even when the read or write throws.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Utility for file and path operations
/// </summary>
public static class FileUtility
{
    public static string ReadAllText(string filename)
    {
        string result;

        using (StreamReader stream = new StreamReader(filename))
        {
            result = stream.ReadToEnd();
            stream.Close();
        }

        return result;
    }

    public static List<string> ReadAllLines(string filename)
    {
        List<string> result = new List<string>();

        using (StreamReader stream = new StreamReader(filename))
        {
            string line;
            // Each added line has its line terminator stripped, so joining the list does not
            // restore the original line endings.
            while ((line = stream.ReadLine()) != null)
            {
                result.Add(line);
            }
        }

        return result;
    }

    public static void WriteAllText(string path, string content)
    {
        // File.CreateText creates the file or truncates an existing one, so earlier content is
        // replaced.
        using (StreamWriter stream = File.CreateText(path))
        {
            stream.Write(content);
            stream.Close();
        }
    }
}
