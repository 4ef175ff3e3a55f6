/*
 * Exposes the callback interface's two notifications as .NET events. ComEventInterface lets the
 * runtime connect these handlers to the COM object's events for _IControllerEvents, whose Guid
 * this interface shares.
 */
using System.Runtime.InteropServices;

namespace Selmenex.Commons.SIP.Interop {
    [TypeIdentifier("F470EE6C-680F-44A2-B57A-AE95EEC1E61C", "Selmenex.Commons.SIP.Interop._IControllerEvents_Event")]
    [ComEventInterface(typeof(_IControllerEvents), typeof(_IControllerEvents))]
    [ComImport]
    [Guid("79A0A6CF-4928-48DE-89DA-FC540D2F28CB")]
    public interface _IControllerEvents_Event {
        event _IControllerEvents_InviteStateChangedEventHandler InviteStateChanged;
        event _IControllerEvents_AudioStateChangedEventHandler AudioStateChanged;
    }
}
