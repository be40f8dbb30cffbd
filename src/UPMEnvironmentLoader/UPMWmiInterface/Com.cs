using System;
using System.Runtime.InteropServices;

namespace Obrotro.UPM.Wmi
{
    public class Com
    {
        /// <summary>
        /// COM interface instance
        /// </summary>
        private static volatile UpmCom.IUpmComIdl _upmService;
        public static UpmCom.IUpmComIdl UpmService
        {
            get { return _upmService; }
            private set { _upmService = value; }
        }

        /// <summary>
        /// Represents whether or not localhost UPM COM server is already initialized.
        /// </summary>
        private static bool bInitialized = false;
        public static bool Initialized
        {
            get { return bInitialized; }
            private set { bInitialized = value; }
        }

        private static readonly object comLock = new object();

        /// <summary>
        /// Not locked here; ReInitialise calls it under comLock. Clearing UpmService first means a
        /// failed attempt leaves it null rather than holding the old proxy.
        /// </summary>
        public static void Initialise()
        {
            // Start by clearing the state (if any)
            UpmService = null;

            try
            {
                // Try to get the Com Object.
                UpmService = (UpmCom.UpmIdl)Activator.CreateInstance(Marshal.GetTypeFromCLSID(Guid.Parse("560B3BE3-E022-419C-8D82-D97843F35BF4")));

                // Ping the Upm CoM Server to ensure correct initialization!
                UpmCom.UPM_TASK_STATE state;
                uint status;
                // Creating the object can succeed against a server that then fails, so a call with
                // task id 0 proves it answers. Initialized is set only after this returns.
                UpmService.QueryTaskStatus(0, out state, out status);
                Initialized = true;

                // Log UPM COM connection for debugging
                Cdf.Trace.TraceMsg("Initialised UPM COM");
            }
            catch (Exception e)
            {
                Cdf.Trace.TraceMsg("Failed to initialise UPM COM, exception {0}", e);
                // Rethrown so ReInitialise can tell COM errors and access errors apart.
                throw;
            }

            return;
        }

        /// <summary>
        /// Make an attempt to recover the loader service.
        /// </summary>
        public static void ReInitialise()
        {
            // Serialises recovery so concurrent callers do not each re-create the COM object. A
            // caller that waited here pings again and returns if another thread has already
            // recovered.
            lock (comLock)
            {
                // See if the loader service is available
                if (Initialized)
                {
                    try
                    {
                        UpmCom.UPM_TASK_STATE state;
                        uint status;
                        UpmService.QueryTaskStatus(0, out state, out status);

                        // If the query does not throw an exception then we are fine here as well.
                        return;
                    }
                    catch (Exception e)
                    {
                        Cdf.Trace.TraceMsg("Failed to query task status from UPM COM, exception {0}", e);
                        Initialized = false;
                    }
                }

                // Let's keep a tab on how many time we retried.
                int retry = 0;

                // If the loader service is not available then attempt to re-create.
                while (retry < 5 && !Initialized)
                {
                    try
                    {
                        // At most five attempts. COM errors and other errors each sleep one
                        // second, so if every attempt fails the lock is held for about five
                        // seconds.
                        retry++;
                        Initialise();
                        Cdf.Trace.TraceMsg("Initialized UPM COM on attempt {0} ", retry);
                    }
                    catch (COMException e)
                    {
                        Cdf.Trace.TraceMsg("ReInitialise: attempt {0} :threw COM exception:\n{1}, {2}", retry, e.ErrorCode, e);
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Cdf.Trace.TraceMsg("ReInitialise: attempt {0} :Failed to re-initialise UPM COM, exception {1}", retry, e);
                        // Access denied will not change on retry, so give up at once and leave
                        // Initialized false.
                        break;
                    }
                    catch (Exception e)
                    {
                        Cdf.Trace.TraceMsg("ReInitialise: attempt {0} :Failed to re-initialise UPM COM, exception {1}", retry, e);
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            } // end of lock
        }// ReInitialise method

        /// <summary>
        /// Catches NullRefException and COMException and tries to fix them
        /// </summary>
        /// <returns>true, if exception was fixed and we need to retry</returns>
        public static bool FixComServerException(Exception ex)
        {
            // Any other exception type, or a COM error other than the two RPC codes below, returns
            // false without recovery.
            bool mustRetry = false;

            // A failed Initialise leaves UpmService null, so calls through it surface as
            // NullReferenceException.
            if (ex is NullReferenceException)
            {
                Cdf.Trace.TraceMsg("Captured Null Reference exception:\n{0}", ex);
                // Re-initialise the UPM COM and retry the operation.
                ReInitialise();
                if (Initialized)
                {
                    // only if service is initialised, retry the task.
                    // Else we will go into the endless loop
                    mustRetry = true;
                }
            }
            else if (ex is COMException)
            {
                Cdf.Trace.TraceMsg("Captured COM exception:\n{0}, {1}", ((COMException)ex).ErrorCode, ex);

                // ErrorCode is a signed int. As a uint it can match the HRESULT literals, which
                // exceed int.MaxValue.
                uint errorCode = (uint)((COMException)ex).ErrorCode;
                switch (errorCode)
                {
                    case 0x800706BA: // RPC_S_SERVER_UNAVAILABLE: The RPC server is unavailable
                    case 0x800706BF: // RPC_S_CALL_FAILED_DNE: The remote procedure call failed and did not execute
                        {
                            // Re-initialise the UPM COM and retry the operation.
                            ReInitialise();
                            if (Initialized)
                            {
                                // only if service is initialised, retry the task.
                                // Else we will go into the endless loop
                                mustRetry = true;
                            }
                            break;
                        }

                    default:
                        {
                            break;
                        }

                }
            }
            return mustRetry;
        }// FixComServerException method
    }
}
