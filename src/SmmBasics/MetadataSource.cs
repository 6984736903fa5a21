/*
 * Two metadata source kinds; General is zero and so the default.
 */
namespace Ellemex.Framework.SmmBasics
{
    public enum MetadataSource
    {
        General,
        Stream,
    }

}
