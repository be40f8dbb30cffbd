/*
 * Checks Com's failure and recovery paths with no UPM COM server present. Each check captures the
 * trace lines of one call and counts the ReInitialise attempts they report, so the tests see what
 * Com tried as well as what it returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

// Com's state and Trace.Listeners are process-wide: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrotro.UPM.Wmi.Tests
{
    /// <summary>
    /// Com on a machine without the UPM COM server: its failure and recovery paths.
    /// </summary>
    public class ComTests
    {
        /// <summary>
        /// Collects each trace message that reaches Trace.Listeners.
        /// </summary>
        private sealed class TraceLines : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            /// <summary>
            /// Only whole lines are collected. WriteLine with a category arrives here as one
            /// WriteLine call of the form "category: message", and the prefix matches below rely on
            /// that form.
            /// </summary>
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                Lines.Add(message);
            }
        }

        /// <summary>
        /// Runs the action with a collecting listener attached and returns only that call's lines.
        /// The finally block removes the listener even when the action throws, so it doesn't keep
        /// collecting in later tests.
        /// </summary>
        private static List<string> Traced(Action action)
        {
            TraceLines listener = new TraceLines();
            Trace.Listeners.Add(listener);
            try
            {
                action();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            return listener.Lines;
        }

        private static int ReInitialiseAttempts(List<string> lines)
        {
            // The "UPM_WMI: " part is the category taken from the tracing module's name, so
            // attempts traced under another module aren't counted.
            return lines.Count(l => l.StartsWith("UPM_WMI: ReInitialise: attempt "));
        }

        [Fact]
        public void Initialise_WithoutServer_ThrowsAndLeavesNoService()
        {
            Assert.ThrowsAny<Exception>(Com.Initialise);
            Assert.False(Com.Initialized);
            Assert.Null(Com.UpmService);
        }

        [Fact]
        public void ReInitialise_WithoutServer_TracesFiveAttemptsUnderUpmWmi()
        {
            List<string> lines = Traced(Com.ReInitialise);

            // Both the count and a line numbered 5 are checked, so five lines numbered some other
            // way don't pass.
            Assert.Equal(5, ReInitialiseAttempts(lines));
            Assert.Contains(lines, l => l.StartsWith("UPM_WMI: ReInitialise: attempt 5 :"));
            Assert.False(Com.Initialized);
        }

        [Fact]
        public void FixComServerException_RecoversOnlyFromNullReferenceAndRpcFailures()
        {
            // Each exception with the ReInitialise attempts it must start: 5 for a recovery, none otherwise.
            (Exception, int)[] cases =
            {
                (new NullReferenceException(), 5),
                (new COMException("unavailable", unchecked((int)0x800706BA)), 5),
                (new COMException("failed", unchecked((int)0x800706BF)), 5),
                (new COMException("access denied", unchecked((int)0x80070005)), 0),
                (new InvalidOperationException(), 0),
            };
            foreach ((Exception ex, int attempts) in cases)
            {
                // mustRetry starts as true, so the assertion below proves that
                // FixComServerException returned false in every case. Only the attempt count tells
                // a recovery from a refusal.
                bool mustRetry = true;
                Assert.Equal(attempts, ReInitialiseAttempts(Traced(() => mustRetry = Com.FixComServerException(ex))));
                Assert.False(mustRetry);
            }
        }
    }
}
