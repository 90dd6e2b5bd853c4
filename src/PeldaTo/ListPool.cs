/*
 * Keeps a stack of spare List<T> objects for each T. Get reuses the most recently released list or
 * makes a new one, and Release pushes a list back onto the stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaTo
{
  public static class ListPool<T>
  {
    private static readonly Stack<List<T>> s_listPool = new Stack<List<T>>();

    public static List<T> Get(bool clear = false)
    {
      List<T> list = (s_listPool.Count == 0) ? new List<T>() : s_listPool.Pop();

      // A reused list keeps its old items unless clear is true.
      if (clear)
      {
        list.Clear();
      }

      return list;
    }

    public static void Release(List<T> list)
    {
      // Only the top of the stack is compared, so this catches a list released twice in a row. The
      // list is pushed even after the error is logged.
      if (s_listPool.Count > 0 && s_listPool.Peek() == list)
      {
        Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
      }

      s_listPool.Push(list);
    }
  }
}
