namespace Ellemex.Framework.SmmBasics
{
  internal class UriHelper
  {
    private const string URI_EXTRACHARS_CNMFURI = "$%-_.+!*'(),/:@;?&=|#";
    private const string URI_EXTRACHARS_CNMFURI_EXT = "$%-_.+!*'(),/:@;?&=|#[]~";

    private static bool IsCharacterAllowedInUri(char ch)
    {
      if (ch >= 97 && ch <= 122 || ch >= 65 && ch <= 90 || ch >= 48 && ch <= 57)
        return true;
      return URI_EXTRACHARS_CNMFURI_EXT.IndexOf(ch) != -1;
    }

    public static bool ContainsStringOnlyCharactersAllowedInUri(string s)
    {
      bool flag = true;
      for (int index = 0; index < s.Length && flag; ++index)
      {
        if (!UriHelper.IsCharacterAllowedInUri(s[index]))
          flag = false;
      }
      return flag;
    }
  }
}
