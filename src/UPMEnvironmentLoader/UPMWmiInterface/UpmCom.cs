/*
 * Declares the COM interop types for the UPM service: Com creates the class, casts it to UpmIdl
 * and calls QueryTaskStatus as a liveness ping.
 */
namespace UpmCom
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("A7BDB142-430F-4D6B-B284-A7D565E35489")]
    public enum UPM_TASK_STATE
    {
        UPM_TASK_STATE_PENDING = 0,
        UPM_TASK_STATE_RUNNING = 1,
        UPM_TASK_STATE_CANCELLED = 2,
        UPM_TASK_STATE_COMPLETED = 3
    }

    [ComImport, Guid("AD6E9EFE-8DCF-4C37-A6F8-A140C36F62B3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUpmComIdl
    {
        /// <summary>
        /// Com pings with task id 0 and discards both out values, so only whether the call throws
        /// matters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryTaskStatus([In] uint taskId, out UPM_TASK_STATE state, out uint status);
    }

    /// <summary>
    /// Coclass interface of the UPM COM class, as tlbimp writes one.
    /// </summary>
    [ComImport, Guid("AD6E9EFE-8DCF-4C37-A6F8-A140C36F62B3")]
    public interface UpmIdl : IUpmComIdl
    {
    }
}
