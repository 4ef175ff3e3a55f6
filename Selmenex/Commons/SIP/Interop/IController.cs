/*
 * Declares the managed view of a COM object's control interface. Calls made through it are
 * forwarded by the runtime's COM interop to the native object and matched by DispId, with string
 * arguments marshaled as BSTR. The TypeIdentifier attribute marks it as an embedded interop type,
 * so it is matched to the COM type by its Guid.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Selmenex.Commons.SIP.Interop {
    [ComImport]
    [Guid("FB867D27-8B09-4A76-B3A3-DDAFB9FA283D")]
    [TypeIdentifier]
    public interface IController {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Create();
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Start([In][MarshalAs(UnmanagedType.BStr)] string LocalIP);
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartCall([In][MarshalAs(UnmanagedType.BStr)] string RemoteIP);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void MuteCall();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void UnmuteCall();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopCall();
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Stop();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Destroy();

        [DispId(9)]
        bool Running {
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Exposed as a byte rather than a bool, so callers get the raw value the COM object
        /// returns.
        /// </summary>
        [DispId(10)]
        byte InCall {
            [DispId(10)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
