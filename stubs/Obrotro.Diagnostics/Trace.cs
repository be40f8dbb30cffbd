// Stand-in for Obrotro.Diagnostics, the maker's tracing library, which can't be had here.
// It holds only the members that UPMWmiInterface calls, and writes each message as one line
// through System.Diagnostics.Trace under the module name of the TracingModule attribute.
using System;

namespace Obrotro.Diagnostics
{
    /// <summary>
    /// Names the tracing module of a TraceModule class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TracingModuleAttribute : Attribute
    {
        public TracingModuleAttribute(string name, string guid)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Base class of a tracing module.
    /// </summary>
    public class TraceModule
    {
    }

    /// <summary>
    /// Writes trace messages under the module named by a type's TracingModule attribute.
    /// </summary>
    public class Trace
    {
        private readonly string moduleName;

        public Trace(Type module)
        {
            moduleName = ((TracingModuleAttribute)Attribute.GetCustomAttribute(module, typeof(TracingModuleAttribute))).Name;
        }

        public void TraceMsg(string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(format, args), moduleName);
        }
    }
}
