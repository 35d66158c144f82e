// Stand-in for the controller runtime's Eclr.Pcos: the resource that creates and starts the
// cyclic tasks of the controller's process.
using System;
using System.Threading;

namespace Eclr.Pcos
{
    public enum TaskType
    {
        Interrupt
    }

    public class Task
    {
        internal Task(ThreadStart job)
        {
            Job = job;
        }

        internal ThreadStart Job { get; }

        internal uint PeriodMicroseconds { get; private set; }

        public void SetWatchdog(uint watchdog)
        {
        }

        public void SetTaskPeriod(uint microseconds)
        {
            PeriodMicroseconds = microseconds;
        }
    }

    public static class Resource
    {
        public static Task CreateTask(string name, TaskType type, ushort priority, ThreadStart job, object parameter)
        {
            return new Task(job);
        }

        public static void StartProcess()
        {
        }
    }
}
