/*
 * Declares the IDispatch-only source interface whose two methods the COM object invokes by DispId
 * to report a new invite state or audio state as a raw integer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Selmenex.Commons.SIP.Interop
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("79A0A6CF-4928-48DE-89DA-FC540D2F28CB")]
    [TypeIdentifier]
    public interface _IControllerEvents
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void InviteStateChanged([In] int NewState);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AudioStateChanged([In] int NewState);
    }
}
