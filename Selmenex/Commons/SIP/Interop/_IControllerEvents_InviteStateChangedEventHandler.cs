/*
 * Handler for invite state events, receiving the raw integer state; matched for type equivalence
 * by scope Guid and name.
 */
using System.Runtime.InteropServices;

namespace Selmenex.Commons.SIP.Interop {
    [TypeIdentifier("F470EE6C-680F-44A2-B57A-AE95EEC1E61C", "Selmenex.Commons.SIP.Interop._IControllerEvents_InviteStateChangedEventHandler")]
    public delegate void _IControllerEvents_InviteStateChangedEventHandler([In] int NewState);
}
