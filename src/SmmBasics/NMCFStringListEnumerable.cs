/*
 * Adapts an INMCFConstStringList to IEnumerable<string>, so it can be used with foreach and LINQ.
 * Each enumeration lazily opens a new native enumerator and yields its items.
 */
using NMCoFoundationLib;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.SmmBasics
{
  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "It's an enumerable, not a collection")]
  public class NMCFStringListEnumerable : IEnumerable<string>
  {
    private INMCFConstStringList stringList;

    public NMCFStringListEnumerable(INMCFConstStringList stringList)
    {
      this.stringList = stringList;
    }

    public IEnumerator<string> GetEnumerator()
    {
      INMCFStringEnumerator enumerator = this.stringList.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
          yield return enumerator.GetCurrent();
      }
      finally
      {
        // Runs when iteration ends or the consumer stops early and disposes the iterator, so the
        // COM enumerator is released promptly and not left to the garbage collector.
        if (Marshal.IsComObject(enumerator))
          Marshal.ReleaseComObject(enumerator);
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
  }
}
