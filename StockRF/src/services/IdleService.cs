/*
 * Tracks how long the user has been inactive with a stopwatch and tells whether the automatic
 * log-off delay, in minutes, has been passed. A delay of zero switches the check off.
 */
using System;
using System.Diagnostics;
using StockRF.models;
using com.jallarel.dotnet.stocksrf.services.interfaces;

namespace com.jallarel.dotnet.stocksrf.services
{
    public class IdleService : IIdleService
    {

        protected Stopwatch _stopwatch;

        public IdleService()
        {
            _stopwatch = new Stopwatch();
        }

        public virtual void Start()
        {
            // Guarded so that repeated Start or Stop calls leave the elapsed time unchanged.
            if (!_stopwatch.IsRunning)
            {
                _stopwatch.Start();
            }
        }

        public virtual void Stop()
        {
            if (_stopwatch.IsRunning)
            {
                _stopwatch.Stop();
            }
        }

        public virtual void Restart()
        {
            // Resets the elapsed time to zero and keeps measuring, for use after user activity.
            _stopwatch.Restart();
        }

        public virtual bool IsIdleTimeExceeded()
        {
            if(Params.AutomaticLogOffDelay.Equals(0))
            {
                return false;
            }

            // With a delay of 5, this returns true once more than 5 minutes have elapsed; exactly
            // 5.0 still returns false.
            return _stopwatch.Elapsed.TotalMinutes > Params.AutomaticLogOffDelay;
        }
    }
}
