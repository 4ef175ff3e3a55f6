// Stand-in for the SIP controller, a COM server outside this code base that carries the
// talkgroups' audio for the plug-in (its interfaces are the plug-in's Commons/SIP/Interop). COM
// activation is not to be had here, so the plug-in creates this class by the type name its host's
// configuration gives. The interfaces are embedded interop types, which no other assembly can
// implement at compile time, so creating the class hands back a proxy that answers their members
// by name from a SipControllerState. It keeps the controller's state (Running, InCall, muting)
// from the calls it gets and raises the two events as that state changes; it places no real call.
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;

namespace Selmenex.Stubs.SipController
{
    /// <summary>
    /// The class the host's configuration names; creating it gives the controller.
    /// </summary>
    [ControllerProxy]
    public class SipControllerStandIn : ContextBoundObject
    {
    }

    /// <summary>
    /// What the controller does, member by member of IController and _IControllerEvents_Event.
    /// </summary>
    public class SipControllerState
    {
        /// <summary>
        /// Invite states, as SIP stacks number them.
        /// </summary>
        public const int INVITE_CALLING = 1, INVITE_CONFIRMED = 5, INVITE_DISCONNECTED = 6;

        /// <summary>
        /// Audio states: 0 muted, 1 sending.
        /// </summary>
        public const int AUDIO_MUTED = 0, AUDIO_ACTIVE = 1;

        private readonly List<Delegate> mInviteHandlers = new List<Delegate>();
        private readonly List<Delegate> mAudioHandlers = new List<Delegate>();

        /// <summary>
        /// The controller created last, for whoever watches the plug-in's calls.
        /// </summary>
        public static SipControllerState Current { get; private set; }

        public SipControllerState()
        {
            Current = this;
        }

        public bool Running { get; private set; }
        public byte InCall { get; private set; }
        public bool Muted { get; private set; } = true;
        public string LocalIP { get; private set; }
        public string RemoteIP { get; private set; }

        public void Create() { }

        public void Start(string localIP)
        {
            LocalIP = localIP;
            Running = true;
        }

        public void StartCall(string remoteIP)
        {
            RemoteIP = remoteIP;
            InCall = 2;
            Raise(mInviteHandlers, INVITE_CALLING);
            InCall = 1;
            Raise(mInviteHandlers, INVITE_CONFIRMED);
        }

        public void MuteCall()
        {
            Muted = true;
            Raise(mAudioHandlers, AUDIO_MUTED);
        }

        public void UnmuteCall()
        {
            Muted = false;
            Raise(mAudioHandlers, AUDIO_ACTIVE);
        }

        public void StopCall()
        {
            InCall = 0;
            Muted = true;
            Raise(mInviteHandlers, INVITE_DISCONNECTED);
        }

        public void Stop()
        {
            if (InCall > 0) StopCall();
            Running = false;
        }

        public void Destroy() { }

        public void add_InviteStateChanged(Delegate handler) { mInviteHandlers.Add(handler); }
        public void remove_InviteStateChanged(Delegate handler) { mInviteHandlers.Remove(handler); }
        public void add_AudioStateChanged(Delegate handler) { mAudioHandlers.Add(handler); }
        public void remove_AudioStateChanged(Delegate handler) { mAudioHandlers.Remove(handler); }

        private static void Raise(List<Delegate> handlers, int state)
        {
            foreach (Delegate handler in handlers.ToArray()) handler.DynamicInvoke(state);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal class ControllerProxyAttribute : ProxyAttribute
    {
        public override MarshalByRefObject CreateInstance(Type serverType)
        {
            return (MarshalByRefObject)new ControllerProxy(serverType).GetTransparentProxy();
        }
    }

    /// <summary>
    /// Casts to the controller's interfaces and calls the state's member of the same name.
    /// </summary>
    internal class ControllerProxy : RealProxy, IRemotingTypeInfo
    {
        private readonly SipControllerState mState = new SipControllerState();

        public ControllerProxy(Type serverType) : base(serverType) { }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.Name == "IController" || fromType.Name == "_IControllerEvents_Event" || fromType.IsAssignableFrom(typeof(SipControllerStandIn));
        }

        public override IMessage Invoke(IMessage message)
        {
            if (message is IConstructionCallMessage construction)
            {
                return EnterpriseServicesHelper.CreateConstructionReturnMessage(construction, (MarshalByRefObject)GetTransparentProxy());
            }
            var call = (IMethodCallMessage)message;
            try
            {
                object result = typeof(SipControllerState).GetMethod(call.MethodName).Invoke(mState, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
