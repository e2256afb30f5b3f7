/*
 * Calls an action after each fixed interval in an async loop, or once if runOnce is set. Start
 * bumps a generation counter, and each loop exits when its captured generation no longer matches
 * or IsRunning is false. A quick Stop then Start therefore cannot leave the old loop ticking.
 */
namespace Lanrinex.Support
{
    using System;
    using System.Threading.Tasks;

    public class SimpleTimer
    {
        readonly TimeSpan _interval;
        readonly Action _tick;
        readonly bool _runOnce;
        int _generation;

        public SimpleTimer(TimeSpan interval, Action tick, bool runOnce = false)
        {
            _interval = interval;
            _tick = tick;
            _runOnce = runOnce;
        }

        public bool IsRunning { get; private set; }

        public SimpleTimer Start()
        {
            if (IsRunning)
            {
                return this;
            }

            IsRunning = true;
            _generation++;
            // RunTimer is not awaited, so Start returns at once.
            RunTimer();
            return this;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        async Task RunTimer()
        {
            var generation = _generation;
            while (IsRunning && generation == _generation)
            {
                // The first tick comes one interval after Start, and the check after the delay
                // drops a tick if Stop ran during the wait.
                await Task.Delay(_interval);
                if (IsRunning && generation == _generation)
                {
                    _tick.Invoke();
                    if (_runOnce)
                    {
                        Stop();
                    }
                }
            }
        }
    }
}
