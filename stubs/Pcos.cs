// Stand-in for the controller runtime's Eclr.Pcos: the resource that creates and starts the
// cyclic tasks of the controller's process. Each started task runs its job once per period on a
// background thread of its own, until the process ends.
using System;
using System.Collections.Generic;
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
        private static readonly List<Task> notStarted = new List<Task>();

        /// <summary>The priority the last created task was given.</summary>
        public static ushort LastCreatedPriority;

        public static Task CreateTask(string name, TaskType type, ushort priority, ThreadStart job, object parameter)
        {
            Task task = new Task(job);
            LastCreatedPriority = priority;
            lock (notStarted)
            {
                notStarted.Add(task);
            }
            return task;
        }

        /// <summary>
        /// Starts every task created since the last call.
        /// </summary>
        public static void StartProcess()
        {
            lock (notStarted)
            {
                foreach (Task task in notStarted)
                {
                    new Thread(() => RunCyclic(task)) { IsBackground = true }.Start();
                }
                notStarted.Clear();
            }
        }

        private static void RunCyclic(Task task)
        {
            while (true)
            {
                task.Job();
                Thread.Sleep(TimeSpan.FromMicroseconds(task.PeriodMicroseconds));
            }
        }
    }
}
