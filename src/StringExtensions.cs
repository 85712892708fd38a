/*
 * String helpers that cut a count of characters off the end, strip a given prefix or suffix once,
 * or join the pieces between separator characters with a replacement.
 */
using UnityEngine;
using System;

public static class StringExtensions
{
  public static string RemoveEnd(this string str, int numCharsToRemove)
  {
    // A count larger than the length gives an empty string.
    return str.Substring(0, Mathf.Max(0, str.Length - numCharsToRemove));
  }

	public static string TrimStart(this string str, string strToRemove)
	{
		if (str.StartsWith(strToRemove))
		{
			str = str.Remove(0, strToRemove.Length);
		}
		
	    return str;
	}

	public static string TrimEnd(this string str, string strToRemove)
	{
		if (str.EndsWith(strToRemove))
		{
			str = str.RemoveEnd(strToRemove.Length);
		}

		return str;
	}
	
	public static string Replace(this string s, char[] separators, string newVal)
	{
		// Empty pieces are dropped, so "a,,b" with ',' and "-" gives "a-b".
		return String.Join(newVal, s.Split(separators, StringSplitOptions.RemoveEmptyEntries));
	}
}
