/*
 * Read-only INMCFConstStringList backed by a private copy of the given strings; its enumerator
 * reads the same list.
 */
using NMCoFoundationLib;
using System;
using System.Collections.Generic;

namespace Ellemex.Framework.SmmBasics
{
  public class NMCFConstStringList : INMCFConstStringList
  {
    private List<string> values = new List<string>();

    public NMCFConstStringList()
    {
    }

    public NMCFConstStringList(IEnumerable<string> values)
      : this()
    {
      this.values.AddRange(values);
    }

    /// <summary>
    /// Copying into a mutable list is not supported, so this always throws.
    /// </summary>
    public INMCFStringList Copy()
    {
      throw new NotSupportedException();
    }

    public int GetCount()
    {
      return this.values.Count;
    }

    public INMCFStringEnumerator GetEnumerator()
    {
      return new NMCFConstStringList.NMCFStringEnumerator4StringEnumerator(this.values);
    }

    public string GetItem(int lIndex)
    {
      return this.values[lIndex];
    }

    private class NMCFStringEnumerator4StringEnumerator : INMCFStringEnumerator
    {
      /// <summary>
      /// Starts before the first item; GetCurrent returns null until MoveNext succeeds and again
      /// after the end.
      /// </summary>
      private int index = -1;
      private List<string> values;

      public NMCFStringEnumerator4StringEnumerator(List<string> values)
      {
        this.values = values;
      }

      public string GetCurrent()
      {
        if (this.index >= 0 && this.index < this.values.Count)
          return this.values[this.index];
        return null;
      }

      public bool MoveNext()
      {
        // The index stops at Count, so with two items MoveNext returns true, true and then false
        // on every later call.
        if (this.index < this.values.Count)
          ++this.index;
        return this.index < this.values.Count;
      }
    }
  }
}
