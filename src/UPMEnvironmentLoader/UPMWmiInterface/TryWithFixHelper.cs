using System;
using System.Collections.Generic;

namespace Obrotro.UPM.Wmi
{
    /// <summary>
    /// Helper method that tries to fix exception if any occured
    /// Will retry as many times as needed, unless an exception consistenltly occurs
    /// Or fix fails
    /// </summary>
    public static class TryWithFixHelper
    {
        /// <summary>
        /// Tries to execute action first, capture the exception if failed, feed exception to fixAction,
        /// retry execution.      
        /// maximum retries == maxAttempted
        /// </summary>
        /// <param name="action">function to be executed</param>
        /// <param name="fixAction">function, which fix the exception can return true, if exceptions was fixed</param>
        /// <param name="maxAttempted">number of attempts before fail</param>
        /// <returns>true, if operation succeeded</returns>
        /// <throws>If the attempt after the last fix failed to execute action, \
        ///                                                   will throw the exception occured on that attempt</throws>
        public static bool Do(Action action, Func<Exception, bool> fixAction, int maxAttempted)
        {
            // Only the failure after the last allowed fix is recorded, so this list holds at most
            // one exception.
            List<Exception> exceptions = new List<Exception>();

            int attempts = 0;
            bool success = false;

            // With maxAttempted = 3, the action runs up to 4 times and fixAction up to 3 times.
            // With 0, the action runs once and its failure is thrown. A negative value never runs
            // the action and returns false.
            while (attempts <= maxAttempted)
            {
                try
                {
                    action();
                    success = true;
                    break;
                }
                catch (Exception ex)
                {

                    if (attempts++ < maxAttempted)
                    {
                        Cdf.Trace.TraceMsg("Do: calling fixAction after {0} attempts", attempts);
                        // A false result here does not stop retries before the last fix. Only when
                        // the final fix fails does the loop end, and then Do returns false without
                        // throwing.
                        success = fixAction(ex);
                        if (!success && attempts == maxAttempted)
                        {
                            break;
                        }
                    }
                    else
                    {
                        success = false;
                        exceptions.Add(ex);
                    }
                }
            }
            if (!success && exceptions.Count > 0)
            {
                throw exceptions[0];
            }
            return success;
        }
    }
}
