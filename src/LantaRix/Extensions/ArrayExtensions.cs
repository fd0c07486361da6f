using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LantaRix.Common;

namespace LantaRix.Extensions
{
  /// <summary>
  /// Extension methods for arrays. Implements similar methods as IEnumerable,
  /// but ienumerable variants enumerates every element, versus list variants get
  /// element directly by the index.
  /// </summary>
  public static class ArrayExtensions
  {
    public static bool Any<T>(this List<T> list, Func<T, int, bool> predicate)
    {
      for (int i = 0; i < list.Count; i++)
      {
        if (predicate(list[i], i))
        {
          return true;
        }
      }
      return false;
    }

    public static bool Any<T>(this IEnumerable<T> list, Func<T, int, bool> predicate)
    {
      int i = 0;
      foreach(T item in list)
      {
        if(predicate(item, i++))
        {
          return true;
        }
      }
      return false;
    }

    public static bool All<T>(this List<T> list, Func<T, int, bool> predicate)
    {
      for (int i = 0; i < list.Count; i++)
      {
        if (!predicate(list[i], i))
        {
          return false;
        }
      }
      return true;
    }

    public static bool All<T>(this IEnumerable<T> list, Func<T, int, bool> predicate)
    {
      int i = 0;
      foreach(T item in list)
      {
        if(!predicate(item, i++))
        {
          return false;
        }
      }
      return true;
    }

    public static void ForEach<T>(this List<T> list, Action<T, int> action)
    {
      for (int i = 0; i < list.Count; i++)
      {
        action(list[i], i);
      }
    }

    public static int MaxIndex<T, M>(this List<T> list, Func<T, M> selector) where M : IComparable<M>
    {
      if (list.Count == 0)
      {
        return -1;
      }
      M max = selector(list[0]);
      int idx = 0;
      for (int i = 1; i < list.Count; i++)
      {
        M current = selector(list[i]);
        if (current.CompareTo(max) > 0)
        {
          idx = i;
          max = current;
        }
      }
      return idx;
    }

    public static int MinIndex<T, M>(this List<T> list, Func<T, M> selector) where M : IComparable<M>
    {
      if (list.Count == 0)
      {
        return -1;
      }
      M min = selector(list[0]);
      int idx = 0;
      for (int i = 1; i < list.Count; i++)
      {
        M current = selector(list[i]);
        if (current.CompareTo(min) < 0)
        {
          idx = i;
          min = current;
        }
      }
      return idx;
    }

    /// <summary>
    /// Returns -1 for an empty sequence. On ties the first index wins, because only a strictly
    /// greater value replaces it.
    /// </summary>
    public static int MaxIndex<T, M>(this IEnumerable<T> list, Func<T, M> selector)
      where M : IComparable<M>
    {
      M max = default(M);
      int idx = -1;
      int i = 0;
      foreach (T item in list)
      {
        if (i == 0)
        {
          max = selector(item);
          idx = 0;
        }
        else
        {
          M current = selector(item);
          if (current.CompareTo(max) > 0)
          {
            idx = i;
            max = current;
          }
        }
        i++;
      }
      return idx;
    }

    public static int MinIndex<T, M>(this IEnumerable<T> list, Func<T, M> selector)
      where M : IComparable<M>
    {
      M min = default(M);
      int idx = -1;
      int i = 0;
      foreach (T item in list)
      {
        if (i == 0)
        {
          min = selector(item);
          idx = 0;
        }
        else
        {
          M current = selector(item);
          if (current.CompareTo(min) < 0)
          {
            idx = i;
            min = current;
          }
        }
        i++;
      }
      return idx;
    }

    public static int FindIndex<T>(this IEnumerable<T> list, Predicate<T> selector)
    {
      return FindIndex(list, 0, selector);
    }

    public static int FindIndex<T>(this IEnumerable<T> list, int offset, Predicate<T> selector)
    {
      int i = 0;
      foreach (T item in list)
      {
        // The offset only skips earlier elements, which are still enumerated. The returned index
        // counts from the sequence start.
        if (i >= offset && selector(item))
        {
          return i;
        }
        i++;
      }

      return -1;
    }

    /// <summary>
    /// Searches indices startBackwardSearch - count through startBackwardSearch inclusive, which is
    /// count + 1 positions, and returns the last match. For example, start 10 with count 3 checks
    /// indices 7 to 10.
    /// </summary>
    public static int FindLastIndex<T>(this IEnumerable<T> list, int startBackwardSearch, int count, Predicate<T> selector)
    {
      int idx = -1;
      int i = 0;
      int minSearch = startBackwardSearch - count;
      int maxSearch = startBackwardSearch;
      foreach (T item in list)
      {
        if (i >= minSearch && i <= maxSearch && selector(item))
        {
          idx = i;
        }
        i++;
      }
      return idx;
    }

    /// <summary>
    /// More convenient and faster version of list.first(predicate(x)) == x
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="selector"></param>
    /// <returns></returns>
    public static LinkedListNode<T> FindNode<T>(this LinkedList<T> list, Predicate<T> selector)
    {
      LinkedListNode<T> n = list.First;
      for (; n != null && !selector(n.Value); n = n.Next)
      { }
      return n;
    }

    /// <summary>
    /// Find next index of array where condition selector still holds. It searches forward until condition
    /// selector is false or end of list is met. This enables faster enumeration in arrays which enable
    /// quick break conditions and faster search for some elements without enumerating allways whole array.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="startSearchIndex">if less then 0 then 0 is used as starting search index</param>
    /// <param name="selector"></param>
    /// <returns></returns>
    public static int FindForwardWhile<T>(this List<T> list, int startSearchIndex, Predicate<T> selector)
    {
      if (startSearchIndex < 0)
      {
        startSearchIndex = 0;
      }
      int idx = -1;
      for (int i = startSearchIndex; i < list.Count && selector(list[i]); i++)
      {
        idx = i;
      }
      // idx never exceeds list.Count - 1, so this branch cannot be taken. It returns -1 when the
      // first element already fails.
      if (idx == list.Count)
      {
        idx = -1;
      }
      return idx;
    }

    /// <summary>
    /// Find next index of array where condition selector still holds. It searches backward as long as condition
    /// selector is true or index reaches 0. This enables faster enumeration in arrays which enable
    /// quick break conditions and faster search for some elements without enumerating allways whole array.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="startSearchIndex">if it exceeds array size then array size is used</param>
    /// <param name="selector"></param>
    /// <returns>-1 if search is not succesfull</returns>
    public static int FindBackwardWhile<T>(this List<T> list, int startSearchIndex, Predicate<T> selector)
    {
      if (startSearchIndex >= list.Count)
      {
        startSearchIndex = list.Count - 1;
      }
      int idx = -1;
      for(int i = startSearchIndex; i >= 0 && selector(list[i]); i--)
      {
        idx = i;
      }
      return idx;
    }

    /// <summary>
    /// Calls the delegate modifier on each element and replaces the elements with its result.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <param name="modifier"></param>
    public static void Modify<T>(this List<T> list, Func<T, T> modifier)
    {
      Modify(list, 0, modifier);
    }

    public static void Modify<T>(this List<T> list, Func<T, int, T> modifier)
    {
      Modify(list, 0, modifier);
    }

    public static void Modify<T>(this List<T> list, int startOffset, Func<T, T> modifier)
    {
      for (int i = startOffset; i < list.Count; i++)
      {
        list[i] = modifier(list[i]);
      }
    }

    public static void Modify<T>(this List<T> list, int startOffset, Func<T, int, T> modifier)
    {
      for (int i = startOffset; i < list.Count; i++)
      {
        list[i] = modifier(list[i], i);
      }
    }

    /// <summary>
    /// Compares two lists for equality and returns true if they have the same number of elements
    /// and all elements at the same positions are equal.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list1"></param>
    /// <param name="list2"></param>
    /// <returns></returns>
    public static bool IsEqual<T>(this List<T> list1, List<T> list2) where T : IEquatable<T>
    {
      if (list1.Count != list2.Count)
      {
        return false;
      }

      for (int i = 0; i < list1.Count; i++)
      {
        if (!list1[i].Equals(list2[i]))
        {
          return false;
        }
      }
      return true;
    }

    public static IEnumerable<TResult> Select<TSource, TResult>(this List<TSource> list,
      Func<TSource, int, TResult> selector)
    {
      for (int i = 0; i < list.Count; i++)
      {
        yield return selector(list[i], i);
      }
    }

    #region BitArray extensions
    public static void GetBytes(this BitArray array, ref byte[] buff)
    {
      // Rounds up to whole bytes. For example, 13 bits give 1 + 1 = 2 bytes.
      int bfLen = array.Length / 8 + ((array.Length & 7) > 0 ? 1 : 0);
      if (buff == null || buff.Length < bfLen)
      {
        buff = new byte[bfLen];
      }

      // Reads the private backing array of BitArray (int[] on older runtimes, byte[] on newer
      // ones) through reflection. It relies on the runtime's internal field layout, and takes
      // the first array-typed field.
      FieldInfo[] fields = array.GetType().GetFields(CommonInfo.FlagsInspectObject);
      FieldInfo f = fields.FirstOrDefault(x => x.FieldType.IsArray);
      if (f == null)
      {
        throw new Exception("Cannot find array in the given BitArray object.");
      }
      Array arr = f.GetValue(array) as Array;
      if (arr == null)
      {
        throw new Exception("Cannot find array in the given BitArray object.");
      }
      // BlockCopy counts bytes, so on a little-endian machine bit 0 ends up in the low bit of
      // buff[0].
      Buffer.BlockCopy(arr, 0, buff, 0, bfLen);
    }
    #endregion

    #region IList extensions

    public static void SetZero(this List<bool> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        list[i] = false;
      }
    }

    public static void SetZero(this List<int> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        list[i] = 0;
      }
    }

    public static void SetZero(this List<float> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        list[i] = 0f;
      }
    }

    public static void SetZero(this List<double> list)
    {
      for (int i = 0; i < list.Count; i++)
      {
        list[i] = 0d;
      }
    }
    #endregion

    #region Queue

    public static void Enqueue<T>(this LinkedList<T> list, T value)
    {
      list.AddLast(value);
    }

    /// <summary>
    /// Throws on an empty list, unlike RemoveFirst, which would throw InvalidOperationException.
    /// </summary>
    public static T Dequeue<T>(this LinkedList<T> list)
    {
      if (list.Count == 0)
      {
        throw new ArgumentException("Cannot dequeue element, linked list is empty.");
      }
      T val = list.First.Value;
      list.RemoveFirst();
      return val;
    }
    #endregion
  }
}
