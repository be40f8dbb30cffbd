using System;
using System.Diagnostics;

namespace Obrotro.UPM.Wmi.Examples
{
    /// <summary>
    /// Asks the UPM COM server for the state and status of one task, as the library's callers do.
    /// Usage: TaskStatus [taskId]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Show Cdf's trace lines on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            // With no argument the query is for task 0; uint.Parse throws on text that is not a
            // non-negative whole number.
            uint taskId = args.Length > 0 ? uint.Parse(args[0]) : 0;

            try
            {
                Com.Initialise();
            }
            catch (Exception)
            {
                // Initialise has traced the failure; the refresh below recovers the connection.
            }

            UpmCom.UPM_TASK_STATE state = UpmCom.UPM_TASK_STATE.UPM_TASK_STATE_PENDING;
            uint status = 0;
            bool answered = false;
            // Do runs the query and, on failure, calls FixComServerException and tries once more.
            // A failed fix leaves answered false, and an exception from the retry escapes Main.
            LazyRefresher refresher = new LazyRefresher(60, () => answered = TryWithFixHelper.Do(() => Com.UpmService.QueryTaskStatus(taskId, out state, out status), Com.FixComServerException, 1));
            refresher.Refresh();

            if (answered)
            {
                Console.WriteLine("Task {0}: state {1}, status {2}", taskId, state, status);
            }
            else
            {
                Console.WriteLine("The UPM COM server could not be reached.");
            }
        }
    }
}
