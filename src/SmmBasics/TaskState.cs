/*
 * Four task states with implicit values; Active is zero, the default.
 */
namespace Ellemex.Framework.SmmBasics
{
    public enum TaskSate
    {
        Active,
        Inactive,
        Started,
        Completed
    }
}
