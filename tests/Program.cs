using System.Threading;

namespace Tests
{
    public static class Program
    {
        /// <summary>
        /// xunit's console runner. After a run it queues a watchdog that starts a timer; Mono aborts
        /// when that timer is created while the process is already shutting down, so Main gives it a
        /// moment before returning.
        /// </summary>
        public static int Main(string[] args)
        {
            int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Thread.Sleep(200);
            return result;
        }
    }
}
