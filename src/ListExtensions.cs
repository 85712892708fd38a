using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class ListExtensions
{
  /// <summary>
  /// For a reference type every added slot shares the one defaultValue instance; the overload below
  /// also builds its new T() only once.
  /// </summary>
  public static void Resize<T>(this List<T> aList, int aNewSize, T defaultValue)
  {
    int size = aList.Count;

    if (aNewSize < size)
    {
      aList.RemoveRange(aNewSize, size - aNewSize);
    }
    else if (aNewSize > size)
    {
      if (aNewSize > aList.Capacity)
        aList.Capacity = aNewSize;

      aList.AddRange(Enumerable.Repeat(defaultValue, aNewSize - size));
    }
  }

  public static void Resize<T>(this List<T> aList, int aSize) where T : new()
  {
    aList.Resize(aSize, new T());
  }

  public static void Shuffle<T>(this IList<T> aList)
  {
    int n = aList.Count;

    while (n > 1)
    {
      n--;
      // The int overload of Range excludes the max, so n+1 lets an item stay in place, as a
      // Fisher–Yates shuffle requires.
      int k = UnityEngine.Random.Range(0, n+1);

      T value = aList[k];
      aList[k] = aList[n];
      aList[n] = value;
    }
  }

  public static T RandomPick<T>(this IList<T> aList)
  {
    if (aList.Count == 0)
      return default(T);
    
    if (aList.Count == 1)
      return aList[0];
    
    int n = UnityEngine.Random.Range(0, aList.Count);
    return aList[n];
  }
  
  /// <summary>
  /// Wraps any index into range: -1 on 3 items gives 2. An empty list throws DivideByZeroException.
  /// </summary>
  public static int RepeatIndex<T>(this IList<T> aList, int aIndex)
  {
    int listLen = aList.Count;
    int res = aIndex % listLen;

    if (res < 0) // Make C# % operator behave like modulo with negative numbers
      res += listLen;

    return res;
  }
  
  /// <summary>
  /// Out-of-range indices clamp to the nearest end; an empty list gives default(T).
  /// </summary>
  public static T SafeGetItem<T>(this IList<T> aList, int aIndex)
  {
    if (aList.Count == 0)
      return default(T);

    return aList[Mathf.Clamp(aIndex, 0, aList.Count - 1)];
  }

  /// <summary>
  /// Returns the item at the specified Index or default(T) if out of range.
  /// </summary>
  /// <returns></returns>
  /// <param name="list">The list containing the item</param>
  /// <param name="index">The desired item Index.</param>
  /// <typeparam name="T">The generic type parameter.</typeparam>
  public static T GetItemOrNull<T> ( this IList<T> list, int  index)
  {
    if (index < 0 || index >= list.Count) 
    {
      return default(T);
    } 
    else 
    {
      return list[index];
    }
  }
}
