#region

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

/// <summary>
/// Utility static class for any function 
/// </summary>
public static class Utility
{
    /// <summary>
    /// This function is use to split a long text to smaller pieces text 
    /// that can fit the width of the widget
    /// </summary>
    /// <param name="input"> Input long text</param>
    /// <param name="lineLength"> The width of the box</param>
    /// <returns></returns>
    public static string SplitLineToFitWidth(this string input, int lineLength)
    {
        // Every word is appended after a space, and the final Substring drops the leading one. A
        // word longer than lineLength stays whole on its own line. Example: "aa bb cc" at 6 gives
        // "aa bb\ncc".
        var arr = input.Split(' ');
        var splitString = string.Empty;
        string tempLine = string.Empty;
        foreach (var s in arr)
        {
            string d = tempLine + ' ' + s;
            if (d.Length > lineLength)
            {
                splitString += tempLine + '\n';
                tempLine = s;
            }
            else
            {
                tempLine = d;
            }
        }
        splitString += tempLine;
        return splitString.Substring(1, splitString.Length - 1);
    }

    /// <summary>
    /// Returns only the leading words that fit within lineLength, counting one space before each
    /// word. It stops at the first word that doesn't fit.
    /// </summary>
    public static string TrimText(string input, int lineLength)
    {
        var arr = input.Split(' ');
        var splitString = string.Empty;
        var tempLine = string.Empty;
        foreach (var s in arr)
        {
            string d = tempLine + ' ' + s;
            if (d.Length > lineLength)
            {
                return tempLine.TrimStart(' ');
            }
            else
            {
                tempLine = d;
            }
        }
        splitString += tempLine;
        return splitString.Substring(1, splitString.Length - 1);
    }

    /// <summary>
    /// Convert 2D array to 1D array
    /// </summary>
    /// <param name="srcArray"> 2D array</param>
    /// <returns> 1D array</returns>
    public static int[] Convert2DTo1DArray(int[,] srcArray)
    {
        // Copies raw row-major memory. Example: [2,3] gives 6 ints, and row 1 starts at index 3.
        int[] destArray = new int[srcArray.Length];
        Buffer.BlockCopy(srcArray, 0, destArray, 0, srcArray.Length * sizeof(int));

        return destArray;
    }

    /// <summary>
    /// Convert 1D array to 2D array
    /// </summary>
    /// <param name="srcArray"> 1D array</param>
    /// <param name="row"> </param>
    /// <param name="col"></param>
    /// <returns></returns>
    public static int[,] Convert1DTo2DArray(int[] srcArray, int row, int col)
    {
        // srcArray must hold at least row*col items.
        int[,] destArray = new int[row, col];

        for (int i = 0; i < row; i++)
        {
            Buffer.BlockCopy(srcArray, i * col * sizeof(int), destArray, i * col * sizeof(int), col * sizeof(int));
        }

        return destArray;
    }

    /// <summary>
    /// Uses the same row-major layout: [i,j] comes from index i*col+j.
    /// </summary>
    public static int[,] Convert1DTo2DArray(this List<int> src, int row, int col)
    {
        int[,] result = new int[row, col];
        for (int i = 0; i < row; ++i)
        {
            for (int j = 0; j < col; ++j)
            {
                result[i, j] = src[i * col + j];
            }
        }
        return result;
    }

    public static string GetDeviceName()
    {
        return SystemInfo.deviceModel;
    }
}
