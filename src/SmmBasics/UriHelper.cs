/*
 * Checks whether a string uses only ASCII letters, digits and a fixed set of URI punctuation;
 * MediaPath uses this to reject raw path text. An empty string counts as allowed.
 */
namespace Ellemex.Framework.SmmBasics
{
  internal class UriHelper
  {
    private const string URI_EXTRACHARS_CNMFURI = "$%-_.+!*'(),/:@;?&=|#";
    private const string URI_EXTRACHARS_CNMFURI_EXT = "$%-_.+!*'(),/:@;?&=|#[]~";

    private static bool IsCharacterAllowedInUri(char ch)
    {
      if (ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || ch >= '0' && ch <= '9')
        return true;
      return URI_EXTRACHARS_CNMFURI_EXT.IndexOf(ch) != -1;
    }

    public static bool ContainsStringOnlyCharactersAllowedInUri(string s)
    {
      bool allowed = true;
      // The loop stops at the first disallowed character.
      for (int index = 0; index < s.Length && allowed; ++index)
      {
        if (!UriHelper.IsCharacterAllowedInUri(s[index]))
          allowed = false;
      }
      return allowed;
    }
  }
}
