/*
 * Runs three TimeoutTimers on a new thread inside a Dispatcher loop. One is expected to fire once
 * on that thread. One is stopped straight after Start and must never fire. The third, started with
 * the largest timeout, shuts the loop down so the thread ends.
 */
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace calviVik.Support.Tests
{
    public class TimeoutTimerTests
    {
        [Fact]
        public void FiresOnceOnTheStartingThreadAndStopCancels()
        {
            int iFired = 0;
            int iFiredOnThread = 0;
            int iStartThread = 0;
            bool bStoppedFired = false;

            Thread thread = new Thread(() =>
            {
                iStartThread = Thread.CurrentThread.ManagedThreadId;
                TimeoutTimer timer = new TimeoutTimer(() =>
                {
                    iFired++;
                    iFiredOnThread = Thread.CurrentThread.ManagedThreadId;
                }, 1);
                TimeoutTimer stopped = new TimeoutTimer(() => bStoppedFired = true, 1);
                TimeoutTimer end = new TimeoutTimer(() => Dispatcher.CurrentDispatcher.InvokeShutdown(), 3);
                timer.Start();
                stopped.Start();
                end.Start();
                stopped.Stop();
                // Blocks until the end timer's InvokeShutdown stops the loop; the timer callbacks
                // are expected to run in here.
                Dispatcher.Run();
            });
            thread.Start();

            // Join gives up after 10 s and returns false if the loop never shut down.
            Assert.True(thread.Join(10000));
            Assert.Equal(1, iFired);
            Assert.Equal(iStartThread, iFiredOnThread);
            Assert.False(bStoppedFired);
        }
    }
}
