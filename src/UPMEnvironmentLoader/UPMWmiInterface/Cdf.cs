/*
 * Declares an installable trace module and exposes one static Trace instance that the other
 * classes here log through.
 */
using Obrotro.Diagnostics;
using System.ComponentModel;

namespace Obrotro.UPM.Wmi
{
    [TracingModule("UPM_WMI", "29E1B66B-7BD1-44D7-9AD6-065902662048")]
    [RunInstaller(true)]
    public class Cdf : TraceModule
    {
        private static Trace c_trace = new Trace(typeof(Cdf));

        public static Trace Trace
        {
            get { return c_trace; }
        }
    }
}
