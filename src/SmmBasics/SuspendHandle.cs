/*
 * Records which scheduler and task a suspension belongs to, with the threshold taken from the
 * task's priority at construction; the parameterless constructor leaves all three unset.
 */
namespace Ellemex.Framework.SmmBasics
{
    public class SuspendHandle
    {
        internal SuspendHandle()
        {
        }

        internal SuspendHandle(TaskScheduler owner, Task task)
        {
            Owner = owner;
            Task = task;
            Threshold = task.Priority;
        }

        internal Task Task { get; private set; }
        public TaskPriority Threshold { get; private set; }
        public TaskScheduler Owner { get; private set; }
    }
}
