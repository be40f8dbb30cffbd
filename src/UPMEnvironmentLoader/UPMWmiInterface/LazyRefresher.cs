using System;

namespace Obrotro.UPM.Wmi
{
    /// <summary>
    /// Lazy refresher. Decided, whether or not to call refresher according to the desired refresh time
    /// </summary>
    public class LazyRefresher
    {
        /// <summary>
        /// Amount of time after lastUpdateTime, when object need to be refreshed
        /// </summary>
        public TimeSpan RefreshTime
        {
            set;
            get;
        }

        /// <summary>
        /// Function, which refreshes data
        /// Return true, if succeeded
        /// </summary>
        public Func<bool> RefreshFunction
        {
            set;
            get;
        }

        /// <summary>
        /// Last time, when an object was updated successfully
        /// </summary>
        private DateTime lastUpdateTime;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="seconds">seconds before refresh</param>
        /// <param name="refresher">function, which does refresh</param>
        public LazyRefresher(int seconds, Func<bool> refresher)
        {
            // lastUpdateTime starts at DateTime.MinValue, so the first Refresh always runs the
            // function. Zero or negative seconds make every call run it.
            RefreshTime = TimeSpan.FromSeconds(seconds);
            RefreshFunction = refresher;
        }

        /// <summary>
        /// Refreshes data, if time to refresh passed
        /// </summary>
        public void Refresh()
        {
            // check, whether it is time to refresh the data
            if (lastUpdateTime.Add(RefreshTime) <= DateTime.UtcNow)
            {
                //do refresh. Set new time on success
                if (RefreshFunction())
                {
                    // Only a success moves the timestamp, so after a failure the next call tries
                    // again instead of waiting RefreshTime. With 30 seconds, a success at time t
                    // means calls before t+30s do nothing.
                    lastUpdateTime = DateTime.UtcNow;
                }
                else
                {
                    Cdf.Trace.TraceMsg("LazyRefresher refresh function failed to refresh");
                }
            }
        }
    }
}
